/*
 * Changes the cluster fullness thresholds with one ModifyClusterFullThreshold request per record
 * and writes each returned Result. Stage2AwareThreshold and Stage3BlockThresholdPercent sit in
 * separate parameter sets at the same position, so a call supplies at most one of them.
 * MaxMetadataOverProvisionFactor belongs to every set and is always required. Each value is kept
 * in a nullable field, so the request can tell an unset parameter from an explicit zero.
 */
using System;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using PelroTo.Core;
using PelroTo.Core.Objects;
using PelroTo.Core.Validation;
using PelroTo.Core.Helpers;
using PelroTo.Element.Api;
namespace PelroTo.Cluster.Set
{
    [Cmdlet(VerbsCommon.Set, "SFClusterFullThreshold", DefaultParameterSetName = "Stage2AwareThreshold", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.High)]
    public class SetSFClusterFullThreshold : SFCmdlet
    {
        /// <summary>
        /// Stays null unless the parameter is bound; the request reads this field, not the
        /// property.
        /// </summary>
        private long? _stage2AwareThreshold;
        private long? _stage3BlockThresholdPercent;
        private long? _maxMetadataOverProvisionFactor;

        [Parameter(Position = 0, Mandatory = false, ParameterSetName = "Stage2AwareThreshold", HelpMessage = "Number of nodes worth of capacity remaining on the cluster that triggers a notification. For version Nitrogen (7.0) or lower.")]
        public Int64 Stage2AwareThreshold
        {
            // Reports 0 when unset, but only to readers of the property; the request still
            // receives null.
            get { return _stage2AwareThreshold == null ? 0 : (long)_stage2AwareThreshold; }
            set { _stage2AwareThreshold = value; }
        }

        [Parameter(Position = 0, Mandatory = false, ParameterSetName = "Stage3BlockThresholdPercent", HelpMessage = "The percent value set for stage3. At this percent full, a warning will be posted in the Alerts log. For version Oxygen (8.0) or higher.")]
        public Int64 Stage3BlockThresholdPercent
        {
            get { return _stage3BlockThresholdPercent == null ? 0 : (long)_stage3BlockThresholdPercent; }
            set { _stage3BlockThresholdPercent = value; }
        }

        [Parameter(Position = 1, Mandatory = true, HelpMessage = "A value representative of the number of times metadata space can be over provisioned relative to the amount of space available.")]
        public Int64 MaxMetadataOverProvisionFactor
        {
            get { return _maxMetadataOverProvisionFactor == null ? 0 : (long)_maxMetadataOverProvisionFactor; }
            set { _maxMetadataOverProvisionFactor = value; }
        }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7f, PelroTo.Core.Helpers.PelroToUtilities.SFEndPoint.Cluster);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            // Example: -Stage3BlockThresholdPercent 3 -MaxMetadataOverProvisionFactor 5 fills the
            // request with null, 3 and 5.
            var req = new ModifyClusterFullThresholdRequest()
            {
                Stage2AwareThreshold = this._stage2AwareThreshold,
                Stage3BlockThresholdPercent = this._stage3BlockThresholdPercent,
                MaxMetadataOverProvisionFactor = this._maxMetadataOverProvisionFactor
            };
            var resp = this.SendRequest<ModifyClusterFullThresholdResult>("ModifyClusterFullThreshold", req);
            // Passing true enumerates the selected results, so each one is written as its own
            // object.
            WriteObject(resp.Select(obj => obj.Result), true);
        }
    }
}
