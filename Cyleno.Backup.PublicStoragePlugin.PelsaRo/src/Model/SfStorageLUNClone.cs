/*
 * Presents a cloned SfStorageVolume as an IStorageLUNClone, passing its name, id, SCSI id and IQN
 * straight through.
 */
using System;
using Cyleno.Backup.PublicStoragePlugin.Interaction;

namespace Cyleno.Backup.PublicStoragePlugin.PelsaRo.Model
{
    public sealed class SfStorageLunClone : IStorageLUNClone
    {
        private readonly SfStorageVolume _cloneVolume;

        public SfStorageLunClone(SfStorageVolume cloneVolume)
        {
            _cloneVolume = cloneVolume ?? throw new ArgumentNullException(nameof(cloneVolume));
        }

        public string Name => _cloneVolume.Name;

        public string Id => _cloneVolume.Id;

        public string SCSIUniqueId => _cloneVolume.SCSIUniqueId;

        /// <summary>
        /// The source volume id comes from the clone's SF_CYLENO_SOURCE_VOL attribute and is null
        /// when that tag is missing or not numeric.
        /// </summary>
        public string LunId => _cloneVolume.SourceVol?.ToString();

        /// <summary>
        /// The same rule applies here, using SF_CYLENO_SOURCE_SNAP.
        /// </summary>
        public string SnapshotId => _cloneVolume.SourceSnap?.ToString();

        public string Iqn => _cloneVolume.Iqn;
    }

}
