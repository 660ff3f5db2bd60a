/*
 * Appends one SNMP trap recipient on each connected cluster and sends back the full recipient list
 * together with the cluster's existing trap-enable flags. A nested pipeline is created in
 * BeginProcessing and kept in a field until EndProcessing. EndProcessing runs Get-SFSnmpTrapInfo
 * through it with the same SFConnection or Target, writes its output and then disposes it.
 */
using PelroTo.Core;
using PelroTo.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace PelroTo.Cluster.Add
{
    [Cmdlet("Add", "SFSnmpTrapRecipient", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.None)]
    public class AddSFSnmpTrapRecipient : SFCmdlet
    {
        Pipeline pipeline = null;

        [Parameter(Position = 0, Mandatory = true, HelpMessage = "The IP address or host name of the target network management station.")]
        public string Host { get; set; }

        [Parameter(Position = 1, Mandatory = true, HelpMessage = "SNMP community string..")]
        public string Community { get; set; }

        [Parameter(Position = 2, Mandatory = true, HelpMessage = "The UDP port number on the host where the trap is to be sent. Valid range is 1 – 65535. 0 (zero) is not a valid port number. Most SNMP ports are at 162.")]
        public int Port { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7, Core.Helpers.PelroToUtilities.SFEndPoint.Cluster, null, true);
            pipeline = Runspace.DefaultRunspace.CreateNestedPipeline();
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();

            Command getCommand = new Command("Get-SFSnmpTrapInfo");
            // SFConnection is used over Target when both are set; with neither, the read runs with
            // no connection argument.
            if (SFConnection != null) getCommand.Parameters.Add("SFConnection", SFConnection);
            else if (Target != null) getCommand.Parameters.Add("Target", Target);
            pipeline.Commands.Add(getCommand);
            // Invoke runs before Dispose, and writing with enumeration unrolls the returned
            // collection into separate objects.
            WriteObject(pipeline.Invoke(), true);
            pipeline.Dispose();
            pipeline = null;
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // The current recipients are fetched per target and the new one appended, because the
            // request sends the full list; a null list from the cluster is treated as empty.
            foreach(Core.Objects.SFWrapper<PelroTo.Element.Api.GetSnmpTrapInfoResult> snmp in SendRequest<PelroTo.Element.Api.GetSnmpTrapInfoResult>("GetSnmpTrapInfo", null, true))
            {
                // With three recipients already set, the request carries four; no check is made
                // for an identical existing entry.
                var traps = (snmp.Result.TrapRecipients == null) ? new List<PelroTo.Element.Api.SnmpTrapRecipient>() : snmp.Result.TrapRecipients.ToList();

                traps.Add(new PelroTo.Element.Api.SnmpTrapRecipient()
                {
                    Host = this.Host,
                    Community = this.Community,
                    Port = this.Port,
                });

                PelroTo.Element.Api.SetSnmpTrapInfoRequest request = new PelroTo.Element.Api.SetSnmpTrapInfoRequest();
                // The three trap flags are copied from the values just read, so adding a recipient
                // leaves them as they were.
                request.ClusterEventTrapsEnabled = snmp.Result.ClusterEventTrapsEnabled;
                request.ClusterFaultResolvedTrapsEnabled = snmp.Result.ClusterFaultResolvedTrapsEnabled;
                request.ClusterFaultTrapsEnabled = snmp.Result.ClusterFaultTrapsEnabled;
                request.TrapRecipients = traps.ToArray();

                // Set is sent only when ShouldProcess for this target passes; an API error from it
                // returns from ProcessRecord and skips the remaining targets.
                if (WhatIfShouldProcessHandler(String.Format(snmp.Target.Target)) && SingleConnectionRequest<PelroTo.Element.Api.SetSnmpTrapInfoResult>("SetSnmpTrapInfo", snmp.Target, request).Error.HasAPIError(this, true))
                {
                    return;
                }
            }
        }
    }
}
