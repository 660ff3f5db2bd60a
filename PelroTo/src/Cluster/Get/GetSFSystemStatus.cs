/*
 * Sends GetSystemStatus and writes the result of every response. Unlike the other commands here,
 * the connection is checked against the node endpoint rather than the cluster.
 */
using PelroTo.Core;
using PelroTo.Core.Helpers;
using PelroTo.Element.Api;
using System.Linq;
using System.Management.Automation;

namespace PelroTo.Cluster.Get
{
    [Cmdlet("Get", "SFSystemStatus")]
    public class GetSFSystemStatus : PelroTo.Core.SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7, Core.Helpers.PelroToUtilities.SFEndPoint.Node, null, true);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            var Result = SendRequest<GetSystemStatusResult>("GetSystemStatus", null);
            // Only Result is kept from each wrapper.
            WriteObject(Result.Select(o => o.Result), true);
        }
    }
}
