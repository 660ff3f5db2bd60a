/*
 * Rolls a volume back to one of its snapshots and then outputs the snapshots the rollbacks report.
 * Each ProcessRecord call builds one RollbackToSnapshot request from the bound parameters and
 * records the SnapshotID of every result that carries one. EndProcessing runs Get-SFSnapshot once
 * for all recorded IDs through a nested pipeline created in BeginProcessing, passing on the same
 * connection or target, and writes its output. The pipeline is then disposed, so BeginProcessing
 * must run before the other two methods.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using PelroTo.Core.Helpers;
using PelroTo.Element.Api;

namespace PelroTo.Volume.Invoke
{
    [Cmdlet(VerbsLifecycle.Invoke, "SFRollbackToSnapshot", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.High)]
    public class InvokeSFRollbackToSnapshot : PelroTo.Core.SFCmdlet
    {
        #region Parameters

        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false, HelpMessage = "Please enter a VolumeID for the volume to restore.")]
        [ValidatePattern("[0-9\\.]+")]
        public long VolumeID { get; set; }

        [Parameter(Position = 1, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false, HelpMessage = "Please enter the SnapshotID of a previously created snapshot on the given volume.")]
        [ValidatePattern("[0-9\\.]+")]
        public long SnapshotID { get; set; }

        [Parameter(Position = 2, Mandatory = false, ValueFromPipeline = false, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false, HelpMessage = "Name for the snapshot. If no name is given then the name of the snapshot being rolled back to is used with '- copy' appended to the end of the name.")]
        public string Name { get; set; }

        /// <summary>
        /// A switch that is not passed stays false, so the request carries false unless the caller
        /// sets it.
        /// </summary>
        [Parameter(Position = 3, Mandatory = false, ValueFromPipeline = false, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false, HelpMessage = "true: The previous active volume image is kept. false: (default) The previous active volume image is deleted.")]
        public bool SaveCurrentState { get; set; }

        [Parameter(Position = 4, Mandatory = false, ValueFromPipeline = false, ValueFromPipelineByPropertyName = false, HelpMessage = "Attributes to set")]
        public Hashtable Attributes { get; set; }

        #endregion Parameters

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            this.CheckConnection(clusterMinVersion: 7.0f, endPoints: PelroToUtilities.SFEndPoint.Cluster);
            //create a pipeline so that we can reuse get-sfsnapshot
            this.pipeline = Runspace.DefaultRunspace.CreateNestedPipeline();
        }

        /// <summary>
        /// Gathers snapshot IDs across every piped record, so Get-SFSnapshot is called once at the
        /// end instead of once per rollback.
        /// </summary>
        List<long> processedIDs = new List<long>();
        /// <summary>
        /// A nested pipeline runs inside the current runspace while this cmdlet is executing, which
        /// lets Get-SFSnapshot be invoked without a separate session.
        /// </summary>
        Pipeline pipeline = null;

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            RollbackToSnapshotRequest rollbackToSnapshotRequest = new RollbackToSnapshotRequest();

            rollbackToSnapshotRequest.VolumeID = this.VolumeID;
            rollbackToSnapshotRequest.SnapshotID = this.SnapshotID;
            rollbackToSnapshotRequest.Name = this.Name;
            rollbackToSnapshotRequest.SaveCurrentState = this.SaveCurrentState;
            rollbackToSnapshotRequest.Attributes = this.Attributes;

            // Results without a SnapshotID are skipped and contribute nothing to the final lookup.
            foreach (var elem in this.SendRequest<RollbackToSnapshotResult>("RollbackToSnapshot", rollbackToSnapshotRequest).Where(r => r.Result.SnapshotID.HasValue))
            {
                this.processedIDs.Add(elem.Result.SnapshotID.Value);
            }
        }
        protected override void EndProcessing()
        {
            // If no rollback returned an ID, Get-SFSnapshot is not run and nothing is written.
            if (this.processedIDs.Count > 0)
            {
                Command c = new Command("Get-SFSnapshot");
                c.Parameters.Add("SnapshotID", processedIDs);
                // SFConnection takes priority over Target. If neither is set, Get-SFSnapshot
                // receives no connection parameter.
                if (base.SFConnection != null) c.Parameters.Add("SFConnection", SFConnection);
                else if (base.Target != null) c.Parameters.Add("Target", Target);
                pipeline.Commands.Add(c);

                // Invoke returns a collection, and passing true writes each snapshot as its own
                // pipeline object.
                WriteObject(pipeline.Invoke(), true);
            }

            base.EndProcessing();
            // The ID list is cleared and the pipeline disposed and nulled, so nothing from this
            // invocation carries over.
            this.processedIDs.Clear();
            this.pipeline.Dispose();
            this.pipeline = null;
        }

    }
}
