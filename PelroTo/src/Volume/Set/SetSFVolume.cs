/*
 * Modifies one or more volumes and then outputs their refreshed state. BeginProcessing checks the
 * GB and GiB switches against TotalSize, checks the cluster connection and creates a nested
 * pipeline kept for EndProcessing. ProcessRecord looks up each VolumeID through Get-SFVolume and
 * skips any that are not found. It then builds a ModifyVolumeRequest that carries only the values
 * the caller supplied, using the nullable backing fields to tell supplied values from omitted
 * ones. IDs of modified volumes collect in processedIDs, and EndProcessing re-reads them all with
 * one Get-SFVolume call.
 */
using System;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Collections;
using System.Collections.Generic;
using PelroTo.Core;
using PelroTo.Element.Api;
using PelroTo.Exceptions;
using PelroTo.Core.Objects;
using PelroTo.Core.Helpers;
using System.Linq.Expressions;
using Microsoft.CSharp.RuntimeBinder;

namespace PelroTo.Volume.Set
{
    [Cmdlet(VerbsCommon.Set, "SFVolume",
        DefaultParameterSetName = "q",
        SupportsShouldProcess = true,
        ConfirmImpact = ConfirmImpact.High)]
    public class SetSFVolume : SFCmdlet
    {
        /// <summary>
        /// Each nullable field stays null until its parameter is bound. The public getters turn
        /// null into a fallback value (0, -1 or true), so code that must tell an omitted value from
        /// a supplied one reads these fields, not the properties.
        /// </summary>
        private long? accountId;
        private int? minIOPS;
        private int? maxIOPS;
        private int? burstIOPS;
        private long? totalSize;
        private int? burstTime;
        private int? qosPolicyID;
        private bool? associateWithQoSPolicy;
        private Pipeline pipeline;

        //Arguments
        [Parameter(Position = 0, Mandatory = true,
            ValueFromPipeline = true,
            ValueFromPipelineByPropertyName = true,
            HelpMessage = "VolumeID(s) for the volume(s) to be modified")]
        public long[] VolumeID { get; set; }
        [Parameter(Position = 1, Mandatory = false,
            ValueFromPipeline = false,
            HelpMessage = "Account ID to which the volume is reassigned")]
        public long AccountID
        {
            // This returns 0 when no account was given, but the request reads accountId directly,
            // so an omitted account is sent as null, not 0.
            get { return accountId.HasValue ? accountId.Value : 0; }
            set { accountId = value; }
        }
        [Parameter(Position = 2, Mandatory = false,
            ValueFromPipeline = false,
            HelpMessage = "Access allowed for the volume")]
        [ValidateSet("readOnly", "readWrite", "locked", "replicationTarget", IgnoreCase = true)]
        public string Access { get; set; }
        [Parameter(Position = 3, Mandatory = false,
            ValueFromPipeline = false,
            HelpMessage = "Attributes to set")]
        public Hashtable Attributes { get; set; }
        [Parameter(Position = 4, Mandatory = false,
            ValueFromPipeline = false,
            HelpMessage = "Identify the time at which the volume was created")]
        public string SetCreateTime { get; set; }
        /// <summary>
        /// The second Parameter attribute puts MinIOPS through BurstTime in set "q", the default
        /// set, and processVolumeChange builds the QoS object only when "q" is the bound set.
        /// </summary>
        [Parameter(Position = 5, Mandatory = false,
            ValueFromPipeline = false,
            HelpMessage = "The desired minimum 4KB IOPS to guarantee")]
        [Parameter(ParameterSetName = "q")]
        public int MinIOPS
        {
            get { return minIOPS ?? -1; }
            set { minIOPS = value; }
        }
        [Parameter(Position = 6, Mandatory = false,
            ValueFromPipeline = false,
            HelpMessage = "The desired maximum 4KB IOPS to guarantee")]
        [Parameter(ParameterSetName = "q")]
        public int MaxIOPS
        {
            get { return maxIOPS ?? -1; }
            set { maxIOPS = value; }
        }
        [Parameter(Position = 7, Mandatory = false,
            ValueFromPipeline = false,
            HelpMessage = "The maximum 4KB IOPS allowed for a short time")]
        [Parameter(ParameterSetName = "q")]
        public int BurstIOPS
        {
            get { return burstIOPS ?? -1; }
            set { burstIOPS = value; }
        }
        [Parameter(Position = 8, Mandatory = false,
            ValueFromPipeline = false,
            HelpMessage = "The maximum 4KB IOPS allowed for a short time")]
        [Parameter(ParameterSetName = "q")]
        public int BurstTime
        {
            get { return burstTime ?? -1; }
            set { burstTime = value; }
        }

        [Parameter(Position = 10, Mandatory = false,
            ValueFromPipeline = false,
            HelpMessage = "New size of the volume in GB. You can only increase a volumes size")]
        public long TotalSize
        {
            get { return totalSize ?? -1; }
            set { totalSize = value; }
        }

