using PelroTo.Element.Api;

namespace Cyleno.Backup.PublicStoragePlugin.PelsaRo.Model
{
    /// <summary>
    /// Operations the plugin runs against one storage cluster, addressed by numeric volume,
    /// snapshot and access group IDs.
    /// </summary>
    public interface ISfStorageCluster
    {
        string Name { get; }
        string Version { get; }
        string[] GetIscsiTargetAddresses();
        SfStorageVolume[] GetVolumes();
        SfStorageVolume GetVolume(long volumeId);
        SfStorageSnapshot[] GetSnapshotsForVolume(long volumeId);
        SfStorageSnapshot GetSnapshot(long snapshotId);
        SfVolumeAccessGroup[] GetVolumeAccessGroups();


        /// <summary>
        /// Start an async operation to clone a volume from a snapshot.
        /// </summary>
        /// <param name="volumeId">The numeric identifier of the volume to clone.</param>
        /// <param name="snapshotId">The numeric identifier of the snapshot to clone from.</param>
        /// <param name="usage">The indicated customer usage for the cloned volume.</param>
        /// <returns>An async handle containing the numeric ID of the async operation.</returns>
        SfAsyncHandle<long> StartCloneFromSnapshot(long volumeId, long snapshotId, SfUsage usage, bool isReadOnly);

        /// <summary>
        /// Waits until the async clone operation is complete and then returns a reference to the 
        /// the cloned volume.
        /// </summary>
        /// <param name="asyncHandle">An async handle containing the numeric ID of the async operation.</param>
        /// <returns>A reference to the cloned volume.</returns>
        SfStorageVolume WaitForCloneComplete(SfAsyncHandle<long> asyncHandle);

        /// <summary>
        /// Create a volume access group for masking the destination volume.
        /// </summary>
        /// <param name="volumeId">Numeric identifier of the volume to be masked.</param>
        /// <param name="hostname">The hostname of the host to the VAG for is specified to ensure masking towards right host</param>
        /// <param name="iqn">IQN of initiator that should be mapped to the volume.</param>
        void UnmaskVolume(long volumeId, string hostname, string iqn);

        /// <summary>
        /// Create a volume access group to maskout the destination volume.
        /// </summary>
        /// <param name="volumeId">Numeric identifier of the volume to be masked.</param>
        /// <param name="iqn">IQN of initiator that should be mapped to the volume.</param>
        void MaskVolume(long volumeId, string iqn);

        void DeleteVolume(long volumeId);

        /// <summary>
        /// Create a new snapshot using details from the specified volume.
        /// </summary>
        /// <param name="volumeId">The numeric identifier of the volume to snapshot.</param>
        /// <param name="name">The name to apply to the new snapshot.</param>
        /// <param name="description">A description to apply to the snapshot.</param>
        SfStorageSnapshot CreateSnapshot(long volumeId, SfUsage usage, string backupJobName = null, string name = null, string description = null );

        void DeleteSnapshot(long snapshotId);

        void DeleteVolumeAccessGroup(long volumeAccessGroupId);

        SfStorageSnapshot[] GetAllSnapshots();
    }
    
    /// <summary>
    /// Values are stored as attribute tag strings and parsed case-insensitively, so renaming a
    /// member breaks reading existing tags.
    /// </summary>
    public enum SfUsage
    {
        /// <summary>
        /// Must stay first: it is the default whenever a tag is missing or cannot be parsed.
        /// </summary>
        SF_CYLENO_UNKNOWN,
        SF_CYLENO_EXPORT_CLONE_SCAN,
        SF_CYLENO_EXPORT_CLONE_BACKUP,
        SF_CYLENO_EXPORT_CLONE_RESTORE,
        SF_CYLENO_EXPORT_VAG,
        SF_CYLENO_SNAPSHOT_BACKUP,
        SF_CYLENO_SNAPSHOT_PRODUCTION,
        SF_CYLENO_SNAPSHOT_MANUAL,
    }
}
