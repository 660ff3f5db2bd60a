/*
 * Adds pending nodes. Every ID bound for a pipeline record goes out in one AddNodes request after
 * a single CheckConnection call, and the Nodes list of each response is written item by item.
 */
using System.Management.Automation;
using PelroTo.Core;
using PelroTo.Element.Api;
using PelroTo.Core.Helpers;

namespace PelroTo.Node.Add
{
    [Cmdlet(VerbsCommon.Add, "SFNode", ConfirmImpact = ConfirmImpact.Medium)]
    public class AddSFNode : SFCmdlet
    {
        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = true, HelpMessage = "Please enter one or more pending Node IDs")]
        [ValidateNotNullOrEmpty]
        public long[] PendingNodeID { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7f, PelroToUtilities.SFEndPoint.Cluster, null, true);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            var parameter = new AddNodesRequest();
            // All IDs bound for this record share one request, so `Add-SFNode 4 5 6` binds all
            // three at once and sends one AddNodes call.
            parameter.PendingNodes = PendingNodeID;

            foreach (var objFromApi in SendRequest<AddNodesResult>("AddNodes", parameter))
                WriteObject(objFromApi.Result.Nodes, true);
        }
    }
}
