/*
 * Clears cluster faults. The FaultType value is sent as FaultTypes in one ClearClusterFaults
 * request per input record, and each returned wrapper's Result is written out. The connection
 * check in BeginProcessing runs once, before any record is handled.
 */
using System;
using System.Management.Automation;
using PelroTo.Core;
using PelroTo.Element.Api;
using PelroTo.Core.Objects;
using PelroTo.Core.Validation;

namespace PelroTo.Cluster.Remove
{
    [Cmdlet(VerbsCommon.Remove, "SFClusterFault", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.High)]
    public class RemoveSFClusterFault : SFCmdlet
    {
        [Parameter(Position = 0, Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false, HelpMessage = "Specify the fault type to be removed.")]
        [ValidateSet("all", "current", "resolved", IgnoreCase = true)]
        public string FaultType { get { return this._faultType; } set { this._faultType = value.ToLower(); } }
        /// <summary>
        /// This default is used when FaultType is not bound, so a call with no arguments clears all
        /// faults.
        /// </summary>
        private string _faultType = "all";

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7f, PelroTo.Core.Helpers.PelroToUtilities.SFEndPoint.Cluster);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            var req = new ClearClusterFaultsRequest()
            {
                FaultTypes = this._faultType

            };
            var resp = this.SendRequest<ClearClusterFaultsResult>("ClearClusterFaults", req);
            foreach(var wrapper in resp)
            {
                WriteObject(wrapper.Result);
            }
        }
    }
}
