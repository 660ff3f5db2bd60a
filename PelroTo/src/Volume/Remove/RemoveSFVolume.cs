/*
 * Deletes volumes, sending one DeleteVolume request per ID in VolumeID after BeginProcessing has
 * checked the connection. ProcessRecord dispatches on the parameter set name, and the only
 * declared set is "VolumeId", which is also the default.
 */
using System;
using System.Management.Automation;
using PelroTo.Core;
using PelroTo.Element.Api;
using PelroTo.Core.Helpers;

namespace PelroTo.Volume.Remove
{
    [Cmdlet(Verb.Remove, "SFVolume", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.High, DefaultParameterSetName = "VolumeId")]
    public class RemoveSFVolume : SFCmdlet
    {
        /// <summary>
        /// Backing field for VolumeID, read directly by ProcessByVolumeId.
        /// </summary>
        private long[] _volumeId;

        [Parameter(Mandatory = true, Position = 0, ParameterSetName = "VolumeId",
                   ValueFromPipeline = true, ValueFromPipelineByPropertyName = true,
                   ValueFromRemainingArguments = false,
                   HelpMessage = "Please enter a volume ID")]
        [ValidateNotNullOrEmpty]
        [ValidatePattern(@"[0-9\.]+")]
        public long[] VolumeID
        {
            get
            {
                return _volumeId;
            }
            set
            {
                _volumeId = value;
            }
        }

        protected override void BeginProcessing() 
        {
            base.BeginProcessing();
            CheckConnection(7f, PelroTo.Core.Helpers.PelroToUtilities.SFEndPoint.Cluster);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            // The case label must match the ParameterSetName string in the attribute exactly,
            // including the lowercase "d"; any other name throws ArgumentException.
            switch (this.ParameterSetName)
            {
                case "VolumeId":
                    ProcessByVolumeId();
                    break;

                default:
                    throw new ArgumentException("Invalid parameter set.");
            }
        }

        private void ProcessByVolumeId()
        {
            // IDs are deleted in array order, each in its own request.
            foreach (var volId in _volumeId)
            {
                DeleteVolumeRequest request = new DeleteVolumeRequest();
                request.VolumeID = volId;
                SendRequest<DeleteVolumeResult>("DeleteVolume", request, true);
            }
        }
    }
}
