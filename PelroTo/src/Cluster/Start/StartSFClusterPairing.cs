/*
 * Starts cluster pairing. After the base connection check, each record sends StartClusterPairing
 * with no request body and writes every returned wrapper's Result as a separate output object.
 */
using System.Management.Automation;
using PelroTo.Element.Api;
using PelroTo.Core;

namespace PelroTo.Cluster.Start
{
    [Cmdlet(VerbsLifecycle.Start, "SFClusterPairing")]
    public class StartSFClusterPairing : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            this.CheckConnection(7.0f);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            var response = SendRequest<StartClusterPairingResult>("StartClusterPairing", null, true);
            foreach (var r in response)
            {
                WriteObject(r.Result);
            }

        }
    }
}
