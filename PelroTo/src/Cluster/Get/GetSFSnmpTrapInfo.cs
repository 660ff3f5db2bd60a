/*
 * Reads SNMP trap settings from each connected cluster and writes each result. These are the
 * recipient list and trap flags that Add-SFSnmpTrapRecipient reads and resends, and that cmdlet
 * also runs this command to show its outcome.
 */
using PelroTo.Core;
using PelroTo.Core.Helpers;
using System.Management.Automation;

namespace PelroTo.Cluster.Get
{
    [Cmdlet("Get", "SFSnmpTrapInfo", DefaultParameterSetName = "Cluster")]
    public class GetSFSnmpTrapInfo : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();

            CheckConnection(7, Core.Helpers.PelroToUtilities.SFEndPoint.Cluster, null, true);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            foreach(PelroTo.Core.Objects.SFWrapper<PelroTo.Element.Api.GetSnmpTrapInfoResult> trapInfo in SendRequest<PelroTo.Element.Api.GetSnmpTrapInfoResult>("GetSnmpTrapInfo", null, true))
            {
                WriteObject(trapInfo.Result, true);
            }
        }
    }
}
