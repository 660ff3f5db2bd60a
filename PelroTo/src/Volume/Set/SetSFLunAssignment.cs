/*
 * Changes the LUN assignments of volume access groups, then outputs the resulting assignments for
 * every group it touched. Each record's group ID comes either from VolumeAccessGroupID or from a
 * piped VolumeAccessGroup object, depending on the parameter set. The ID is recorded and sent,
 * together with the given LunAssignment array, in a ModifyVolumeAccessGroupLunAssignments request.
 * BeginProcessing checks the connection and creates a nested pipeline. EndProcessing uses that
 * pipeline once to run Get-SFLunAssignment for all recorded IDs, then disposes of it.
 */
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

using PelroTo.Core;
using PelroTo.Core.Helpers;
using PelroTo.Element.Api;

namespace PelroTo.Volume.Set
{
    /// <summary>
    /// Update Lun Assignments for a Volume Access Group.
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "SFLunAssignment", DefaultParameterSetName = "VolumeAccessGroupID", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.High)]
    public class SetSFLunAssignment : SFCmdlet
    {
        /// <summary>
        /// Created in BeginProcessing and used once in EndProcessing. It is nested so that
        /// Get-SFLunAssignment can run in the current runspace while this cmdlet is still
        /// executing.
        /// </summary>
        private Pipeline _pipeline;
        /// <summary>
        /// Added to by each piped record, so EndProcessing shows assignments for every group
        /// processed.
        /// </summary>
        private List<long> _processedIDs = new List<long>();

        /// <summary>
        /// Shares Position 0 with VolumeAccessGroup; the active parameter set decides which of the
        /// two is bound.
        /// </summary>
        [Parameter(Position = 0, ParameterSetName = "VolumeAccessGroupID", Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false, HelpMessage = "Please enter a volume access group ID")]
        [ValidateNotNullOrEmpty]
        [ValidatePattern(@"[0-9\.]+")]
        public long VolumeAccessGroupID { get; set; }
        

        [Parameter(Position = 0, ParameterSetName = "VolumeAccessGroup", Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false, HelpMessage = "Please enter a volume access group")]
        [ValidateNotNullOrEmpty]
        public VolumeAccessGroup VolumeAccessGroup { get; set; }


        [Parameter(Position = 1, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false, HelpMessage = "Please enter a LunAssignment")]
        [ValidateNotNullOrEmpty]
        public LunAssignment[] LunAssignment { get; set; }
        
        /// <summary>
        /// Stub method for BeginProcessing.
        /// </summary>
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7f, PelroToUtilities.SFEndPoint.Cluster);
            _pipeline = Runspace.DefaultRunspace.CreateNestedPipeline();
        }
        
        /// <summary>
        /// Stub method for ProcessRecord.
        /// </summary>
        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            long processedId = VolumeAccessGroupID;
            // In this parameter set VolumeAccessGroupID is never bound and stays 0, so the ID is
            // read from the piped object instead.
            if (ParameterSetName == "VolumeAccessGroup")
            {
                processedId = VolumeAccessGroup.VolumeAccessGroupID;
            }
            // No duplicate check is made, so a group piped twice appears twice in the final query.
            _processedIDs.Add(processedId);

            var request = new ModifyVolumeAccessGroupLunAssignmentsRequest();
            request.VolumeAccessGroupID = processedId;
            request.LunAssignments = LunAssignment;
            // The modify result is not written here; output comes only from the query in
            // EndProcessing.
            SendRequest<ModifyVolumeAccessGroupLunAssignmentsResult>("ModifyVolumeAccessGroupLunAssignments", request, true);
        }

        /// <summary>
        /// Stub method for EndProcessing.
        /// </summary>
        protected override void EndProcessing()
        {
            base.EndProcessing();
            // Skipped when no record was processed, so no query is sent with an empty ID list.
            if (_processedIDs.Count == 0)
            {
                return;
            }

            var getcommand = new Command("Get-SFLunAssignment");
            // The whole list is passed as one value, so a single Get-SFLunAssignment call covers
            // every group.
            getcommand.Parameters.Add("VolumeAccessGroupID", _processedIDs);
            // SFConnection wins over Target. If neither is set, the query runs without either.
            if (SFConnection != null)
            {
                getcommand.Parameters.Add("SFConnection", SFConnection);
            }
            else if (Target != null)
            {
                getcommand.Parameters.Add("Target", Target);
            }

            _pipeline.Commands.Add(getcommand);
            // Passing true enumerates the returned collection, so each assignment object is
            // written separately.
            WriteObject(_pipeline.Invoke(), true);
            _pipeline.Dispose();
            _pipeline = null;
        }
    }
}
