/*
 * Adds one SNMP network entry on each connected cluster: it reads the current network list,
 * appends the entry and sends the full list back in a set request. A nested pipeline is created in
 * BeginProcessing and held in a field until EndProcessing. EndProcessing runs Get-SFSnmpInfo
 * through it with the same connection or target, writes that output and disposes it, so the caller
 * sees the settings after every record is handled.
 */
using PelroTo.Core;
using PelroTo.Core.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace PelroTo.Cluster.Add
{
    [Cmdlet("Add", "SFSnmpNetwork", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.None)]
    public class AddSFSnmpNetwork : SFCmdlet
    {
        Pipeline pipeline = null;

        [Parameter(Position = 1, Mandatory = true, HelpMessage = "A Cidr network mask. This network mask must be an integer greater than or equal to 0, and less than or equal to 32. It must also not be equal to 31.")]
        public int Cidr { get; set; }

        [Parameter(Position = 0, Mandatory = true, HelpMessage = "ro: read-only access.*, rw: for read-write access, rosys: for read-only access to a restricted set of system information.")]
        [ValidatePattern("[A-Za-z]+")]
        [ValidateSet("ro", "rw", "rosys", IgnoreCase = true)]
        public string Access { get; set; }

        [Parameter(Position = 2, Mandatory = true, HelpMessage = "SNMP community string.")]
        public string Community { get; set; }

        [Parameter(Position = 3, Mandatory = true, HelpMessage = "This parameter along with the cidr variable is used to control which network the access and community string apply to. The special value of 'default' is used to specify an entry that applies to all networks. The cidr mask is ignored when network value is either a host name or default.")]
        public string Network { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(8, Core.Helpers.PelroToUtilities.SFEndPoint.Cluster, null, true);
            pipeline = Runspace.DefaultRunspace.CreateNestedPipeline();
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();

            Command getCommand = new Command("Get-SFSnmpInfo");
            if (SFConnection != null) getCommand.Parameters.Add("SFConnection", SFConnection);
            else if (Target != null) getCommand.Parameters.Add("Target", Target);
            pipeline.Commands.Add(getCommand);
            WriteObject(pipeline.Invoke(), true);
            pipeline.Dispose();
            pipeline = null;
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            foreach(Core.Objects.SFWrapper<PelroTo.Element.Api.GetSnmpInfoResult> snmpInfo in SendRequest<PelroTo.Element.Api.GetSnmpInfoResult>("GetSnmpInfo", null, true))
            {
                // A null list counts as empty. With two networks configured the request carries
                // three, the new one last, and no check is made for an equal entry.
                var existingNetworks = (snmpInfo.Result.Networks == null) ? new List<PelroTo.Element.Api.SnmpNetwork>() : snmpInfo.Result.Networks.ToList();

                PelroTo.Element.Api.SnmpNetwork newNetwork = new PelroTo.Element.Api.SnmpNetwork() { Access = this.Access, Community = this.Community, Cidr = this.Cidr, Network = this.Network };
                existingNetworks.Add(newNetwork);

                PelroTo.Element.Api.SetSnmpInfoRequest request = new PelroTo.Element.Api.SetSnmpInfoRequest();
                request.Networks = existingNetworks.ToArray();
                // Both flags are set on every add rather than copied from the values read, so an
                // add also leaves SNMP enabled and SnmpV3Enabled false.
                request.SnmpV3Enabled = false;
                request.Enabled = true;

                // Set is sent only if ShouldProcess passes for this target; an API error from it
                // returns and skips any remaining targets.
                if (WhatIfShouldProcessHandler(snmpInfo.Target.Target) && SingleConnectionRequest<PelroTo.Element.Api.SetSnmpInfoResult>("SetSnmpInfo", snmpInfo.Target, request).Error.HasAPIError(this, true))
                {
                    return;
                }
            }
        }
    }
}
