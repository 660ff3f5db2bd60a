/*
 * Lists the cluster's bulk volume jobs and writes the ones whose source volume matches the
 * requested volumes. Each ProcessRecord call sends one ListBulkVolumeJobs request and hands every
 * returned wrapper to the filter for the active parameter set. Each filter walks the requested
 * volumes in input order and writes at most one job per volume. With no IDs in the default
 * VolumeId set, every job is written.
 */
using System;
using System.Management.Automation;
using PelroTo.Core.Helpers;
using PelroTo.Element.Api;

namespace PelroTo.Volume.Get
{
    [Cmdlet(VerbsCommon.Get, "SFBulkVolumeJob", DefaultParameterSetName = "VolumeId")]
    public class GetSFBulkVolumeJob : PelroTo.Core.SFCmdlet
    {
        #region Parameters
        /// <summary>
        /// Stays null when no IDs are bound, and ProcessByVolumeId treats null as a request for all
        /// jobs.
        /// </summary>
        private long[] volumeId;

        private Element.Api.Volume[] volume;

		/// <summary>
        /// Volumes to query (by reference)
        /// </summary>
        [Parameter(Position = 0, ParameterSetName = "Volume", Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false, HelpMessage = "Please specify volume object(s)")]
        [ValidateNotNullOrEmpty]
        public Element.Api.Volume[] Volume
        {
            get { return volume; }
            set { volume = value; }
        }

        /// <summary>
        /// Volumes to query (by ID)
        /// </summary>
        [Parameter(Position = 0, ParameterSetName = "VolumeId", Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false, HelpMessage = "Please enter a volume ID or list of volume IDs")]
        [ValidateNotNullOrEmpty]
        [ValidatePattern("[0-9\\.]+")]
        public long[] VolumeID
        {
            get { return volumeId; }
            set { volumeId = value; }
        }

        #endregion Parameters

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            // BeginProcessing runs once per invocation, so the version and endpoint check is not
            // repeated for each piped record.
            this.CheckConnection(clusterMinVersion: 7.0f, endPoints: PelroToUtilities.SFEndPoint.Cluster);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // Sent on every ProcessRecord call, so each piped input record triggers a fresh full
            // listing that is then filtered locally.
            var results = SendRequest<ListBulkVolumeJobsResult>("ListBulkVolumeJobs");

            foreach (var r in results)
            {
                switch (this.ParameterSetName)
                {
                    case "VolumeId":
                        ProcessByVolumeId(r);
                        break;
                    case "Volume":
                        ProcessByVolume(r);
                        break;
                    default:
                        throw new ArgumentException("Invalid parameter set.");
                }
            }
        }

        private void ProcessByVolume(PelroTo.Core.Objects.SFWrapper<ListBulkVolumeJobsResult> objFromApi)
        {
            foreach (var vol in this.volume)
            {
                foreach (var result in objFromApi.Result.BulkVolumeJobs)
                {
                    if (result.SrcVolumeID == vol.VolumeID)
                    {
                        WriteObject(result);
                        // Stops at the first job for this volume. If jobs exist for source volumes
                        // 5, 5 and 9 and the input is 5, only the earlier job for 5 is written. A
                        // volume given twice writes its job twice.
                        break;
                    }
                }
            }
        }

        private void ProcessByVolumeId(PelroTo.Core.Objects.SFWrapper<ListBulkVolumeJobsResult> objFromApi)
        {
            if (this.volumeId == null)
                this.WriteObject(objFromApi.Result.BulkVolumeJobs, true);
            else
            {
                foreach (long volId in this.volumeId)
                {
                    foreach (var result in objFromApi.Result.BulkVolumeJobs)
                    {
                        if (result.SrcVolumeID == volId)
                        {
                            this.WriteObject(result);
                            break;
                        }
                    }
                }
            }
        }
    }
}
