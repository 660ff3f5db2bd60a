/*
 * Restarts, starts or stops services on the connected node. BeginProcessing checks the connection
 * against the node endpoint. ProcessRecord copies Service and Action unchanged into a
 * RestartServices request with Force set, writes the warning, sends the request and outputs the
 * Result of each returned wrapper.
 */
using System;
using System.Collections;
using System.Linq;
using System.Management.Automation;
using PelroTo.Element.Api;
using PelroTo.Core;

namespace PelroTo.Cluster.Reset
{
    /// <summary>
    /// Both parameters are optional; Service takes position 0 and Action position 1. When omitted,
    /// null Service and Action are sent in the request.
    /// </summary>
    [Cmdlet(VerbsLifecycle.Restart, "SFServices", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.High)]
    public class RestartSFServices : SFCmdlet
    {
        [Parameter(Position = 0, Mandatory =false,
              HelpMessage = "Service name to be restarted.")]
        public string Service
        {
            get;
            set;
        }

        /// <summary>
        /// ValidateSet matches without regard to case here, so a value such as Start is accepted
        /// and sent as typed.
        /// </summary>
        [Parameter(Position = 1, Mandatory = false,
              HelpMessage = "Action to perform on the service (start, stop, restart).")]
        [ValidateSet("start", "stop", "restart")]
        public string Action
        {
            get;
            set;
        }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7.0f, Core.Helpers.PelroToUtilities.SFEndPoint.Node);
        }


        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            var req = new RestartServicesRequest()
            {
                Force = true,
                Service = Service,
                Action = Action
            };

            WriteWarning("This command causes temporary node services interruption.");

            // Passing true to WriteObject unrolls the Select sequence, so each Result is written
            // as its own object.
            WriteObject(SendRequest<Hashtable>("RestartServices", req, true).Select(r => r.Result), true);
        }
    }
}
