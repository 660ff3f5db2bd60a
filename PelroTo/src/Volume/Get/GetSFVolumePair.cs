using System.Management.Automation;
using PelroTo.Core.Helpers;
using PelroTo.Element.Api;

namespace PelroTo.Volume.Get
{
    /// <summary>
    /// Lists the active volumes that are paired with a volume on another cluster.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "SFVolumePair")]
    public class GetSFVolumePair : PelroTo.Core.SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7f, PelroToUtilities.SFEndPoint.Cluster);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            foreach (var r in SendRequest<ListActivePairedVolumesResult>("ListActivePairedVolumes", null, true))
            {
                WriteObject(r.Result.Volumes, true);
            }
        }
    }
}
