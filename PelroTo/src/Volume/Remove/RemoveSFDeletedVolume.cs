/*
 * Removes already-deleted volumes for good, either with one PurgeDeletedVolume request per ID in
 * VolumeID or with a single PurgeDeletedVolumes request covering every account or volume access
 * group given. BeginProcessing checks the connection with a value that depends on the parameter
 * set, and ProcessRecord dispatches on the same set name. The string literals in both switches
 * must therefore match the ParameterSetName values in the Parameter attributes exactly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using PelroTo.Core;
using PelroTo.Element.Api;
using PelroTo.Core.Helpers;

namespace PelroTo.Volume.Remove
{
    [Cmdlet(Verb.Remove, "SFDeletedVolume", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.High, DefaultParameterSetName = "VolumeID")]
    public class RemoveSFDeletedVolume : SFCmdlet
    {
        [Parameter(Mandatory = true, Position = 0, ValueFromPipeline = true,
                ValueFromPipelineByPropertyName = true, ParameterSetName = "VolumeID", HelpMessage = "Array of VolumeIDs to be purged.")]
        [ValidatePattern(@"[0-9\.]+")]
        public long[] VolumeID {get;set;}

        [Parameter(Mandatory = true, Position = 0, ParameterSetName = "AccountID", HelpMessage = "A list of accountIDs. All of the volumes from all of the specified accounts are purged from the system. Note well: " +
        "you cannot use this parameter unless all the volumes in a given account have been deleted.")]
        public long[] AccountID { get; set; }

        [Parameter(Mandatory = true, Position = 0, ParameterSetName = "VolumeAccessGroupID", HelpMessage = "A list of volumeAccessGroupIDs. All of the volumes from all of the specified Volume Access Groups are purged from the system. " +
        "Note well: you cannot use this parameter unless all the volumes in the given VAG have been deleted.")]
        public long[] VolumeAccessGroupID { get; set; }

        protected override void BeginProcessing() 
        {
            base.BeginProcessing();
            // The VolumeID set checks with 7f and the two bulk sets check with 9f; any other set
            // name skips the check entirely.
            switch (ParameterSetName)
            {
                case "VolumeID":
                    CheckConnection(7f, PelroTo.Core.Helpers.PelroToUtilities.SFEndPoint.Cluster);
                    break;

                case "AccountID":
                case "VolumeAccessGroupID":
                    CheckConnection(9f, PelroTo.Core.Helpers.PelroToUtilities.SFEndPoint.Cluster);
                    break;

                default:
                    break;
            }
        }

        protected override void ProcessRecord() 
        {
            // Only the VolumeID set takes pipeline input, so it is the only path that can run many
            // times per invocation; each bulk set sends its whole ID array in one request.
            switch (ParameterSetName)
            {
                case "VolumeID":
                    nonBulkProcess();
                    break;
                case "AccountID":
                    // Only AccountIDs is filled in, so the request purges by account alone; the
                    // volume access group branch below mirrors this with VolumeAccessGroupIDs.
                    PurgeDeletedVolumesRequest accountsParameters = new PurgeDeletedVolumesRequest();
                    accountsParameters.AccountIDs = AccountID;
                    SendRequest<PurgeDeletedVolumesResult>("PurgeDeletedVolumes", accountsParameters, true);
                    break;
                case "VolumeAccessGroupID":
                    PurgeDeletedVolumesRequest vagParameters = new PurgeDeletedVolumesRequest();
                    vagParameters.VolumeAccessGroupIDs = VolumeAccessGroupID;
                    SendRequest<PurgeDeletedVolumesResult>("PurgeDeletedVolumes", vagParameters, true);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Sends one purge request per element, in array order, passing false as the last
        /// SendRequest argument where the bulk paths pass true; base.ProcessRecord runs here and
        /// only on this path.
        /// </summary>
        private void nonBulkProcess()
        {
            base.ProcessRecord();
            foreach (var volid in VolumeID)
            {
                PurgeDeletedVolumeRequest settings = new PurgeDeletedVolumeRequest();
                settings.VolumeID = volid;
                SendRequest<PurgeDeletedVolumeResult>("PurgeDeletedVolume", settings, false);
            }
        }
    }
}
