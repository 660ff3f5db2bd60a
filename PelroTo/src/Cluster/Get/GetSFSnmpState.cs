/*
 * Reads SNMP state from each connected cluster and writes each result. Disable-SFSnmp runs this
 * command at its end to report the state after disabling.
 */
using PelroTo.Core;
using PelroTo.Core.Helpers;
using System.Management.Automation;

namespace PelroTo.Cluster.Get
{
    [Cmdlet("Get", "SFSnmpState", DefaultParameterSetName = "Cluster")]
    public class GetSFSnmpState : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();

            CheckConnection(8, Core.Helpers.PelroToUtilities.SFEndPoint.Cluster, null, true);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // Each target yields one response, and its result is written as it arrives.
            foreach(PelroTo.Core.Objects.SFWrapper<PelroTo.Element.Api.GetSnmpStateResult> snmpState in SendRequest<PelroTo.Element.Api.GetSnmpStateResult>("GetSnmpState", null, true))
            {
                WriteObject(snmpState.Result, true);
            }
        }
    }
}
