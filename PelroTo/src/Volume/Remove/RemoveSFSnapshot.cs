/*
 * Deletes snapshots with one DeleteSnapshot request per ID in each record's SnapshotID array.
 * EndProcessing then runs Get-SFSnapshot once, through a nested pipeline created in
 * BeginProcessing, and writes what it returns. That final query passes no snapshot IDs, only the
 * connection or target, so its output is not limited to the removed snapshots.
 */
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using PelroTo.Core;
using PelroTo.Core.Helpers;
using PelroTo.Element.Api;

namespace PelroTo.Volume.Remove
{
    [Cmdlet(Verb.Remove, "SFSnapshot", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.High)]
    public class RemoveSFSnapshot : SFCmdlet
    {
        /// <summary>
        /// Backing field for SnapshotID; ProcessRecord reads it directly.
        /// </summary>
        private long[] snapshotId;
        private Pipeline pipeline;

        [Parameter(
                Position = 0,
                Mandatory = true,
                ValueFromPipeline = true,
                ValueFromPipelineByPropertyName = true,
                ValueFromRemainingArguments = false,
                HelpMessage = "Snapshot ID(s) to remove",
                ParameterSetName = "SnapshotID"
        )]
        [ValidateNotNullOrEmpty]
        [ValidatePattern(@"[0-9\.]+")]
        public long[] SnapshotID {
            get { return snapshotId; }
            set { snapshotId = value; }
        }

        protected override void BeginProcessing()
        {

            base.BeginProcessing();
            CheckConnection(7f, PelroTo.Core.Helpers.PelroToUtilities.SFEndPoint.Cluster);
            pipeline = System.Management.Automation.Runspaces.Runspace.DefaultRunspace.CreateNestedPipeline();
        }

        protected override void EndProcessing()
        {
            
            base.EndProcessing();

            Command cmd = new Command("Get-SFSnapshot");
            // SFConnection takes precedence over Target, and unlike the volume access group
            // cmdlets this query runs even when no snapshot was processed.
            if (SFConnection != null) 
            {
				cmd.Parameters.Add("SFConnection", SFConnection);
			}
			else if (Target != null) 
            {
				cmd.Parameters.Add("Target", Target);
			}

            pipeline.Commands.Add(cmd);
            WriteObject(pipeline.Invoke(), true);
            
            pipeline.Dispose();
            pipeline = null;
        }

        protected override void ProcessRecord() {
            base.ProcessRecord();
            foreach (var snapshotID in snapshotId)
            {
                var settings = new DeleteSnapshotRequest();
                settings.SnapshotID = snapshotID;
                // False is passed as the last argument here, as in RemoveSFSchedule and the per-ID
                // purge.
                SendRequest<DeleteSnapshotResult>("DeleteSnapshot", settings, false);
            }
        }
    }
}
