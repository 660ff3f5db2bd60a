/*
 * Reads a node's configuration. CheckConnection is called once with the Node endpoint, then each
 * record sends GetConfig and writes the Config object of every response, enumerating it if it is a
 * collection.
 */
using System.Management.Automation;
using PelroTo.Core;
using PelroTo.Element.Api;
using PelroTo.Core.Helpers;

namespace PelroTo.Node.Get
{
    [Cmdlet(VerbsCommon.Get, "SFConfig")]
    public class GetSFConfig : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7f, PelroToUtilities.SFEndPoint.Node, null, true);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            foreach (var objFromApi in SendRequest<GetConfigResult>("GetConfig"))
                WriteObject(objFromApi.Result.Config, true);
        }
    }
}
