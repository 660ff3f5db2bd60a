/*
 * Replaces the NTP server list on every node, then reads the configuration back. ProcessRecord
 * sends Servers and BroadcastClient in a SetNtpInfo request for each input record. After the last
 * record, EndProcessing runs Get-SFNtpInfo once through the nested pipeline created in
 * BeginProcessing and writes its output.
 */
using PelroTo.Core;
using PelroTo.Core.Helpers;
using PelroTo.Core.Objects;
using PelroTo.Element.Api;
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Newtonsoft.Json.Linq;

namespace PelroTo.Cluster.Set
{
    [Cmdlet(VerbsCommon.Set, "SFNtpInfo", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.High)]
    public class SetSFNtpInfo : SFCmdlet
    {
        private Pipeline pipeline;

        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "List of NTP servers to add to each node’s NTP configuration.")]
        public String[] Servers { get; set; }
        [Parameter(Position = 1, Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Enable every node in the cluster as a broadcast client. Default is false.")]
        public Boolean BroadcastClient { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7f, PelroToUtilities.SFEndPoint.Cluster);
            this.pipeline = Runspace.DefaultRunspace.CreateNestedPipeline();
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();
            // Get-SFNtpInfo runs through the same connection or target as the change.
            Command getCmd = new Command("Get-SFNtpInfo");
            if (SFConnection != null) getCmd.Parameters.Add("SFConnection", SFConnection);
            else if (Target != null) getCmd.Parameters.Add("Target", Target);
            this.pipeline.Commands.Add(getCmd);
            // Passing true writes each returned object separately, rather than the whole
            // collection as one item.
            WriteObject(pipeline.Invoke(), true);
            this.pipeline.Dispose();
            // Clearing the field after Dispose leaves no disposed pipeline referenced by the
            // cmdlet instance.
            this.pipeline = null;
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            SetNtpInfoRequest ntpreq = new SetNtpInfoRequest();
            // BroadcastClient is a plain bool, so omitting it sends an explicit false rather than
            // a null.
            ntpreq.Broadcastclient = new bool?(BroadcastClient);
            ntpreq.Servers = Servers;
            var outCollection = this.SendRequest<SetNtpInfoResult>("SetNtpInfo", ntpreq);
        }
    }
}
