/*
 * Removes initiators from volume access groups and then reports the changed groups. ProcessRecord
 * sends one RemoveInitiatorsFromVolumeAccessGroup request per record and records that group's ID.
 * EndProcessing passes every recorded ID to Get-SFVolumeAccessGroup through a nested pipeline
 * created in BeginProcessing, so BeginProcessing must run first, and the pipeline is invoked only
 * once.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using PelroTo.Core;
using PelroTo.Element.Api;
using PelroTo.Core.Helpers;

namespace PelroTo.Volume.Remove
{
    [Cmdlet(Verb.Remove, "SFInitiatorFromVolumeAccessGroup", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.High)]
    public class RemoveSFInitiatorFromVolumeAccessGroup : SFCmdlet
    {
        /// <summary>
        /// Nested pipeline on the default runspace, created in BeginProcessing and disposed at the
        /// end of EndProcessing.
        /// </summary>
        private Pipeline pipeline;
        /// <summary>
        /// Group IDs in processing order; an ID piped more than once appears more than once.
        /// </summary>
        private List<long> processedIDs = new List<long>();

        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true,
                ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false,
                HelpMessage = "Please enter a volume access group ID or list of volume access group IDs")]
        [ValidatePattern(@"[0-9\.]+")]
        public long VolumeAccessGroupID { get; set; }

        [Parameter(Position = 1, Mandatory = true, ValueFromPipeline = true,
                ValueFromPipelineByPropertyName = true,
                HelpMessage = "List of initiator names (IQNs and WWPNs) to remove from the volume access group")]
        public String[] Initiators { get; set; }


        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7f, PelroToUtilities.SFEndPoint.Cluster);
            // A nested pipeline lets this cmdlet run Get-SFVolumeAccessGroup while its own
            // pipeline is still executing.
            pipeline = System.Management.Automation.Runspaces.Runspace.DefaultRunspace.CreateNestedPipeline();
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();

            // Skipped when no record was processed, so no query is sent with an empty ID list.
            if (processedIDs.Count == 0)
            {
                return;
            }

            // Runs once after all records, so the groups are read back after every removal, using
            // each VolumeAccessGroupID processed.
            Command cmd = new Command("Get-SFVolumeAccessGroup");
            cmd.Parameters.Add("VolumeAccessGroupID", processedIDs);
            // SFConnection takes precedence over Target; when both are null, neither is passed to
            // the query.
            if (SFConnection != null) 
            {
				cmd.Parameters.Add("SFConnection", SFConnection);
			}
			else if (Target != null) 
            {
				cmd.Parameters.Add("Target", Target);
			}
				
            pipeline.Commands.Add(cmd);
            WriteObject(pipeline.Invoke(), true);

            pipeline.Dispose();
            pipeline = null;
        }


        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            RemoveInitiatorsFromVolumeAccessGroupRequest toSend = new RemoveInitiatorsFromVolumeAccessGroupRequest();
            toSend.VolumeAccessGroupID = VolumeAccessGroupID;
            toSend.Initiators = Initiators;
            // The whole Initiators array goes to this one group in a single request.
            SendRequest<ModifyVolumeAccessGroupResult>("RemoveInitiatorsFromVolumeAccessGroup", toSend,true);
            processedIDs.Add(VolumeAccessGroupID);
        }
    }
}
