/*
 * Checks in BeginProcessing for cluster connections at API version 7 or later, throwing if none
 * qualifies, then for each input record fetches every snapshot from each chosen connection and
 * filters by ID locally.
 */
using System.Linq;
using System.Management.Automation;
using PelroTo.Core.Helpers;
using PelroTo.Element.Api;

namespace PelroTo.Volume.Get
{
    /// <summary>
    /// Lists snapshots; with no SnapshotID, every snapshot on the cluster.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "SFSnapshot")]
    public class GetSFSnapshot : PelroTo.Core.SFCmdlet
    {
        [Parameter(Position = 0, Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Please enter a snapshot ID or list of snapshot IDs")]
        [ValidateNotNullOrEmpty]
        public long[] SnapshotID { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7f, PelroToUtilities.SFEndPoint.Cluster);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            // With terminateOnError true, an API or connection error on any connection stops the
            // cmdlet.
            foreach (var r in SendRequest<ListSnapshotsResult>("ListSnapshots", new ListSnapshotsRequest(), true))
            {
                // The true argument writes each snapshot as its own output; an ID with no match
                // gives nothing.
                WriteObject(r.Result.Snapshots.Where(s => SnapshotID == null || SnapshotID.Contains(s.SnapshotID)), true);
            }
        }
    }
}
