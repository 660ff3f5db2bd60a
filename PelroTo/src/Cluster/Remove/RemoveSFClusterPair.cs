/*
 * Removes one cluster pairing per input record. Each ClusterPairID, given directly or from the
 * pipeline, becomes a RemoveClusterPair request, and the Result of every returned wrapper is
 * written to output. BeginProcessing checks the connection once, before any request.
 */
using PelroTo.Core;
using PelroTo.Element.Api;
using System.Management.Automation;
using PelroTo.Core.Validation;

namespace PelroTo.Cluster.Remove
{
    [Cmdlet(VerbsCommon.Remove, "SFClusterPair", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.High)]
    public class RemoveSFClusterPair : SFCmdlet
    {
        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Unique identifier used to pair two clusters.")]
        public long ClusterPairID { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7f, PelroTo.Core.Helpers.PelroToUtilities.SFEndPoint.Cluster);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            var req = new RemoveClusterPairRequest()
            {
                ClusterPairID = ClusterPairID
            };
            // Piping 3 and 4 sends two separate requests, one per ProcessRecord call.
            var resp = this.SendRequest<RemoveClusterPairResult>("RemoveClusterPair", req);
            foreach(var wrapper in resp)
            {
                WriteObject(wrapper.Result);
            }
        }
    }
}
