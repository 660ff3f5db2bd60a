/*
 * Reads the SNMP access control list from each connected cluster and writes each response's result
 * object. The connection is checked in BeginProcessing before any request is sent.
 */
using PelroTo.Core;
using PelroTo.Core.Helpers;
using System.Management.Automation;

namespace PelroTo.Cluster.Get
{
    [Cmdlet("Get", "SFSnmpAcl", DefaultParameterSetName = "Cluster")]
    public class GetSFSnmpAcl : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();

            CheckConnection(8, Core.Helpers.PelroToUtilities.SFEndPoint.Cluster, null, true);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // One result comes from each connected target, written in the order returned.
            foreach(PelroTo.Core.Objects.SFWrapper<PelroTo.Element.Api.GetSnmpACLResult> ACL in SendRequest<PelroTo.Element.Api.GetSnmpACLResult>("GetSnmpACL", null, true))
            {
                WriteObject(ACL.Result, true);
            }
        }
    }
}
