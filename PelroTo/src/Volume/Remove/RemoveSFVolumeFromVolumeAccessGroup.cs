/*
 * Removes volumes from volume access groups and then reports the changed groups. Each record sends
 * one RemoveVolumesFromVolumeAccessGroup request with all of its volume IDs and records the group
 * ID. EndProcessing hands every recorded ID to Get-SFVolumeAccessGroup through the nested pipeline
 * made in BeginProcessing and writes the groups it returns. The pipeline is used once and then
 * disposed.
 */
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using PelroTo.Core;
using PelroTo.Element.Api;
using PelroTo.Core.Helpers;

namespace PelroTo.Volume.Remove
{
    [Cmdlet(Verb.Remove, "SFVolumeFromVolumeAccessGroup", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.High)]
    public class RemoveSFVolumeFromVolumeAccessGroup : SFCmdlet
    {
        private Pipeline pipeline;
        /// <summary>
        /// Group IDs in the order processed; repeats are kept, so the same ID can reach the query
        /// more than once.
        /// </summary>
        private List<long> processedIDs = new List<long>();

        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true,
                ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false,
                HelpMessage = "Please enter a volume access group ID or list of volume access group IDs")]
        [ValidatePattern(@"[0-9\.]+")]
        public long VolumeAccessGroupID { get; set; }


        [Parameter(Position = 1, Mandatory = true, ValueFromPipeline = true,
                ValueFromPipelineByPropertyName = true,
                HelpMessage = "List of volume IDs to remove from the volume access group")]
        [ValidatePattern(@"[0-9\.]+")]
        public long[] VolumeID { get; set; }


        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7f, PelroTo.Core.Helpers.PelroToUtilities.SFEndPoint.Cluster);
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

            // Runs once after all records, using each VolumeAccessGroupID processed.
            Command cmd = new Command("Get-SFVolumeAccessGroup");
            cmd.Parameters.Add("VolumeAccessGroupID", processedIDs);
            // Target is passed only when SFConnection is null, and neither is passed when both are
            // null.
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
            RemoveVolumesFromVolumeAccessGroupRequest settings = new RemoveVolumesFromVolumeAccessGroupRequest();
            settings.VolumeAccessGroupID = VolumeAccessGroupID;
            // The whole VolumeID array goes to the request's Volumes, so IDs 4, 5 and 6, for
            // example, are removed from the group in one call.
            settings.Volumes = VolumeID;
            SendRequest<ModifyVolumeAccessGroupResult>("RemoveVolumesFromVolumeAccessGroup", settings, true);
            // Recorded only after the request is sent, so the final query covers only groups for
            // which a request went out.
            processedIDs.Add(VolumeAccessGroupID);
        }
    }
}
