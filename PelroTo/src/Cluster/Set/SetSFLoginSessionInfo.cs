/*
 * Sets the cluster's login session timeout, then reports the resulting setting. Each record sends
 * its Timeout in a SetLoginSessionInfo request. After all records, EndProcessing runs
 * Get-SFLoginSessionInfo once in the nested pipeline made in BeginProcessing, on the same
 * connection or target, and writes what it returns.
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
    [Cmdlet(VerbsCommon.Set, "SFLoginSessionInfo", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.Medium)]
    public class SetSFLoginSessionInfo : SFCmdlet
    {
        /// <summary>
        /// The pattern accepts seconds, minutes:seconds or hours:minutes:seconds, with minutes and
        /// seconds kept within 0-59. So "45", "1:30" and "00:30:00" pass, while "0:60" fails.
        /// </summary>
        [Parameter(Position = 0, Mandatory = true, HelpMessage = "Cluster authentication expiration period. Formatted in HH:mm:ss.")]
        [SFValidatePattern("^(?:(?:([1]?[0-9]?[0-9]?[0-9]?[0-9]?[0-9]?[0-9]?\\d):)?([0-5]?\\d):)?([0-5]?\\d)$", "The argument is not in the format of HH:mm:ss.")]
        public string Timeout { get; set; }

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
            var request = new SetLoginSessionInfoRequest()
            {
                Timeout = Timeout
            };
            SendRequest<SetLoginSessionInfoResult>("SetLoginSessionInfo", request);
        }

        protected override void EndProcessing()
        {
            Command getCmd = new Command("Get-SFLoginSessionInfo");
            // SFConnection takes precedence over Target; if neither is set, the Get command gets
            // no connection argument.
            if (this.SFConnection != null)
            {
                getCmd.Parameters.Add("SFConnection", this.SFConnection);
            }else if (this.Target != null)
            {
                getCmd.Parameters.Add("Target", this.Target);
            }
            this._pipeline.Commands.Add(getCmd);
            WriteObject(_pipeline.Invoke(), true);
            base.EndProcessing();
            // The pipeline is disposed only after Invoke has returned and its output has been
            // written.
            _pipeline.Dispose();
            _pipeline = null;
        }

    }
}
