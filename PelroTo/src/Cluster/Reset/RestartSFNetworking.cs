/*
 * Restarts networking on the node the session is connected to. BeginProcessing runs the base
 * connection check against the node endpoint, then each record sends one RestartNetworking request
 * with Force set and writes each returned wrapper's Result to the pipeline.
 */
using System.Collections;
using System.Linq;
using System.Management.Automation;
using PelroTo.Element.Api;
using PelroTo.Core;

namespace PelroTo.Cluster.Reset
{
    [Cmdlet(VerbsLifecycle.Restart, "SFNetworking", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.High)]
    public class RestartSFNetworking : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7.0f, Core.Helpers.PelroToUtilities.SFEndPoint.Node);
        }


        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            var req = new RestartNetworkingRequest()
            {
                Force = true
            };

            // The warning is written before the request is sent, so it appears even if the call
            // then fails.
            WriteWarning("This restarts all networking services on a node, causing temporary loss of networking connectivity.");

            WriteObject(SendRequest<Hashtable>("RestartNetworking", req, true).Select(r => r.Result), true);
        }
    }
}
