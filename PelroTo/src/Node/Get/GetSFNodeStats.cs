/*
 * Gets node statistics. With NodeID bound, each ID gets its own GetNodeStats request and the
 * single stats object is written. Without NodeID, one ListNodeStats request returns stats for all
 * nodes, and its Nodes list is written item by item.
 */
using System.Management.Automation;
using PelroTo.Core;
using PelroTo.Element.Api;
using PelroTo.Core.Helpers;
using PelroTo.Core.Objects;

namespace PelroTo.Node.Get
{
    [Cmdlet(VerbsCommon.Get, "SFNodeStats")]
    public class GetSFNodeStats : SFCmdlet
    {
        private long[] _nodeID;

        [Parameter(Position = 0, Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false, HelpMessage = "Please enter a node ID or list of node IDs")]
        [ValidatePattern(@"[0-9\.]+")]
        public long[] NodeID
        {
            get { return _nodeID; }
            set { _nodeID = value; }
        }
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7f, PelroToUtilities.SFEndPoint.Cluster, null, true);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // Only null selects the list-all branch. An empty array binds here because there is no
            // empty check, and it sends no request at all.
            if (_nodeID != null)
            {
                foreach (var nodeId in _nodeID)
                {
                    var parameters = new GetNodeStatsRequest();
                    parameters.NodeID = nodeId;

                    foreach (var objFromApi in SendRequest<GetNodeStatsResult>("GetNodeStats", parameters))
                    {
                        // NodeID is overwritten with the requested ID, so each written object
                        // carries the ID it was fetched for.
                        objFromApi.Result.NodeStats.NodeID = nodeId;
                        WriteObject(objFromApi.Result.NodeStats);
                    }
                }
            }
            else
                foreach (var objFromApi in SendRequest<ListNodeStatsResult>("ListNodeStats"))
                    WriteObject(objFromApi.Result.NodeStats.Nodes, true);
        }
    }
}
