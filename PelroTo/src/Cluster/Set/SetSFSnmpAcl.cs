/*
 * Sets the SNMP access list on the cluster, then shows the result. Each record sends a SetSnmpACL
 * request holding the networks and USM users with repeated entries removed. After the last record,
 * EndProcessing runs Get-SFSnmpAcl once in the nested pipeline created in BeginProcessing and
 * writes its output. This cmdlet checks the connection with 8f, where most of the other cluster
 * setters here use 7f.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using PelroTo.Core;
using PelroTo.Core.Helpers;
using PelroTo.Core.Objects;
using PelroTo.Element.Api;
using PelroTo.Core.Validation;

namespace PelroTo.Cluster.Set
{
    [Cmdlet(VerbsCommon.Set, "SFSnmpAcl", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.High)]
    public class SetSFSnmpAcl : SFCmdlet
    {
        private Pipeline pipeline;
        [Parameter(Position = 0, Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "List of networks and what type of access they have to the SNMP servers running on the cluster nodes. See SNMP Network Object for possible 'networks' values. SNMP v2 only.")]
        public SnmpNetwork[] Networks { get; set; }
        
        [Parameter(Position = 3, Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "If SNMP v3 is enabled, this value must be passed in place of the 'networks' parameter. SNMP v3 only.")]
        public SnmpV3UsmUser[] UsmUsers { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(8f, PelroToUtilities.SFEndPoint.Cluster);
            pipeline = Runspace.DefaultRunspace.CreateNestedPipeline();
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();
            // The read-back passes the same connection or target to Get-SFSnmpAcl.
            Command getCmd = new Command("Get-SFSnmpAcl");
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
            // A missing list becomes an empty array, so the request always carries both lists;
            // passing only -UsmUsers, for example, sends Networks as an empty list. Distinct keeps
            // the first of any entries that are equal under the element type's equality.
            var request = new SetSnmpACLRequest()
            {
                Networks = Networks == null ? new SnmpNetwork[0] : Networks.Distinct().ToArray(),
                UsmUsers = UsmUsers == null ? new SnmpV3UsmUser[0] : UsmUsers.Distinct().ToArray()
            };
            // The response is not read; the caller sees the ACL only through the read-back in
            // EndProcessing.
            SendRequest<SetSnmpACLResult>("SetSnmpACL", request);
        }
    }
}
