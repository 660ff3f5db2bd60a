/*
 * Sends DisableSnmp for each record and, once input ends, runs Get-SFSnmpState through a nested
 * pipeline made in BeginProcessing. It writes that state so the caller sees the result of the
 * change.
 */
using PelroTo.Core;
using PelroTo.Core.Helpers;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace PelroTo.Cluster.Disable
{
    [Cmdlet("Disable", "SFSnmp", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.Medium)]
    public class DisableSFSnmp : SFCmdlet
    {
        Pipeline pipeline = null;
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(8, Core.Helpers.PelroToUtilities.SFEndPoint.Cluster, null, true);
            pipeline = Runspace.DefaultRunspace.CreateNestedPipeline();
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();
            Command getCommand = new Command("Get-SFSnmpState");
            // SFConnection is preferred over Target so the state read goes to the same clusters;
            // with neither, no connection argument is passed.
            if (SFConnection != null) getCommand.Parameters.Add("SFConnection", SFConnection);
            else if (Target != null) getCommand.Parameters.Add("Target", Target);
            pipeline.Commands.Add(getCommand);
            WriteObject(pipeline.Invoke(), true);
            pipeline.Dispose();
            pipeline = null;
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            // The result is discarded; output comes only from EndProcessing.
            SendRequest<PelroTo.Element.Api.DisableSnmpResult>("DisableSnmp", null, true);
        }
    }
}
