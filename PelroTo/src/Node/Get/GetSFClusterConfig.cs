/*
 * Reads the cluster configuration from a node. CheckConnection is called once with the Node
 * endpoint, then each record sends GetClusterConfig and writes the Cluster object of every
 * response, enumerating it if it is a collection.
 */
using System.Management.Automation;
using PelroTo.Core;
using PelroTo.Element.Api;
using PelroTo.Core.Helpers;

namespace PelroTo.Node.Get
{
    [Cmdlet(VerbsCommon.Get, "SFClusterConfig")]
    public class GetSFClusterConfig : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7f, PelroToUtilities.SFEndPoint.Node, null, true);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            foreach (var objFromApi in SendRequest<GetClusterConfigResult>("GetClusterConfig"))
                WriteObject(objFromApi.Result.Cluster, true);
        }
    }
}
