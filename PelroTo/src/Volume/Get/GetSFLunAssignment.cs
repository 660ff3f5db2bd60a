using System;
using System.Management.Automation;
using PelroTo.Core.Helpers;
using PelroTo.Element;
using PelroTo.Element.Api;

namespace PelroTo.Volume.Get
{
    /// <summary>
    /// Both parameter sets have a mandatory parameter. The ID set is the default, so calling with
    /// no arguments prompts for a group ID.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "SFLunAssignment", DefaultParameterSetName = "VolumeAccessGroupID")]
    public class GetSFLunAssignment : PelroTo.Core.SFCmdlet
    {
        #region Parameters

        /// <summary>
        /// VAG id to query (by key)
        /// </summary>
        [Parameter(Position = 0, ParameterSetName = "VolumeAccessGroupID", Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false, HelpMessage = "Please enter a volume access group ID")]
        [ValidateNotNullOrEmpty]
        [ValidatePattern("[0-9\\.]+")]
        public long[] VolumeAccessGroupID { get; set; }

        /// <summary>
        /// VAG to query (by reference)
        /// </summary>
        [Parameter(Position = 0, ParameterSetName = "VolumeAccessGroup", Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false, HelpMessage = "Please enter a volume access group")]
        [ValidateNotNullOrEmpty]
        public Element.Api.VolumeAccessGroup[] VolumeAccessGroup { get; set; }

        #endregion Parameters

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            // Requires a cluster endpoint at version 7.0 or later, checked once before any
            // pipeline input is handled.
            this.CheckConnection(clusterMinVersion: 7.0f, endPoints: PelroToUtilities.SFEndPoint.Cluster);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // Runs once per pipeline record. Every group within the record gets its own request.
            switch (this.ParameterSetName)
            {
                case "VolumeAccessGroupID":
                    ProcessByVolumeAccessGroupId();
                    break;
                case "VolumeAccessGroup":
                    ProcessByVolumeAccessGroup();
                    break;
                default:
                    throw new ArgumentException("Invalid parameter set.");
            }
        }

        /// <summary>
        /// Query the passed VAGs by reference
        /// </summary>
        private void ProcessByVolumeAccessGroup()
        {
            //Since we're querying by reference we already have the VAG object,
            //  no need to request it's info.  Just call the function we need
            foreach (var vag in this.VolumeAccessGroup)
            {
                //Setup our access group request
                GetVolumeAccessGroupLunAssignmentsRequest request = new GetVolumeAccessGroupLunAssignmentsRequest();
                // Only the ID is taken from the passed object, so its other fields are ignored.
                // The assignments come from the cluster as they are now.
                request.VolumeAccessGroupID = vag.VolumeAccessGroupID;

                // One request per access group, so N groups cost N calls.
                var results = this.SendRequest<GetVolumeAccessGroupLunAssignmentsResult>("GetVolumeAccessGroupLunAssignments", request);

                // Written without enumeration, so each group's assignment list arrives as a single
                // pipeline object.
                foreach (var r in results)
                {
                    //Unwrap the result object and only output the LUN assignments
                    WriteObject(r.Result.VolumeAccessGroupLunAssignments);
                }
            }
        }

        /// <summary>
        /// Query the passed VAGs by id
        /// </summary>
        private void ProcessByVolumeAccessGroupId()
        {
            // IDs are queried in the order given. A repeated ID is queried and written again.
            foreach (long id in this.VolumeAccessGroupID)
            {
                //Setup our access group request
                GetVolumeAccessGroupLunAssignmentsRequest request = new GetVolumeAccessGroupLunAssignmentsRequest();
                request.VolumeAccessGroupID = id;

                var results = this.SendRequest<GetVolumeAccessGroupLunAssignmentsResult>("GetVolumeAccessGroupLunAssignments", request);

                foreach (var r in results)
                {
                    //Unwrap the result object and only output the LUN assignments
                    WriteObject(r.Result.VolumeAccessGroupLunAssignments);
                }
            }
        }
    }
}
