using System.Linq;
using System.Management.Automation;
using PelroTo.Core.Helpers;
using PelroTo.Element.Api;

namespace PelroTo.Volume.Get
{
    /// <summary>
    /// Lists active volumes; with no VolumeID, every one. An unknown ID gives no output, so
    /// callers such as Set-SFVolume report it themselves.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "SFVolume")]
    public class GetSFVolume : PelroTo.Core.SFCmdlet
    {
        [Parameter(Position = 0, Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Please enter a volume ID or list of volume IDs")]
        [ValidateNotNullOrEmpty]
        public long[] VolumeID { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7f, PelroToUtilities.SFEndPoint.Cluster);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            foreach (var r in SendRequest<ListActiveVolumesResult>("ListActiveVolumes", new ListActiveVolumesRequest(), true))
            {
                WriteObject(r.Result.Volumes.Where(v => VolumeID == null || VolumeID.Contains(v.VolumeID)), true);
            }
        }
    }
}
