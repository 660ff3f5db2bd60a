/*
 * Deletes volume access groups with one DeleteVolumeAccessGroup request per ID in each record's
 * VolumeAccessGroupID array, after BeginProcessing has checked the connection. Unlike the cmdlets
 * that change a group's members, it does not query the groups afterwards.
 */
using System.Management.Automation;
using PelroTo.Core;
using PelroTo.Element.Api;
using PelroTo.Core.Helpers;
using PelroTo.Core.Objects;

namespace PelroTo.Volume.Remove
{
    [Cmdlet(Verb.Remove, "SFVolumeAccessGroup", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.High, DefaultParameterSetName = "VolumeAccessGroupId")]
    public class RemoveSFVolumeAccessGroup : SFCmdlet
    {
        /// <summary>
        /// Backing field for VolumeAccessGroupID; ProcessRecord loops over it directly.
        /// </summary>
        private long[] volumeAccessGroupId;

        /// <summary>
        /// Gets or sets VolumeAccessGroupID.
        /// </summary>
        [Parameter(Mandatory = true, Position = 0, ParameterSetName = "VolumeAccessGroupId",
                   ValueFromPipeline = true, ValueFromPipelineByPropertyName = true,
                   ValueFromRemainingArguments = false,
                   HelpMessage = "volume access group ID(s) to remove")]
        [ValidateNotNullOrEmpty]
        [ValidatePattern(@"[0-9\.]+")]
        public long[] VolumeAccessGroupID 
        {
            get { return volumeAccessGroupId; }
            set { volumeAccessGroupId = value; }
        }

        protected override void BeginProcessing() 
        {
            base.BeginProcessing();
            CheckConnection(7f, PelroTo.Core.Helpers.PelroToUtilities.SFEndPoint.Cluster);
        }

        protected override void ProcessRecord() 
        {
            base.ProcessRecord();

            // Each ID gets its own request, so an array of three IDs yields three
            // DeleteVolumeAccessGroup calls.
            foreach (var vagId in volumeAccessGroupId)
            {
                DeleteVolumeAccessGroupRequest settings = new DeleteVolumeAccessGroupRequest();
                settings.VolumeAccessGroupID = vagId;
                SendRequest<DeleteVolumeAccessGroupResult>("DeleteVolumeAccessGroup", settings, true);
            }
        }
    }
}
