/*
 * Requires cluster connections at API version 7 or later before any input, then for each input
 * record lists every access group through each chosen connection and keeps those whose ID was
 * given.
 */
using System.Linq;
using System.Management.Automation;
using PelroTo.Core.Helpers;
using PelroTo.Element.Api;

namespace PelroTo.Volume.Get
{
    /// <summary>
    /// Lists volume access groups; with no VolumeAccessGroupID, every one.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "SFVolumeAccessGroup")]
    public class GetSFVolumeAccessGroup : PelroTo.Core.SFCmdlet
    {
        [Parameter(Position = 0, Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Please enter a volume access group ID or list of IDs")]
        [ValidateNotNullOrEmpty]
        public long[] VolumeAccessGroupID { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7f, PelroToUtilities.SFEndPoint.Cluster);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            // The list request is sent once per input record, so piping three objects sends three
            // requests to each connection.
            foreach (var r in SendRequest<ListVolumeAccessGroupsResult>("ListVolumeAccessGroups", new ListVolumeAccessGroupsRequest(), true))
            {
                // Filtering happens here, not on the cluster; with no IDs, every group is written,
                // each as its own output object.
                WriteObject(r.Result.VolumeAccessGroups.Where(g => VolumeAccessGroupID == null || VolumeAccessGroupID.Contains(g.VolumeAccessGroupID)), true);
            }
        }
    }
}
