/*
 * Lists active cluster nodes and can filter them by ID or by wildcard name. CheckConnection runs
 * once in BeginProcessing. After that, every ProcessRecord fetches the full list with
 * ListActiveNodes and passes each response to the filter for the bound parameter set. NodeId is
 * the default set, so a call with no arguments reaches ProcessByNodeId with nodeId null and writes
 * every node. Filtering is done locally on the returned list, so each pipeline record costs one
 * full list request.
 */
using System;
using System.Management.Automation;
using System.Collections.Generic;
using PelroTo.Core;
using PelroTo.Element.Api;
using System.Linq;
using PelroTo.Core.Helpers;
using PelroTo.Core.Objects;

namespace PelroTo.Node.Get
{
    [Cmdlet(VerbsCommon.Get, "SFActiveNode", DefaultParameterSetName = "NodeId")]
    public class GetSFNode : SFCmdlet
    {
        private long[] nodeId;
        [Parameter(Position = 0, ParameterSetName = "NodeId", Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false, HelpMessage = "Please enter a node ID or list of node IDs")]
        [ValidateNotNullOrEmpty]
        [ValidatePattern(@"[0-9\.]+")]
        public long[] NodeID
        {
            get
            {
                return nodeId;
            }
            set
            {
                nodeId = value;
            }
        }

        private string[] name;
        [Parameter(Position = 0, ParameterSetName = "Name", Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false, HelpMessage = "Please enter a node name or list of node names")]
        [ValidateNotNullOrEmpty]
        [ValidatePattern(@"[A-Za-z]+")]
        public string[] Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7f, PelroToUtilities.SFEndPoint.Cluster, null, true);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            foreach (var objFromApi in SendRequest<ListActiveNodesResult>("ListActiveNodes"))
            {
                switch (ParameterSetName)
                {
                    case "NodeId":
                        ProcessByNodeId(objFromApi);
                        break;
                    case "Name":
                        ProcessByName(objFromApi);
                        break;
                    default:
                        throw new ArgumentException("Invalid parameter set.");
                }
            }
        }

        /// <summary>
        /// Each name is a case-insensitive wildcard. Matches from all patterns are gathered in
        /// pattern order, so nodes matching 'sf-*' come before nodes that match only '*01'.
        /// </summary>
        private void ProcessByName(SFWrapper<ListActiveNodesResult> objFromApi)
        {
            var returnItems = new List<PelroTo.Element.Api.Node>();

            foreach (var p in name)
            {
                var pattern = new WildcardPattern(p, WildcardOptions.Compiled | WildcardOptions.IgnoreCase);
                var result = objFromApi.Result.Nodes.Where(r => pattern.IsMatch(r.Name)).ToList();
                returnItems.AddRange(result);
            }

            if (returnItems.Count > 0)
            {
                // Every match comes from the same Nodes list, so a node matched by both 'sf-*' and
                // '*01' is the same entry and Distinct writes it once. If nothing matched, nothing
                // is written.
                WriteObject(returnItems.Distinct(), true);
            }
        }

        private void ProcessByNodeId(SFWrapper<ListActiveNodesResult> objFromApi)
        {
            if (nodeId == null) // "get all" case
            {
                WriteObject(objFromApi.Result.Nodes, true);
            }
            else
            {
                foreach (var id in nodeId)
                {
                    // FirstOrDefault takes the first node with this ID and returns null when no
                    // node has it; that value goes to WriteObject as is. A repeated ID writes its
                    // node again.
                    var item = objFromApi.Result.Nodes.FirstOrDefault(r => r.NodeID == id);
                    WriteObject(item);
                }
            }
        }
    }
}
