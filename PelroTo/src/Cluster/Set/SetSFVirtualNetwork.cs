/*
 * Modifies one or more virtual networks, then reads them back. ProcessRecord runs once per piped
 * ID or tag: it copies the bound fields into a ModifyVirtualNetworkRequest, sends it, and records
 * the key in processedKeys. EndProcessing uses that list to run a single Get-SFVirtualNetwork in
 * the nested pipeline created in BeginProcessing, selecting by ID or by tag to match the parameter
 * set, and writes the returned networks. Name, Netmask, Svip and Attributes are not taken from the
 * pipeline, so every record shares the same values for them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using PelroTo.Core;
using PelroTo.Core.Objects;
using PelroTo.Element.Api;
using System.Collections;

namespace PelroTo.Cluster.Set
{
    [Cmdlet(VerbsCommon.Set, "SFVirtualNetwork", DefaultParameterSetName = "VirtualNetworkID", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.High)]
    public class SetSFVirtualNetwork : SFCmdlet
    {
        private Pipeline pipeline;
        /// <summary>
        /// The ID or tag of every record processed, so EndProcessing reads back each changed
        /// network.
        /// </summary>
        private List<long> processedKeys = new List<long>();

        /// <summary>
        /// This is the default set, so an ambiguous positional value is bound as an ID.
        /// </summary>
        [Parameter(Position = 0, ParameterSetName = "VirtualNetworkID", Mandatory = true, ValueFromPipeline = true, HelpMessage = "Unique identifier of the virtual network to modify.")]
        [ValidatePattern("[0-9\\.]+")]
        public long VirtualNetworkID { get; set; }
        [Parameter(Position = 0, ParameterSetName = "VirtualNetworkTag", Mandatory = true, ValueFromPipeline = true, HelpMessage = "A unique virtual network (VLAN) tag. Supported values are 1 to 4095 (the number zero (0) is not supported).")]
        [ValidatePattern("[0-9\\.]+")]
        [ValidateRange(1, 4095)]
        public long VirtualNetworkTag { get; set; }
        [Parameter(Position = 1, Mandatory = false, ValueFromPipeline = false, HelpMessage = "New name for the network.")]
        public string Name { get; set; }
        [Parameter(Position = 2, Mandatory = false, ValueFromPipeline = true, HelpMessage = "New addressBlock to set for this Virtual Network object. This may contain new address blocks to add to the existing object or it may omit unused address blocks that need to be removed. Alternatively, existing address blocks may be extended or reduced in size. The size of the starting addressBlocks for a Virtual Network object.")]
        public AddressBlock[] AddressBlocks { get; set; }
        [Parameter(Position = 3, Mandatory = false, ValueFromPipeline = false, HelpMessage = "New netmask for this virtual network.")]
        public string Netmask { get; set; }
        [Parameter(Position = 4, Mandatory = false, ValueFromPipeline = false, HelpMessage = "The storage virtual IP address for this virtual network. The svip for Virtual Network cannot be changed. A new Virtual Network must be created in order to use a different svip address.")]
        public string Svip { get; set; }
        [Parameter(Mandatory = false, Position = 5, ValueFromPipeline = false, HelpMessage = "A new list of Name/Value pairs in JSON object format.")]
        public Hashtable Attributes { get; set; }
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            // As in the SSL certificate setter, the connection check passes the extra null and
            // true arguments.
            this.CheckConnection(7f, PelroTo.Core.Helpers.PelroToUtilities.SFEndPoint.Cluster, null, true);
            pipeline = Runspace.DefaultRunspace.CreateNestedPipeline();
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();
            // Skipped when no record was processed, so no query is sent with an empty ID list.
            if (processedKeys.Count == 0)
            {
                return;
            }

            Command getCmd = new Command("Get-SFVirtualNetwork");
            // The read-back selects the networks by the same key the caller used for the change.
            switch (this.ParameterSetName)
            {
                case "VirtualNetworkID":
                    // The whole list goes as one argument, so IDs 5 and 7 piped in become a single
                    // read with VirtualNetworkID 5,7.
                    getCmd.Parameters.Add("VirtualNetworkID", processedKeys);
                    break;
                case "VirtualNetworkTag":
                    getCmd.Parameters.Add("VirtualNetworkTag", processedKeys);
                    break;
            }
            if (this.SFConnection != null)
            {
                getCmd.Parameters.Add("SFConnection", this.SFConnection);
            }
            else if (this.Target != null)
            {
                getCmd.Parameters.Add("Target", this.Target);
            }
            this.pipeline.Commands.Add(getCmd);
            WriteObject(this.pipeline.Invoke(), true);
            // The pipeline is disposed after its output has been written, and the field is then
            // cleared.
            pipeline.Dispose();
            pipeline = null;
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            ModifyVirtualNetworkRequest request = new ModifyVirtualNetworkRequest();
            // Only one of the two keys is set on the request, matching the parameter set that
            // PowerShell bound.
            switch (this.ParameterSetName)
            {
                case "VirtualNetworkID":
                    request.VirtualNetworkID = VirtualNetworkID;
                    // Keys accumulate across records and duplicates are kept, so piping 5 twice
                    // puts 5 in the list twice.
                    processedKeys.Add(VirtualNetworkID);
                    break;
                case "VirtualNetworkTag":
                    request.VirtualNetworkTag = VirtualNetworkTag;
                    processedKeys.Add(VirtualNetworkTag);
                    break;
            }
            if (this.AddressBlocks != null)
            {
                // Each block is copied into a new AddressBlockParams holding only Start and Size;
                // with no blocks given, the request's list stays null.
                request.AddressBlocks = (from a in this.AddressBlocks select new AddressBlockParams { Size = a.Size, Start = a.Start }).ToArray<AddressBlockParams>();
            }
            // These four are assigned even when null, so an unbound parameter reaches the request
            // as null.
            request.Name = this.Name;
            request.Netmask = this.Netmask;
            request.Svip = this.Svip;
            request.Attributes = this.Attributes;
            var resp = this.SendRequest<AddVirtualNetworkResult>("ModifyVirtualNetwork", request);
        }
    }
}
