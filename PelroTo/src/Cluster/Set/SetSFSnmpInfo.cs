/*
 * Updates the cluster's SNMP settings, then shows the result. Each record builds a
 * SetSnmpInfoRequest from the two flags and the optional network and USM user lists, with repeated
 * entries removed, and sends it. EndProcessing then runs Get-SFSnmpInfo once in the nested
 * pipeline made in BeginProcessing, over the same connection or target, and writes what comes
 * back.
 */
using System;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using PelroTo.Core;
using PelroTo.Core.Helpers;
using PelroTo.Core.Objects;
using PelroTo.Element.Api;

namespace PelroTo.Cluster.Set
{
    [Cmdlet(VerbsCommon.Set, "SFSnmpInfo", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.High)]
    public class SetSFSnmpInfo : SFCmdlet
    {
        private Pipeline pipeline;
        [Parameter(Position = 0, Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "List of networks and what type of access they have to the SNMP servers running on the cluster nodes. See SNMP Network Object for possible 'networks' values. SNMP v2 only.")]
        public SnmpNetwork[] Networks { get; set; }
        [Parameter(Position = 1, Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "If set to 'true', then SNMP is enabled on each node in the cluster.")]
        public bool Enabled { get; set; }
        [Parameter(Position = 2, Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "If set to 'true', then SNMP v3 is enabled on each node in the cluster.")]
        public bool SnmpV3Enabled { get; set; }
        [Parameter(Position = 3, Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "If SNMP v3 is enabled, this value must be passed in place of the 'networks' parameter. SNMP v3 only.")]
        public SnmpV3UsmUser[] UsmUsers { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7f, PelroToUtilities.SFEndPoint.Cluster);
            pipeline = Runspace.DefaultRunspace.CreateNestedPipeline();
        }

        protected override void EndProcessing()
        {
            // The base EndProcessing runs first here, before the read-back.
            base.EndProcessing();
            // The read-back passes the same connection or target to Get-SFSnmpInfo.
            Command getCmd = new Command("Get-SFSnmpInfo");
            if (SFConnection != null) getCmd.Parameters.Add("SFConnection", SFConnection);
            else if (Target != null) getCmd.Parameters.Add("Target", Target);
            this.pipeline.Commands.Add(getCmd);
            WriteObject(pipeline.Invoke(), true);
            pipeline.Dispose();
            pipeline = null;
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            var request = new SetSnmpInfoRequest();
            request.Enabled = Enabled;
            // Unlike Set-SFSnmpAcl, a missing list is left unset on the request instead of being
            // sent as an empty array.
            if (Networks != null)
            {
                // Distinct keeps the first of any equal entries, so a network listed twice is sent
                // once.
                request.Networks = Networks.Distinct().ToArray();
            }
            // Like Enabled, SnmpV3Enabled is always sent; passing only -Enabled $true sends
            // SnmpV3Enabled as false.
            request.SnmpV3Enabled = SnmpV3Enabled;
            if (UsmUsers != null)
            {
                request.UsmUsers = UsmUsers.Distinct().ToArray();
            }
            SendRequest<SetSnmpInfoResult>("SetSnmpInfo", request);
        }
    }
}