        /// <summary>
        /// Set "p" holds the policy parameters. When it is bound, no QoS limits are sent, and the
        /// policy ID and association flag are sent instead.
        /// </summary>
        [Parameter(
            Mandatory = false,
            Position = 9,
            HelpMessage = "The ID for the policy whose QoS settings should be applied to the specified volumes.")]
        [Parameter(ParameterSetName = "p")]
        public int QoSPolicyID
        {
            get { return qosPolicyID ?? -1; }
            set { qosPolicyID = value; }
        }

        [Parameter(
            Mandatory = false,
            Position = 13,
            HelpMessage = "Associate the volume with the specified QoSPolicyID.")]
        [Parameter(ParameterSetName = "p")]
        public bool AssociateWithQoSPolicy
        {
            // This defaults to true, so when set "p" is bound the request asks to associate with
            // the policy unless the caller passes false.
            get { return associateWithQoSPolicy ?? true; }
            set { associateWithQoSPolicy = value; }
        }
        [Parameter(
            Mandatory = false,
            Position = 11,
            ValueFromPipeline = false,
            ValueFromPipelineByPropertyName = false,
            HelpMessage = "Switch used to interpret total size as GB")]
        public SwitchParameter GB { get; set; }
        [Parameter(
            Mandatory = false,
            Position = 12,
            ValueFromPipeline = false,
            ValueFromPipelineByPropertyName = false,
            HelpMessage = "Switch used to interpret total size as GiB")]
        public SwitchParameter GiB { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            // The two switches scale TotalSize by different factors, so using both at once is
            // reported as an error.
            if (GB.IsPresent)
            {
                if (GiB.IsPresent)
                {
                    var errDetails = new ErrorDetails("GB and GiB are mutually exclusive switches");
                    PelroToUtilities.HandleError(new ErrorRecord(
                        new ArgumentException(), errDetails.Message, ErrorCategory.InvalidArgument, this), this, true);
                }

            }

            // totalSize is only set when TotalSize was bound, so a unit switch without a size is
            // reported. TotalSize is not taken from the pipeline, so its value is already known at
            // this point.
            if (!totalSize.HasValue)
            {
                if (GB.IsPresent)
                {
                    var errDetails = new ErrorDetails("Total Size must be specified when using the GB switch parameter");
                    PelroToUtilities.HandleError(new ErrorRecord(
                        new ArgumentException(), errDetails.Message, ErrorCategory.InvalidArgument, this), this, true);
                }
            }
            if (!totalSize.HasValue)
            {
                if (GiB.IsPresent)
                {
                    var errDetails = new ErrorDetails("Total Size must be specified when using the GiB switch parameter");
                    PelroToUtilities.HandleError(new ErrorRecord(
                        new ArgumentException(), errDetails.Message, ErrorCategory.InvalidArgument, this), this, true);
                }
            }

            CheckConnection(7.0f, PelroToUtilities.SFEndPoint.Cluster);
            // The pipeline is kept in the field so that EndProcessing can run Get-SFVolume in the
            // current runspace.
            pipeline = Runspace.DefaultRunspace.CreateNestedPipeline();
        }

        /// <summary>
        /// Collects the IDs of volumes whose ModifyVolume call returned results, across all
        /// pipeline records. EndProcessing reads the list and then clears it.
        /// </summary>
        private List<long> processedIDs = new List<long>();
        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            foreach (var volumeId in VolumeID)
            {
                // get Volume object prior to modification
                var volume = getVolumeById(volumeId);

                // A null volume means Get-SFVolume found nothing. The error was already reported
                // in getVolumeById, so the loop moves on to the next ID.
                if (volume != null)
                {
                    processVolumeChange(volume);
                }
            }
        }

        /// <summary>
        /// Fetches the current volume by running Get-SFVolume in a new nested pipeline. It passes
        /// the same SFConnection, or failing that the same Target, so the lookup reaches the
        /// cluster being modified. A Pipeline can be invoked only once, so each lookup creates and
        /// disposes its own. Only the first returned object is used.
        /// </summary>
        private PelroTo.Element.Api.Volume getVolumeById(long id)
        {
            var pipeline = Runspace.DefaultRunspace.CreateNestedPipeline();

            var cmd = new Command("Get-SFVolume");
            cmd.Parameters.Add("VolumeID", id);

            if (SFConnection != null)
            {
                cmd.Parameters.Add("SFConnection", SFConnection);
            }
            else if (Target != null)
            {
                cmd.Parameters.Add("Target", Target);
            }
            pipeline.Commands.Add(cmd);

            var psResults = pipeline.Invoke().FirstOrDefault();
            pipeline.Dispose();
            if (psResults == null)
            {
                string message = String.Format("Unable to find Volume {0}. Cannot continue with volume modification.", id);

                // After the error is reported the method returns null, so ProcessRecord skips this
                // ID and continues with the rest.
                PelroToUtilities.HandleError(new ErrorRecord(
                    new VolumeException(message),
                    message,
                    ErrorCategory.InvalidData,
                    this), this, false);

                return null;
            }

            // The returned PSObject wraps the volume, so BaseObject is cast back to the API Volume
            // type.
            return (PelroTo.Element.Api.Volume)psResults.BaseObject;
        }

