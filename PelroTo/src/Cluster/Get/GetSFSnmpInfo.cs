/*
 * Reads SNMP settings from each connected cluster and writes each result. Add-SFSnmpNetwork runs
 * this command after its changes to show the new settings.
 */
using PelroTo.Core;
using PelroTo.Core.Helpers;
using System.Management.Automation;

namespace PelroTo.Cluster.Get
{
    [Cmdlet("Get", "SFSnmpInfo", DefaultParameterSetName = "Cluster")]
    public class GetSFSnmpInfo : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();

            CheckConnection(7, Core.Helpers.PelroToUtilities.SFEndPoint.Cluster, null, true);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // Writing with enumeration on unrolls the result if it is a collection.
            foreach(PelroTo.Core.Objects.SFWrapper<PelroTo.Element.Api.GetSnmpInfoResult> result in SendRequest<PelroTo.Element.Api.GetSnmpInfoResult>("GetSnmpInfo", null, true))
            {
                WriteObject(result.Result, true);
            }
        }
    }
}
