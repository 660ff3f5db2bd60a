using System.Management.Automation;
using System.Linq;

using PelroTo.Core;
using PelroTo.Core.Helpers;
using PelroTo.Element.Api;

namespace PelroTo.Volume.Set
{
    /// <summary>
    /// Set a Pelroto Cluster QoSPolicy.
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "SFQoSPolicy", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.Medium)]
    public class SetSFQoSPolicy : SFCmdlet
    {
        /// <summary>
        /// Nullable fields record whether a limit was given at all; the public getters report 0 for
        /// both unset and explicit 0.
        /// </summary>
        private int? minIOPS;
        private int? maxIOPS;
        private int? burstIOPS;
        private int? burstTime;

        /// <summary>
        /// The ID of the policy to be modified.
        /// </summary>
        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The ID of the policy to be modified.")]
        public int QoSPolicyID { get; set; }
        
        /// <summary>
        /// The name of the QoS policy.
        /// </summary>
        [Parameter(Position = 1, ValueFromPipeline = false, ValueFromPipelineByPropertyName = true, HelpMessage = "The name of the QoS policy.")]
        public string Name { get; set; }

        /// <summary>
        /// The desired minimum 4KB IOPS to guarantee.
        /// </summary>
        [Parameter(Position = 8, Mandatory = false, HelpMessage = "The desired minimum 4KB IOPS to guarantee")]
        public int MinIOPS
        {
            get { return minIOPS ?? 0; }
            set { minIOPS = value; }
        }

        /// <summary>
        /// The desired maximum 4KB IOPS to guarantee.
        /// </summary>
        [Parameter(Position = 9, Mandatory = false, HelpMessage = "The desired maximum 4KB IOPS to guarantee")]
        public int MaxIOPS
        {
            get { return maxIOPS ?? 0; }
            set { maxIOPS = value; }
        }

        /// <summary>
        /// The maximum 4KB IOPS allowed for a short time period.
        /// </summary>
        [Parameter(Position = 10, Mandatory = false, HelpMessage = "The maximum 4KB IOPS allowed for a short time")]
        public int BurstIOPS
        {
            get { return burstIOPS ?? 0; }
            set { burstIOPS = value; }
        }

        /// <summary>
        /// The time to allow a burst of maximum 4KB IOPS.
        /// </summary>
        [Parameter(Position = 11, Mandatory = false, HelpMessage = "The time to allow a burst of maximum 4KB IOPS")]
        public int BurstTime
        {
            get { return burstTime ?? 0; }
            set { burstTime = value; }
        }

        /// <summary>
        /// BeginProcessing method.
        /// </summary>
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7f, PelroToUtilities.SFEndPoint.Cluster);
        }

        /// <summary>
        /// ProcessRecord method.
        /// </summary>
        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            ModifyQoSPolicyRequest request = new ModifyQoSPolicyRequest
            {
                QosPolicyID = QoSPolicyID
            };

            // The QoS section is built only if at least one limit was supplied; otherwise the
            // request carries none.
            if (minIOPS != null || maxIOPS != null || burstIOPS != null || burstTime != null)
            {
                // Limits left unset stay null, so only the given ones are sent. For example,
                // -MaxIOPS 5000 alone gives MaxIOPS 5000 and null for the rest.
                request.Qos = new QoS()
                {
                    BurstIOPS = (burstIOPS == null ? null : (long?)burstIOPS),
                    MaxIOPS = (maxIOPS == null ? null : (long?)maxIOPS),
                    MinIOPS = (minIOPS == null ? null : (long?)minIOPS),
                    BurstTime = (burstTime == null ? null : (long?)burstTime)
                };
            }

            // A null or empty Name is not sent, so this cmdlet cannot set the name to an empty
            // string.
            if (!string.IsNullOrEmpty(Name))
            {
                request.Name = Name;
            }

            // Each response is reduced to its QosPolicy before output.
            WriteObject(SendRequest<ModifyQoSPolicyResult>("ModifyQoSPolicy", request, true).Select(r => r.Result.QosPolicy), true);
        }
    }
}