        /// <summary>
        /// Builds and sends one ModifyVolume request for a single volume, leaving every property
        /// the caller did not supply as null. The QoS part depends on the bound parameter set, and
        /// the size depends on the unit switches.
        /// </summary>
        private void processVolumeChange(PelroTo.Element.Api.Volume volBeforeModify)
        {
            // Build the request to be sent with the POST
            var req = new ModifyVolumeRequest()
            {
                VolumeID = volBeforeModify.VolumeID,

                // only include properties which should be modified
                AccountID = accountId,
                Access = !string.IsNullOrEmpty(Access) ? Access : null
            };

            // Build the Qos object
            if (this.ParameterSetName == "q")
            {
                // A QoS object is created only if at least one limit was bound. Example: passing
                // only -MinIOPS 100 gives a Qos with MinIOPS 100 and the other three unset. A
                // bound negative value still creates the Qos, but that field stays unset, because
                // the checks below need a value greater than -1.
                if (minIOPS.HasValue || maxIOPS.HasValue || burstIOPS.HasValue || burstTime.HasValue)
                {
                    req.Qos = new QoS();

                    if (MinIOPS > -1)
                        req.Qos.MinIOPS = MinIOPS;

                    if (MaxIOPS > -1)
                        req.Qos.MaxIOPS = MaxIOPS;

                    if (BurstIOPS > -1)
                        req.Qos.BurstIOPS = BurstIOPS;

                    if (BurstTime > -1)
                        req.Qos.BurstTime = BurstTime;
                }
            }
            else
            {
                // Asking to associate without an ID is reported as an error only when the volume
                // has no policy of its own. If the volume already has a QosPolicyID, the request
                // goes ahead with a null policy ID.
                if (associateWithQoSPolicy.HasValue && ! qosPolicyID.HasValue)
                {
                    if (!volBeforeModify.QosPolicyID.HasValue)
                    {
                        const string message = "Missing QosPolicyID. Unable to Associate with QoS Policy because there is no QoSPolicyID to use. Please supply on."; ;
                        PelroToUtilities.HandleError(new ErrorRecord(
                            new VolumeException(message),
                            message,
                            ErrorCategory.InvalidData,
                            this), this, true);
                    }
                }

                // Converts the int? to long?, so an omitted policy ID stays null instead of
                // becoming 0.
                req.QosPolicyID = qosPolicyID.HasValue ? (long?) qosPolicyID.GetValueOrDefault() : null;
                req.AssociateWithQoSPolicy = AssociateWithQoSPolicy;

            }

            // Convert TotalSize to bytes if necessary
            var vsize = totalSize;
            if (vsize != null)
            {
                // Example: TotalSize 10 with -GB becomes 10 × 1,000,000,000 = 10,000,000,000. With
                // -GiB it becomes 10 × 1,073,741,824 = 10,737,418,240. With neither switch the
                // value is sent unchanged.
                if (GB.IsPresent)
                {
                    // convert to byte size
                    long fact = Convert.ToInt64(Math.Pow(1000, 3));
                    vsize = vsize * fact;
                }
                if (GiB.IsPresent)
                {
                    long fact = Convert.ToInt64(Math.Pow(1024, 3));
                    vsize = vsize * fact;
                }
            }

            // Set totalsize
            req.TotalSize = vsize;

            // Set Attributes
            req.Attributes = Attributes;

            // Set the create time
            req.SetCreateTime = SetCreateTime;

            // Send the request
            var results = SendRequest<ModifyVolumeResult>("ModifyVolume", req, true);
            // One ID is added for each returned wrapper, so an empty result list leaves the volume
            // out of the final re-read.
            foreach (var response in results)
            {
                processedIDs.Add(volBeforeModify.VolumeID);
            }
        }

        /// <summary>
        /// Re-reads every modified volume with a single Get-SFVolume call over the collected IDs,
        /// through the same SFConnection or Target, and writes each returned object separately. The
        /// pipeline field is disposed whether or not any volume was modified.
        /// </summary>
        protected override void EndProcessing()
        {
            base.EndProcessing();
            if (processedIDs.Count > 0)
            {
                var cmd = new Command("Get-SFVolume");
                cmd.Parameters.Add("VolumeID", processedIDs);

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
                processedIDs.Clear();
            }

            pipeline.Dispose();
            pipeline = null;
        }
    }
}
