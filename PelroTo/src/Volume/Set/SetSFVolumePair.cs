/*
 * Changes replication settings on paired volumes and then lists the volume pairs. BeginProcessing
 * checks the cluster connection and creates a nested pipeline. ProcessRecord sends one
 * ModifyVolumePair request for each VolumeID in the record. EndProcessing runs Get-SFVolumePair in
 * that pipeline, writes its output and disposes it.
 */
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using PelroTo.Core;
using PelroTo.Core.Helpers;
using PelroTo.Element.Api;

namespace PelroTo.Volume.Set
{
    [Cmdlet(VerbsCommon.Set, "SFVolumePair", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.Medium)]
    public class SetSFVolumePair : SFCmdlet
    {
        [Parameter(Position = 0, Mandatory = true,
            ValueFromPipeline = true,
            ValueFromPipelineByPropertyName = true,
            HelpMessage = "List of IDs of active paired volumes to be modified.")]
        [ValidatePattern(@"[0-9\.]+")]
        public long[] VolumeID { get; set; }

        [Parameter(Position = 1, Mandatory = false,
            ValueFromPipeline = false,
            HelpMessage = "Pause replication.")]
        public bool PausedManual
        {
            // This reads false when not supplied, but the request uses _pausedManual, so an
            // omitted value is sent as null, not false.
            get { return _pausedManual ?? false; }
            set { _pausedManual = value; }
        }

        private bool? _pausedManual;

        /// <summary>
        /// Matching is case-sensitive, so "async" is rejected. An omitted Mode stays null in each
        /// request.
        /// </summary>
        [Parameter(Position = 2, Mandatory = false,
            ValueFromPipeline = false,
            ValueFromPipelineByPropertyName = true,
            HelpMessage = "Volume replication mode.")]
        [ValidateSet("Async", "Sync", "SnapshotsOnly", IgnoreCase = false)]
        public string Mode { get; set; }

        Pipeline _pipeline;

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7.0f, PelroToUtilities.SFEndPoint.Cluster);
            _pipeline = Runspace.DefaultRunspace.CreateNestedPipeline();
        }
        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // Every ID in the record gets its own request carrying the same PausedManual and Mode
            // values, and the results are not read.
            foreach (long volId in VolumeID)
            {
                var req = new ModifyVolumePairRequest();
                req.VolumeID = volId;
                req.PausedManual = _pausedManual;
                req.Mode = Mode;

                // Send the request
                SendRequest<ModifyVolumePairResult>("ModifyVolumePair", req, true);
            }

        }
        /// <summary>
        /// Emits all volume pairs, through the same SFConnection or Target as the change.
        /// </summary>
        protected override void EndProcessing()
        {
            base.EndProcessing();
            // No VolumeID filter is added, and this call runs even when no record was processed.
            var cmd = new Command("Get-SFVolumePair");
            if (SFConnection != null) cmd.Parameters.Add("SFConnection", SFConnection);
            else if (Target != null) cmd.Parameters.Add("Target", Target);

            _pipeline.Commands.Add(cmd);
            WriteObject(_pipeline.Invoke(), true);
            _pipeline.Dispose();
            _pipeline = null;
        }
    }
}
