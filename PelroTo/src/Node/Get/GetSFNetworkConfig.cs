/*
 * Reads a node's network configuration. CheckConnection is called once with the Node endpoint,
 * then each record sends GetNetworkConfig and writes the Network object of every response,
 * enumerating it if it is a collection.
 */
using System.Management.Automation;
using PelroTo.Core;
using PelroTo.Element.Api;
using PelroTo.Core.Helpers;

namespace PelroTo.Node.Get
{
    [Cmdlet(VerbsCommon.Get, "SFNetworkConfig")]
    public class GetSFNetworkConfig : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7f, PelroToUtilities.SFEndPoint.Node, null, true);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            foreach (var objFromApi in SendRequest<GetNetworkConfigResult>("GetNetworkConfig"))
                WriteObject(objFromApi.Result.Network, true);
        }
    }
}
