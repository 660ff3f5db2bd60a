/*
 * Replaces the cluster's remote logging hosts and reports the list that results. Every record
 * sends the whole RemoteHosts array in a SetRemoteLoggingHosts request. EndProcessing then runs
 * Get-SFRemoteLoggingHost once in the nested pipeline made in BeginProcessing, passing the same
 * SFConnection or, failing that, Target, and writes each host it returns.
 */
using PelroTo.Core;
using PelroTo.Core.Helpers;
using PelroTo.Core.Objects;
using PelroTo.Core.Validation;
using PelroTo.Element.Api;
using System.Management.Automation;
using System.Management.Automation.Runspaces;


namespace PelroTo.Cluster.Set
{
    [Cmdlet(VerbsCommon.Set, "SFRemoteLoggingHost", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.Medium)]
    public class SetSFRemoteLoggingHost : SFCmdlet
    {
        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "List of LoggingServer hosts to send log messages to.")]
        public LoggingServer[] RemoteHosts { get; set; }

        private Pipeline _pipeline;

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7f, PelroToUtilities.SFEndPoint.Cluster);
            _pipeline = Runspace.DefaultRunspace.CreateNestedPipeline();
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            var request = new SetRemoteLoggingHostsRequest()
            {
                RemoteHosts = this.RemoteHosts
            };
            // The response is not read; the state shown to the caller comes only from the
            // read-back.
            SendRequest<SetRemoteLoggingHostsResult>("SetRemoteLoggingHosts", request);
        }

        protected override void EndProcessing()
        {
            Command getCmd = new Command("Get-SFRemoteLoggingHost");
            if (this.SFConnection != null)
            {
                getCmd.Parameters.Add("SFConnection", this.SFConnection);
            }
            else if (this.Target != null)
            {
                getCmd.Parameters.Add("Target", this.Target);
            }
            this._pipeline.Commands.Add(getCmd);
            WriteObject(_pipeline.Invoke(), true);
            // Here the base EndProcessing runs after the read-back has been written, while the
            // pipeline is still undisposed.
            base.EndProcessing();
            _pipeline.Dispose();
            _pipeline = null;
        }

    }
}
