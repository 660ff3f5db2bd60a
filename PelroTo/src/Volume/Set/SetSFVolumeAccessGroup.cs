/*
 * Modifies volume access groups one record at a time and then outputs the groups as they are after
 * the change. BeginProcessing checks the cluster connection and creates the nested pipeline that
 * EndProcessing uses for one Get-SFVolumeAccessGroup call over processedIDs. ProcessRecord copies
 * the bound values into a ModifyVolumeAccessGroupRequest and records the group ID.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using PelroTo.Core;
using PelroTo.Core.Helpers;
using PelroTo.Element.Api;
using System.Collections;

namespace PelroTo.Volume.Set
{
    /// <summary>
    /// Each pipeline record sends one modify request; every group ID processed is re-read and
    /// emitted in EndProcessing.
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "SFVolumeAccessGroup",
        SupportsShouldProcess = true,
        ConfirmImpact = ConfirmImpact.High)]
    public class SetSFVolumeAccessGroup : SFCmdlet
    {
        /// <summary>
        /// This is the backing field for the pipeline-bound VolumeAccessGroupID, so it holds the
        /// current record's ID when ProcessRecord runs.
        /// </summary>
        long volumeAccessGroupID;
        /// <summary>
        /// Grows by one entry per record, in call order, so piping the same ID twice adds it twice.
        /// </summary>
        List<long> processedIDs = new List<long>();
        /// <summary>
        /// Created in BeginProcessing and used in EndProcessing for the re-read.
        /// </summary>
        Pipeline pipeline;

        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The ID of the volume access group to modify")]
        [ValidatePattern(@"[0-9\.]+")]
        public long VolumeAccessGroupID
        {
            get { return volumeAccessGroupID; }
            set { volumeAccessGroupID = value; }
        }
        [Parameter(Position = 1, Mandatory = false, ValueFromPipeline = false, ValueFromPipelineByPropertyName = false, HelpMessage = "The new name for this volume access group")]
        [ValidatePattern(@"[A-Za-z0-9\.]+")]
        public string Name { get; set; }
        [Parameter(Position = 2, Mandatory = false, ValueFromPipeline = false, ValueFromPipelineByPropertyName = false, HelpMessage = "Attributes to set")]
        public Hashtable Attributes { get; set; }

        /// <summary>
        /// Omitted array parameters stay null and are copied into the request as null. The same
        /// holds for VirtualNetworkTags, Initiators and Volumes.
        /// </summary>
        [Parameter(Mandatory = false,
            ValueFromPipeline = false,
            ValueFromPipelineByPropertyName = false,
           HelpMessage = "The ID of the PelroTo Virtual Network ID to associate the volume access group with.")]
        public long[] VirtualNetworkID { get; set; }

        [Parameter(Mandatory = false,
             ValueFromPipeline = false,
             ValueFromPipelineByPropertyName = false,
             HelpMessage = "The ID of the VLAN Virtual Network Tag to associate the volume access group with.")]
        public long[] VirtualNetworkTags { get; set; }


        [Parameter(Mandatory = false,
            HelpMessage = "List of initiators to include in the volume access group. If unspecified, the access group's configured initiators will not be modified.")]
        public string[] Initiators { get; set; }


        [Parameter(Mandatory = false,
            HelpMessage = "List of volumes to initially include in the volume access group. If unspecified, the access group's volumes will not be modified.")]
        public long[] Volumes { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            this.CheckConnection(7.0f, PelroToUtilities.SFEndPoint.Cluster);
            pipeline = Runspace.DefaultRunspace.CreateNestedPipeline();
        }

        protected override void EndProcessing()
        {
            
            base.EndProcessing();

            // Skipped when no record was processed, so no query is sent with an empty ID list.
            if (processedIDs.Count == 0)
            {
                return;
            }

            // Uses the IDs of all records that have run.
            var cmd = new Command("Get-SFVolumeAccessGroup");
            cmd.Parameters.Add("VolumeAccessGroupID", processedIDs);

            if (SFConnection != null)
            {
                // Passes the caller's SFConnection, or failing that Target, so the re-read goes to
                // the same cluster as the changes.
                cmd.Parameters.Add("SFConnection", SFConnection);
            }
            else if (Target != null)
            {
                cmd.Parameters.Add("Target", Target);
            }
            pipeline.Commands.Add(cmd);

            // Write the output from Get-SFVolumeAccessGroup and return
            WriteObject(pipeline.Invoke(), true);
            pipeline.Dispose();
            pipeline = null;
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // Build the request to be sent with the POST
            var req = new ModifyVolumeAccessGroupRequest();
            req.VolumeAccessGroupID = volumeAccessGroupID;
            // An empty name is sent as null, the same as an omitted one.
            req.Name = !string.IsNullOrEmpty(Name) ? Name : null;
            req.Attributes = Attributes == null ? null : Attributes;
            // The arrays are passed as bound, and nothing here combines them with the group's
            // current contents.
            req.VirtualNetworkID = VirtualNetworkID;
            req.VirtualNetworkTags = VirtualNetworkTags;
            req.Initiators = Initiators;
            req.Volumes = Volumes;


            // The result is not inspected. The ID is recorded once this call returns, whatever it
            // returned.
            SendRequest<ModifyVolumeAccessGroupResult>("ModifyVolumeAccessGroup", req, true);
            processedIDs.Add(volumeAccessGroupID);
        }
    }
}
