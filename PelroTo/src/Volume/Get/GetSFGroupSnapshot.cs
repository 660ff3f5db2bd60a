/*
 * Lists group snapshots and narrows them by group snapshot ID, by name wildcard, or by member
 * volume given as an ID or as an object. Each ProcessRecord call sends one ListGroupSnapshots
 * request. For each returned wrapper, the chosen filter adds matches to the shared
 * matchedGroupSnapshots list, and the de-duplicated list is written and then cleared. As a result,
 * a snapshot matched by several input values is written once per wrapper. When the ID set has no
 * IDs, or the Volume set has no objects, every snapshot is written directly and the list is
 * bypassed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using PelroTo.Core.Helpers;
using PelroTo.Element.Api;

namespace PelroTo.Volume.Get
{
    [Cmdlet(VerbsCommon.Get, "SFGroupSnapshot", DefaultParameterSetName = "GroupSnapshotId")]
    public class GetSFGroupSnapshot : PelroTo.Core.SFCmdlet
    {
        #region Parameters
        private long[] groupSnapshotId;

        [Parameter(Position = 0, ParameterSetName = "GroupSnapshotId", Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false, HelpMessage = "Please enter a group snapshot ID or list of group snapshot IDs")]
        [ValidateNotNullOrEmpty]
        [ValidatePattern("[0-9\\.]+")]
        public long[] GroupSnapshotID
        {
            get { return groupSnapshotId; }
            set { groupSnapshotId = value; }
        }

        private string[] groupSnapshotName;

        [Parameter(Position = 0, ParameterSetName = "GroupSnapshotName", Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false, HelpMessage = "Please enter a snapshot name or list of snapshot names")]
        [ValidateNotNullOrEmpty]
        [ValidatePattern("[A-Za-z0-9]+")]
        public string[] GroupSnapshotName
        {
            get { return groupSnapshotName; }
            set { groupSnapshotName = value; }
        }

        private long[] volumeId;

        /// <summary>
        /// Volumes to query (by ID)
        /// </summary>
        [Parameter(Position = 0, ParameterSetName = "VolumeId", Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false, HelpMessage = "An array of unique volume IDs to query.")]
        [ValidateNotNullOrEmpty]
        [ValidatePattern("[0-9\\.]+")]
        public long[] VolumeID
        {
            get { return volumeId; }
            set { volumeId = value; }
        }

        private PelroTo.Element.Api.Volume[] volume;

        /// <summary>
        /// Volumes to query (by reference)
        /// </summary>
        [Parameter(Position = 0, ParameterSetName = "Volume", Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false, HelpMessage = "Please specify volume object(s)")]
        [ValidateNotNullOrEmpty]
        public PelroTo.Element.Api.Volume[] Volume
        {
            get { return volume; }
            set { volume = value; }
        }
        #endregion Parameters

        /// <summary>
        /// Collects matches across all filter values for a single wrapper. It must be created in
        /// BeginProcessing before the first ProcessRecord call, and it is emptied after each
        /// wrapper is written.
        /// </summary>
        private List<GroupSnapshot> matchedGroupSnapshots;

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            // Created before the connection check, so the list exists for every record that
            // reaches ProcessRecord.
            this.matchedGroupSnapshots = new List<GroupSnapshot>();
            this.CheckConnection(clusterMinVersion: 7.0f, endPoints: PelroToUtilities.SFEndPoint.Cluster);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            ListGroupSnapshotsRequest request = new ListGroupSnapshotsRequest();
            var results = SendRequest<ListGroupSnapshotsResult>("ListGroupSnapshots", request);

            foreach (var r in results)
            {
                switch (this.ParameterSetName)
                {
                    case "GroupSnapshotId":
                        ProcessByGroupSnapshotId(r);
                        break;
                    case "GroupSnapshotName":
                        ProcessByGroupSnapshotName(r);
                        break;
                    case "VolumeId":
                        ProcessByVolumeId(r);
                        break;
                    case "Volume":
                        ProcessByVolume(r);
                        break;
                    default:
                        throw new ArgumentException("Invalid parameter set.");
                }

                // Distinct uses GroupSnapshot's default equality. WriteObject with true enumerates
                // the lazy Distinct query immediately, so the Clear on the next line cannot empty
                // what was already written.
                WriteObject(this.matchedGroupSnapshots.Distinct(), true);
                this.matchedGroupSnapshots.Clear();
            }
        }

        private void ProcessByVolumeId(PelroTo.Core.Objects.SFWrapper<ListGroupSnapshotsResult> objFromApi)
        {
            //If no volume id show all
            if (this.volumeId == null)
                this.matchedGroupSnapshots.AddRange(objFromApi.Result.GroupSnapshots);
            else
            {
                foreach (long volId in this.volumeId)
                {

                    // A snapshot matches if any of its members has the volume ID. A group snapshot
                    // with members 3 and 7 is matched by either ID. If both IDs are given, it is
                    // added twice and Distinct collapses the duplicate.
                    var matches = from r in objFromApi.Result.GroupSnapshots
                                  where r.Members.FirstOrDefault(m => m.VolumeID == volId) != null
                                  select r;

                    this.matchedGroupSnapshots.AddRange(matches);

                }
            }
        }

        private void ProcessByGroupSnapshotId(PelroTo.Core.Objects.SFWrapper<ListGroupSnapshotsResult> objFromApi)
        {
            //If no group snapshot id show all
            if (groupSnapshotId == null)
                WriteObject(objFromApi.Result.GroupSnapshots, true);
            else
            {
                // IDs that match no group snapshot add nothing and raise no error.
                foreach (long gsId in groupSnapshotId)
                {
                    var matches =
                        from r in objFromApi.Result.GroupSnapshots
                        where r.GroupSnapshotID == gsId
                        select r;

                    this.matchedGroupSnapshots.AddRange(matches);
                }
            }

        }

        private void ProcessByGroupSnapshotName(PelroTo.Core.Objects.SFWrapper<ListGroupSnapshotsResult> objFromApi)
        {
            foreach (var gs in this.groupSnapshotName)
            {
                var wildcard = new WildcardPattern(gs, WildcardOptions.CultureInvariant | WildcardOptions.IgnoreCase);

                // ToList evaluates the query while this iteration's wildcard is in scope. The
                // pattern is case-insensitive, so "nightly*" matches "Nightly-01".
                List<GroupSnapshot> matches = (from r in objFromApi.Result.GroupSnapshots where wildcard.IsMatch(r.Name) select r).ToList();

                this.matchedGroupSnapshots.AddRange(matches);
            }
        }

        private void ProcessByVolume(PelroTo.Core.Objects.SFWrapper<ListGroupSnapshotsResult> objFromApi)
        {
            //If no volume object show all
            if (this.volume == null)
                this.WriteObject(objFromApi.Result.GroupSnapshots, true);
            else
            {
                foreach (var vol in this.volume)
                {

                    // Uses the same any-member test as ProcessByVolumeId, taking the ID from each
                    // passed volume object.
                    var matches =
                        from r in objFromApi.Result.GroupSnapshots
                        where r.Members.FirstOrDefault(
                            m => m.VolumeID == vol.VolumeID) != null 
                        select r;

                    this.matchedGroupSnapshots.AddRange(matches);                    
                }
            }
        }
    }
}
