/*
 * Gets the pending operation reported by a node. CheckConnection is called once with the Node
 * endpoint. Each record then sends GetPendingOperation and writes every response's Result as one
 * object, because enumeration covers the sequence of results and not their members.
 */
using System.Linq;
using System.Management.Automation;
using PelroTo.Core;
using PelroTo.Element.Api;
using PelroTo.Core.Helpers;

namespace PelroTo.Node.Get
{
    [Cmdlet(VerbsCommon.Get, "SFPendingOperation")]
    public class GetSFPendingOperation : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7f, PelroToUtilities.SFEndPoint.Node, null, true);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            var result = SendRequest<GetPendingOperationResult>("GetPendingOperation");
            WriteObject(result.Select(obj => obj.Result), true);
        }
    }
}
