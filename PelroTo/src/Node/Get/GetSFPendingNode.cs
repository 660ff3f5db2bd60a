/*
 * Lists pending nodes and can filter them by pending node ID or by wildcard name. CheckConnection
 * runs once. After that, every pipeline record sends one ListPendingNodes request and filters the
 * returned list locally by the bound parameter set. PendingNodeId is the default set, and leaving
 * it unbound writes every pending node.
 */
using System.Management.Automation;
using PelroTo.Core;
using PelroTo.Element.Api;
using System.Collections.Generic;
using PelroTo.Core.Helpers;
using PelroTo.Core.Objects;

namespace PelroTo.Node.Get
{
    [Cmdlet(VerbsCommon.Get, "SFPendingNode", DefaultParameterSetName = "PendingNodeId")]
    public class GetSFPendingNode : SFCmdlet
    {
        private long[] _pendingNodeId;

        [Parameter(Position = 0, ParameterSetName = "PendingNodeId", Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false, HelpMessage = "Please enter a pending node ID or list of pending node IDs")]
        [ValidateNotNullOrEmpty]
        [ValidatePattern(@"[0-9\.]+")]
        public long[] PendingNodeID
        {
            get { return _pendingNodeId; }
            set { _pendingNodeId = value; }
        }

        private string[] name;
        [Parameter(Position = 0, ParameterSetName = "Name", Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false, HelpMessage = "Please enter a pending node name or list of pending node names")]
        [ValidateNotNullOrEmpty]
        public string[] Name
        {
            get { return name; }
            set { name = value; }
        }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7f, PelroToUtilities.SFEndPoint.Cluster, null, true);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            foreach (var objFromApi in SendRequest<ListPendingNodesResult>("ListPendingNodes"))
            {
                switch (ParameterSetName)
                {
                    case "PendingNodeId":
                        ProcessByNodeId(objFromApi);
                        break;
                    case "Name":
                        ProcessByName(objFromApi);
                        break;
                    default:
                        throw new System.ArgumentException("Invalid parameter set.");
                }
            }
        }

        /// <summary>
        /// Matches are collected separately for each pattern. A node matching two patterns is
        /// written once for each, and output is grouped by pattern in the order the names were
        /// given.
        /// </summary>
        private void ProcessByName(SFWrapper<ListPendingNodesResult> objFromApi)
        {
            foreach (var p in name)
            {
                List<PendingNode> result = new List<PendingNode>();
                foreach (var r in objFromApi.Result.PendingNodes)
                {
                    var pattern = new WildcardPattern(p, WildcardOptions.Compiled | WildcardOptions.IgnoreCase);
                    // Contains checks only the matches for the current pattern, so it drops an
                    // entry only when it equals one already added for that same pattern.
                    if (pattern.IsMatch(r.Name) && !result.Contains(r))
                        result.Add(r);
                }

                // A pattern with no matches writes nothing and raises no error.
                if (result.Count > 0)
                    WriteObject(result, true);
            }
        }

        private void ProcessByNodeId(SFWrapper<ListPendingNodesResult> objFromApi)
        {
            if (_pendingNodeId == null) // "get all" case
            {
                WriteObject(objFromApi.Result.PendingNodes, true);
            }
            else
            {
                // Output follows the order of the requested IDs. An ID with no pending node writes
                // nothing, and the break stops at the first entry carrying that ID.
                foreach (var id in _pendingNodeId)
                {
                    foreach (var r in objFromApi.Result.PendingNodes)
                    {
                        if (r.PendingNodeID == id)
                        {
                            WriteObject(r);
                            break;
                        }
                    }
                }
            }
        }
    }
}
