using System;
using Cyleno.Backup.PublicStoragePlugin.Interaction;
using PelroTo.Element.Api;
using System.Collections.Generic;

namespace Cyleno.Backup.PublicStoragePlugin.PelsaRo.Model
{
    /// <summary>
    /// Wraps an SDK snapshot; its display name and metadata come from attribute tags read once at
    /// construction.
    /// </summary>
    public sealed class SfStorageSnapshot : IStorageSnapshot, IStorageLUNSnapshot
    {
        private readonly Snapshot _snapInfo;
        private readonly IDictionary<string,string> _attributes;

        /// <summary>
        /// Initialize a new instance of the SF snapshot wrapper.
        /// </summary>
        /// <param name="snapInfo">An object representing a snapshot (recovery point) for a storage volume.</param>
        public SfStorageSnapshot(Snapshot snapInfo)
        {
            _snapInfo = snapInfo ?? throw new ArgumentNullException(nameof(snapInfo));
            _attributes = _snapInfo.Attributes.ToAttributeDictionary();
        }

        /// <inheritdoc />
        public string Name => GetName();

        /// <inheritdoc />
        public string Id => _snapInfo.SnapshotID.ToString();

        /// <inheritdoc />
        public string SCSIUniqueId { get; set; }

        /// <inheritdoc />
        public string LunId => VolumeId;

        public string Description
        {
            get
            {
                _attributes.TryGetValue("SF_CYLENO_DESCRIPTION", out var description);
                return description;
            }
        }

        /// <summary>
        /// Parses on every read and throws if CreateTime is not a parsable date.
        /// </summary>
        public DateTime CreationTimeUtc => DateTime.Parse(_snapInfo.CreateTime).ToUniversalTime();

        public string VolumeId => _snapInfo.VolumeID.ToString();
        public SfUsage Usage
        {
            get
            {
                _attributes.TryGetValue("SF_CYLENO_USAGE", out var usageStr);
                // Falls back to SF_CYLENO_UNKNOWN when the tag is absent or unrecognised.
                Enum.TryParse(usageStr, true, out SfUsage usage);
                return usage;
            }
        }

        public string BackupJobName
        {
            get
            {
                _attributes.TryGetValue("SF_CYLENO_BACKUP_JOB", out var jobName);
                return jobName;
            }
        }

        /// <summary>
        /// Generate a display name for the snapshot.
        /// </summary>
        /// <returns>The name to assign for this snapshot.</returns>
        private string GetName()
        {
            // Untagged snapshots get the timestamp so names stay distinct, for example
            // "snap1:2020-01-02 03:04:05Z".
            if (string.IsNullOrWhiteSpace(BackupJobName))
            {
                return $"{_snapInfo.Name}:{CreationTimeUtc:u}";
            }

            // Production snapshots use name and job only; all other kinds also carry the creation
            // time.
            return Usage == SfUsage.SF_CYLENO_SNAPSHOT_PRODUCTION 
                ? $"{_snapInfo.Name}:{BackupJobName}"
                : $"{_snapInfo.Name}:{CreationTimeUtc:u}:{BackupJobName}";
        }
    }

}
