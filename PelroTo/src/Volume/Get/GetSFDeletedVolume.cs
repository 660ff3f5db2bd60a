/*
 * Lists deleted volumes and narrows them by volume ID or by name wildcard. Each ProcessRecord call
 * sends one ListDeletedVolumes request and dispatches every wrapper to the filter for the active
 * parameter set. The ID filter writes every volume with a matching ID. If no IDs are given, it
 * writes all deleted volumes. The name filter writes matches pattern by pattern.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using PelroTo.Core.Helpers;
using PelroTo.Element.Api;

namespace PelroTo.Volume.Get
{
    [Cmdlet(VerbsCommon.Get, "SFDeletedVolume", DefaultParameterSetName = "VolumeId")]
    public class GetSFDeletedVolume : PelroTo.Core.SFCmdlet
    {
        #region Parameters
        /// <summary>
        /// Null means no IDs were bound, which FilterByVolumeId turns into "write all deleted
        /// volumes".
        /// </summary>
        private long[] volumeId;

        [Parameter(Position = 0, ParameterSetName = "VolumeId", Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false, HelpMessage = "Please enter a volume ID or list of volume IDs")]
        [ValidateNotNullOrEmpty]
        [ValidatePattern("[0-9\\.]+")]
        public long[] VolumeID
        {
            get { return volumeId; }
            set { volumeId = value; }
        }

        private string[] volumeName;

        [Parameter(Position = 0, ParameterSetName = "Name", Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false, HelpMessage = "Please enter a volume name or list of volume names")]
        [ValidateNotNullOrEmpty]
        [ValidatePattern("[A-Za-z]+")]
        public string[] Name
        {
            get { return volumeName; }
            set { volumeName = value; }
        }
        #endregion Parameters

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            this.CheckConnection(clusterMinVersion: 7.0f, endPoints: PelroToUtilities.SFEndPoint.Cluster);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            var results = SendRequest<ListDeletedVolumesResult>("ListDeletedVolumes", new ListDeletedVolumesRequest());

            foreach (var r in results)
            {
                switch (this.ParameterSetName)
                {
                    case "VolumeId":
                        FilterByVolumeId(r);
                        break;
                    case "Name":
                        FilterByName(r);
                        break;
                    default:
                        throw new ArgumentException("Invalid parameter set.");
                }
            }
        }

        private void FilterByName(PelroTo.Core.Objects.SFWrapper<ListDeletedVolumesResult> objFromApi)
        {
            foreach (string name in volumeName)
            {
                // Each name becomes its own case-insensitive pattern, so "db*" matches "DB01" as
                // well as "db-archive".
                var wildcard = new WildcardPattern(name, WildcardOptions.CultureInvariant | WildcardOptions.IgnoreCase);

                var matchedVolumes = new List<Element.Api.Volume>();

                foreach (var vol in objFromApi.Result.Volumes)
                {
                    if (wildcard.IsMatch(vol.Name))
                    {
                        // Duplicates are removed only within one pattern, because the list is
                        // rebuilt for each name. A volume matched by both "db*" and "*01" is
                        // written twice. Contains relies on the Volume type's equality.
                        if (!matchedVolumes.Contains(vol))
                        {
                            matchedVolumes.Add(vol);
                        }
                    }
                }

                // A pattern with no matches writes nothing and raises no error.
                if (matchedVolumes.Count > 0) WriteObject(matchedVolumes, true);
            }
        }

        private void FilterByVolumeId(PelroTo.Core.Objects.SFWrapper<ListDeletedVolumesResult> objFromApi)
        {
            //If no volume id show all
            if (this.volumeId == null)
                WriteObject(objFromApi.Result.Volumes, true);
            else
            {
                // Unlike the bulk job lookup, there is no break here, so every volume carrying
                // this ID is written. Output follows the order of the input IDs.
                foreach (long volId in this.volumeId)
                {
                    foreach (var result in objFromApi.Result.Volumes)
                    {
                        if (result.VolumeID == volId)
                        {
                            WriteObject(result);
                        }
                    }
                }
            }
        }
    }
}
