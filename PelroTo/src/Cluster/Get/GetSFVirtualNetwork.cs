using System.Management.Automation;

namespace PelroTo.Cluster.Get
{
    using Core;
    using Core.Helpers;
    using PelroTo.Element.Api;
    using System.Management.Automation;

    /// <summary>
    /// The ID set is the default, so a list given by position or piped in is taken as IDs; when
    /// neither list is given the request carries no IDs and no tags.
    /// </summary>
    [Cmdlet("Get", "SFVirtualNetwork", DefaultParameterSetName = "VirtualNetworkID")]
    public class GetSFVirtualNetwork : SFCmdlet
    {
        /// <summary>
        /// VirtualNetworkIDs to return in the list.
        /// </summary>
        [Parameter(Position = 0, ParameterSetName = "VirtualNetworkID", Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false, HelpMessage = "Please enter a VirtualNetworkID or list of VirtualNetworkIDs")]
        [ValidateNotNullOrEmpty]
        [ValidatePattern("[0-9\\.]+")]
        public long[] VirtualNetworkID { get; set; }

        /// <summary>
        /// VirtualNetworkTags to return in the list.
        /// </summary>
        [Parameter(Position = 0, ParameterSetName = "VirtualNetworkTag", Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false, HelpMessage = "Please enter a VirtualNetworkTag or list of VirtualNetworkTag")]
        [ValidateNotNullOrEmpty]
        [ValidatePattern("[0-9\\.]+")]
        public long[] VirtualNetworkTag { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();

            CheckConnection(7, Core.Helpers.PelroToUtilities.SFEndPoint.Cluster, null, true);
        }

        /// <summary>
        /// Both lists bind from the pipeline, so ProcessRecord runs once per piped item and sends
        /// one request for each.
        /// </summary>
        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            var request = new ListVirtualNetworksRequest();

            // Only one parameter set is active at a time, so IDs and tags are never sent together.
            switch(this.ParameterSetName)
            {
                case "VirtualNetworkID":
                    request.VirtualNetworkIDs = this.VirtualNetworkID;
                    break;

                case "VirtualNetworkTag":
                    request.VirtualNetworkTags = this.VirtualNetworkTag;
                    break;
            }

            // Each target's VirtualNetworks array is unrolled into separate output objects.
            foreach (var response in SendRequest<ListVirtualNetworksResult>("ListVirtualNetworks", request, true))
            {
                WriteObject(response.Result.VirtualNetworks, true);
            }
        }
    }
}
