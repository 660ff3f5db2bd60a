/*
 * Implements the storage client interface on top of an ISfStorageCluster and supports only iSCSI.
 * The Fibre Channel, NFS and internal-test members all throw NotSupportedException. Every volume
 * and snapshot carries an SfUsage tag, and the code uses it to tell production data
 * (SF_CYLENO_UNKNOWN volumes) apart from the snapshots and clones it creates itself. Public
 * methods parse string IDs into longs, check the usage tag, and then call the cluster. Snapshot
 * exports go through _exportLUNSnapshot and _unexportLUNSnapshot, which find or create a read-only
 * clone, unmask it to the host's IQN and return one export per iSCSI target address. A backup
 * snapshot gets its clone when it is created, and later exports reuse that clone until
 * DeleteBackupLUNSnapshot removes both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Cyleno.Backup.PublicStoragePlugin.Interaction;
using Cyleno.Backup.PublicStoragePlugin.PelsaRo.Model;

namespace Cyleno.Backup.PublicStoragePlugin.PelsaRo
{
    /// <summary>
    /// Stateless apart from the cluster and logger fields, so every call reads current state from
    /// the cluster rather than from cached data.
    /// </summary>
    internal sealed class PelroToStorageClient : IStorageClient
    {
        /// <summary>
        /// Every storage operation goes through this field; it is set once in the constructor and
        /// never replaced.
        /// </summary>
        private readonly ISfStorageCluster _cluster;
        private readonly IStoragePluginLogger _logger;
        /// <summary>
        /// Field initializers run before the constructor body, so _info.StorageTypeName is
        /// available when the logger is wrapped.
        /// </summary>
        private readonly IStoragePluginInfo _info = new PelroToStoragePluginInfo();

        /// <summary>
        /// The logger is checked before the cluster, so if both are null the ArgumentNullException
        /// names logger.
        /// </summary>
        internal PelroToStorageClient(ISfStorageCluster cluster, IStoragePluginLogger logger)
        {
            if (null == logger)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            // Wraps the caller's logger so every message from this client carries the storage type
            // name as a tag.
            _logger = new TaggedPluginLogger(logger, _info.StorageTypeName);

            _cluster = cluster ?? throw new ArgumentNullException(nameof(cluster));
        }
        /// <summary>
        /// Fibre Channel is not supported, which matches GetSupportedProtocols reporting iSCSI
        /// only; every FC member throws NotSupportedException.
        /// </summary>
        public IStorageLUN[] GetLUNsThatMayBeAccessedByFcHost(IFibreChannelHost fcHost)
        {
            throw new NotSupportedException();
        }
        public IStorageFibreChannelSnapshotExport ExportLUNSnapshot(string snapshotId, string lunId, IFibreChannelHost fcHost,
            IEnumerable<int> occupiedLunNumbers)
        {
            throw new NotSupportedException();
        }

        public void UnexportLUNSnapshot(string snapshotId, string lunId, IFibreChannelHost fcHost)
        {
            throw new NotSupportedException();
        }

        public IStorageFibreChannelExport[] ExportBackupLUNSnapshot(string storageLunSnapshotId, IFibreChannelHost fcHost,
            IEnumerable<int> occupiedLunNumbers)
        {
            throw new NotSupportedException();
        }

        public void UnexportBackupLUNSnapshot(string lunSnapshotId, IFibreChannelHost fcHost)
        {
            throw new NotSupportedException();
        }

        public IStorageFibreChannelExport[] ExportRestoreLUNSnapshotClone(string lunCloneId, IFibreChannelHost fcHost)
        {
            throw new NotSupportedException();
        }

        public void UnexportRestoreLUNSnapshotClone(string lunCloneId, IFibreChannelHost fcHost)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// All NFS members throw NotSupportedException, in line with the iSCSI-only protocol
        /// report.
        /// </summary>
        public IEnumerable<IStorageNFSShare> GetNFSShares(string volumeId)
        {
            throw new NotSupportedException();
        }

        public IStorageNFSShare GetNFSShare(string nfsShareId)
        {
            throw new NotSupportedException();
        }

        public INFSTargetSharesInfo[] GetNFSSharesTargetInfo()
        {
            throw new NotSupportedException();
        }

        public IStorageNFSSnapshotExport ExportNFSShareSnapshot(string snapshotId, string nfsShareId, INFSHost nfsHost)
        {
            throw new NotSupportedException();
        }

        public void UnexportNFSShareSnapshot(string snapshotId, string nfsShareId, INFSHost nfsHost)
        {
            throw new NotSupportedException();
        }

        public IStorageNFSShareSnapshot CreateBackupNFSShareSnapshot(IStorageNFSShare nfsShare, string backupJobName)
        {
            throw new NotSupportedException();
        }

        public void DeleteBackupNFSShareSnapshot(string nfsShareSnapshotId)
        {
            throw new NotSupportedException();
        }

        public IStorageNFSExport ExportBackupNFSShareSnapshot(string nfsShareSnapshotId, INFSHost nfsHost)
        {
            throw new NotSupportedException();
        }

        public void UnexportBackupNFSShareSnapshot(string nfsShareSnapshotId, INFSHost nfsHost)
        {
            throw new NotSupportedException();
        }

        public IStorageNFSShareClone CreateRestoreNFSShareClone(string snapshotId, string shareId)
        {
            throw new NotSupportedException();
        }

        public void DeleteRestoreNFSShareClone(string nfsShareCloneId)
        {
            throw new NotSupportedException();
        }

        public IStorageNFSExport ExportRestoreNFSShareClone(string nfsShareCloneId, INFSHost nfsHost)
        {
            throw new NotSupportedException();
        }

        public void UnexportRestoreNFSShareClone(string nfsShareCloneId, INFSHost nfsHost)
        {
            throw new NotSupportedException();
        }

        public IStorageNFSShareClone GetNfsShareClone(string nfsShareCloneId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Releases nothing; the cluster was supplied by the caller and is not disposed here.
        /// </summary>
        public void Dispose()
        {
        }

        public string GetStorageName()
        {
            return _cluster.Name;
        }

        public string GetStorageOsVersion()
        {
            return _cluster.Version;
        }

        /// <summary>
        /// Reports iSCSI alone; callers that check this value before choosing a protocol never
        /// reach the throwing FC or NFS members.
        /// </summary>
        public EStorageProtocols GetSupportedProtocols()
        {
            return EStorageProtocols.iSCSI;
        }

        /// <summary>
        /// Only volumes tagged SF_CYLENO_UNKNOWN count as production volumes. Scan, backup and
        /// restore clones carry other usages and are hidden from callers.
        /// </summary>
        public IEnumerable<IStorageVolume> GetVolumes()
        {
            return _cluster.GetVolumes().Where(v => v.Usage == SfUsage.SF_CYLENO_UNKNOWN);
        }

        /// <summary>
        /// The ID must parse as a long. A value such as "vol-7" or one past long.MaxValue throws
        /// ArgumentException before the cluster is contacted. Unlike GetVolumes, no usage filter is
        /// applied here, so a clone's ID also resolves.
        /// </summary>
        public IStorageVolume GetVolume(string volumeIdStr)
        {
            if (!long.TryParse(volumeIdStr, out var longVolumeId))
            {
                throw new ArgumentException("The specified volumeIdStr is not a valid PelroTo volume ID");
            }

            return _cluster.GetVolume(longVolumeId);
        }

        public IEnumerable<IStorageLUN> GetLUNs(string volumeIdStr)
        {
            if (!long.TryParse(volumeIdStr, out var longVolumeId))
            {
                throw new ArgumentException("The specified volumeIdStr is not a valid PelroTo volume ID");
            }
            
            var volume = _cluster.GetVolume(longVolumeId);
            // Each volume is exposed as exactly one LUN. The result therefore has one element, or
            // none when the cluster returns null for the ID.
            return volume != null ? new IStorageLUN[] { volume } : new IStorageLUN[0];
        }

        public IStorageLUN GetLUN(string lunIdStr)
        {
            if (!long.TryParse(lunIdStr, out var longVolumeId))
            {
                throw new ArgumentException("The specified lunIdStr is not a valid PelroTo volume ID");
            }
            // A LUN ID is the same number as its volume ID, so the lookup reuses GetVolume.
            return _cluster.GetVolume(longVolumeId);
        }

        public IEnumerable<IStorageSnapshot> GetSnapshots(string volumeIdStr)
        {
            if (!long.TryParse(volumeIdStr, out var longVolumeId))
            {
                throw new ArgumentException("The specified volumeIdStr is not a valid PelroTo volume ID");
            }

            // Backup snapshots made by CreateBackupLUNSnapshot are left out; production and manual
            // snapshots are returned.
            return _cluster.GetSnapshotsForVolume(longVolumeId).Where(s => s.Usage != SfUsage.SF_CYLENO_SNAPSHOT_BACKUP);
        }

        public IStorageSnapshot GetSnapshot(string snapshotIdStr)
        {
            if (!long.TryParse(snapshotIdStr, out var longSnapshotId))
            {
                throw new ArgumentException("The specified snapshotIdStr is not a valid PelroTo snapshot ID");
            }

            // No usage check is made, so any snapshot ID resolves, including backup snapshots that
            // GetSnapshots hides.
            return _cluster.GetSnapshot(longSnapshotId);
        }

        public void DeleteTempStorageInfrastructure()
        {
            // Cleanup runs in three passes, in this order: clone volumes, then backup snapshots,
            // then empty access groups.
            _logger.Message("Removing any PelroTo volumes created for snapshot access");
            // Every volume with a usage other than SF_CYLENO_UNKNOWN is deleted, which includes
            // scan, backup and restore clones.
            foreach (var v in _cluster.GetVolumes().Where(v => v.Usage != SfUsage.SF_CYLENO_UNKNOWN))
            {
                _cluster.DeleteVolume(v.LunId);
            }

            _logger.Message("Removing any snapshots created by the plugin except production or manual snapshots");
            foreach (var s in _cluster.GetAllSnapshots().Where(s => s.Usage == SfUsage.SF_CYLENO_SNAPSHOT_BACKUP))
            {
                // Snapshot IDs are stored as strings on the model. long.Parse throws if one is not
                // numeric, and that stops the rest of the cleanup.
                var snapId = long.Parse(s.Id);
                _cluster.DeleteSnapshot(snapId);
            }

            _logger.Message("Removing any PelroTo volume access groups created by the plugin that are not in use");
            // A group is removed only when its name starts with "SF-CYLENO" and it holds no
            // volumes. A group with any volume attached stays.
            foreach (var vag in _cluster.GetVolumeAccessGroups().Where(vag => vag.Name.StartsWith("SF-CYLENO") && vag.Volumes.Length == 0))
            {
                _cluster.DeleteVolumeAccessGroup(vag.Id);
            }
        }

        /// <summary>
        /// Returns a single entry that pairs every iSCSI target address with the IDs of all
        /// production volumes.
        /// </summary>
        public IISCSITargetLUNsInfo[] GetiSCSILUNsTargetInfo()
        {
            var iscsiTargetAddresses = _cluster.GetIscsiTargetAddresses();

            var volumeIds = _cluster.GetVolumes().Where(v => v.Usage == SfUsage.SF_CYLENO_UNKNOWN)
                .Select(v => v.VolumeId.ToString()).ToArray();

            return new IISCSITargetLUNsInfo[] { new SfIscsiTargetLunsInfo(iscsiTargetAddresses, volumeIds) };
        }

        /// <summary>
        /// Returns the same set of volumes as GetVolumes, cast to LUNs, whichever host is asked
        /// about.
        /// </summary>
        public IStorageLUN[] GetLUNsThatMayBeAccessedByIScsiHost(IISCSIHost iscsiHost)
        {
            return _cluster.GetVolumes().Where(v => v.Usage == SfUsage.SF_CYLENO_UNKNOWN).Cast<IStorageLUN>().ToArray();
        }

        /// <summary>
        /// Scan exports use read-only SF_CYLENO_EXPORT_CLONE_SCAN clones. Repeating the call for
        /// the same snapshot and volume reuses the clone left by the earlier call.
        /// </summary>
        public IStorageiSCSISnapshotExport ExportLUNSnapshot(string snapshotIdStr, string lunIdStr, IISCSIHost iscsiHost)
        {
            // Checks run in this order: snapshot ID, LUN ID, host. The first check that fails
            // decides which exception is thrown.
            if (!long.TryParse(snapshotIdStr, out var snapshotId))
            {
                throw new ArgumentException("The specified snapshotIdStr is not a valid PelroTo snapshot ID");
            }

            if (!long.TryParse(lunIdStr, out var lunId))
            {
                throw new ArgumentException("The specified lunIdStr is not a valid PelroTo volume ID");
            }

            if (null == iscsiHost)
            {
                throw new ArgumentNullException(nameof(iscsiHost));
            }

            /* Create a clone from the snapshot and export it as an iSCSI target */
            return _exportLUNSnapshot(snapshotId, lunId, iscsiHost, SfUsage.SF_CYLENO_EXPORT_CLONE_SCAN, true);
        }

        /// <summary>
        /// Passing deleteClone true removes the scan clone instead of masking it, so the next
        /// ExportLUNSnapshot for the same pair creates a fresh clone.
        /// </summary>
        public void UnexportLUNSnapshot(string snapshotIdStr, string lunIdStr, IISCSIHost iscsiHost)
        {
            if (!long.TryParse(snapshotIdStr, out var snapshotId))
            {
                throw new ArgumentException("The specified snapshotIdStr is not a valid PelroTo snapshot ID");
            }

            if (!long.TryParse(lunIdStr, out var lunId))
            {
                throw new ArgumentException("The specified lunIdStr is not a valid PelroTo volume ID");
            }

            if (null == iscsiHost)
            {
                throw new ArgumentNullException(nameof(iscsiHost));
            }

            /* Delete the clone used to export the snapshot as an iSCSI target */
            _unexportLUNSnapshot(snapshotId, lunId, iscsiHost, SfUsage.SF_CYLENO_EXPORT_CLONE_SCAN, true);
        }

        /// <summary>
        /// Creates an SF_CYLENO_SNAPSHOT_BACKUP snapshot, then a read-only
        /// SF_CYLENO_EXPORT_CLONE_BACKUP clone of it, and copies the clone's SCSIUniqueId onto the
        /// returned snapshot. The clone stays in place. Example: backing up volume 7 yields
        /// snapshot S and clone C with SourceVol 7 and SourceSnap S. ExportBackupLUNSnapshot later
        /// matches C on those fields and reuses it.
        /// </summary>
        public IStorageLUNSnapshot CreateBackupLUNSnapshot(IStorageLUN storageLun, string backupJobName)
        {
            if (null == storageLun)
            {
                throw new ArgumentNullException(nameof(storageLun));
            }

            // A null or non-numeric storageLun.Id fails TryParse and is reported as
            // ArgumentException.
            if (!long.TryParse(storageLun.Id, out var lunId))
            {
                throw new ArgumentException("The specified storageLun is not a valid PelroTo LUN/volume");
            }

            /* Create a snapshot of the specified volume/LUN */
            var snap = _cluster.CreateSnapshot(lunId, SfUsage.SF_CYLENO_SNAPSHOT_BACKUP, backupJobName, null, null);
            /* Create a clone of the snapshot to get its SCSI ID */
            var snapClone = _cloneLUNSnapshot(long.Parse(snap.Id), lunId, SfUsage.SF_CYLENO_EXPORT_CLONE_BACKUP, true);
            /* Store the clone's SCSI ID in the snapshot */
            snap.SCSIUniqueId = snapClone.SCSIUniqueId;
            /* Return the snapshot */
            return snap;
        }

        public void DeleteBackupLUNSnapshot(string lunSnapshotId)
        {
            if (!long.TryParse(lunSnapshotId, out var longSnapshotId))
            {
                throw new ArgumentException("The specified lunSnapshotId is not a valid PelroTo snapshot");
            }

            var storageSnapshot = _cluster.GetSnapshot(longSnapshotId);

            // Only backup snapshots may be deleted this way; manual and production snapshots are
            // rejected with ArgumentException.
            if (storageSnapshot.Usage != SfUsage.SF_CYLENO_SNAPSHOT_BACKUP)
            {
                throw new ArgumentException(
                    "The specified PelroTo snapshot is not a LUN backup snapshot");
            }

            // The snapshot's LunId is its source volume, which is needed to match the export clone
            // by SourceVol.
            var longLunId = long.Parse(storageSnapshot.LunId);

            /* Check if an export clone for this snapshot still exists */
            var lunClone = _cluster.GetVolumes().FirstOrDefault(v => v.Usage == SfUsage.SF_CYLENO_EXPORT_CLONE_BACKUP
                                                                     && v.SourceVol == longLunId
                                                                     && v.SourceSnap ==
                                                                     longSnapshotId && v.Readonly);
            // The clone is matched on the same four fields that _exportLUNSnapshot uses, and it is
            // deleted before its source snapshot. When no clone matches, only the snapshot is
            // deleted.
            if (null != lunClone)
            {
                _logger.Message("Deleting export clone [{0}] of snapshot [{1}].", lunClone.Id, longSnapshotId);

                _cluster.DeleteVolume(lunClone.LunId);

                _logger.Message("Successfully deleted export clone [{0}] of snapshot [{1}].", lunClone.Id, longSnapshotId);
            }

            /* Delete the snapshot */
            _cluster.DeleteSnapshot(longSnapshotId);
        }

        /// <summary>
        /// The source volume is read from the snapshot itself, so callers pass only the snapshot
        /// ID.
        /// </summary>
        public IStorageiSCSIExport[] ExportBackupLUNSnapshot(string storageLunSnapshotId, IISCSIHost iscsiHost)
        {
            if (!long.TryParse(storageLunSnapshotId, out var longSnapshotId))
            {
                throw new ArgumentException("The specified snapshotIdStr is not a valid PelroTo snapshot ID");
            }

            if (null == iscsiHost)
            {
                throw new ArgumentNullException(nameof(iscsiHost));
            }

            var lunId = long.Parse(_cluster.GetSnapshot(longSnapshotId).LunId);

            /* Export a read-only clone of the snapshot */
            var clone = _exportLUNSnapshot(longSnapshotId, lunId, iscsiHost, SfUsage.SF_CYLENO_EXPORT_CLONE_BACKUP, true);

            // Only the per-address exports are returned; the SCSI unique ID held in the snapshot
            // export object is not passed on from here.
            return clone.Exports;
        }

        public void UnexportBackupLUNSnapshot(string lunSnapshotId, IISCSIHost iscsiHost)
        {
            if (!long.TryParse(lunSnapshotId, out var longSnapshotId))
            {
                throw new ArgumentException("The specified snapshotIdStr is not a valid PelroTo snapshot ID");
            }

            if (null == iscsiHost)
            {
                throw new ArgumentNullException(nameof(iscsiHost));
            }

            var lunId = long.Parse(_cluster.GetSnapshot(longSnapshotId).LunId);

            // deleteClone false only masks the backup clone from this host's IQN. The clone stays
            // for later exports until DeleteBackupLUNSnapshot or DeleteTempStorageInfrastructure
            // removes it.
            _unexportLUNSnapshot(longSnapshotId, lunId, iscsiHost, SfUsage.SF_CYLENO_EXPORT_CLONE_BACKUP, false);
        }

        public IStorageLUNClone CreateRestoreLUNSnapshotClone(string snapshotIdStr, string lunIdStr)
        {
            if (!long.TryParse(snapshotIdStr, out var snapshotId))
            {
                throw new ArgumentException("The specified snapshotIdStr is not a valid PelroTo snapshot ID");
            }

            if (!long.TryParse(lunIdStr, out var lunId))
            {
                throw new ArgumentException("The specified lunIdStr is not a valid PelroTo volume ID");
            }

            _logger.Message("Creating a new clone for restore from snapshot [{0}]", snapshotId);
            // Restore clones are writable (readOnly false) and tagged
            // SF_CYLENO_EXPORT_CLONE_RESTORE. WaitForCloneComplete blocks until the cluster
            // reports the clone finished.
            var cloneHandle =
                _cluster.StartCloneFromSnapshot(lunId, snapshotId, SfUsage.SF_CYLENO_EXPORT_CLONE_RESTORE, false);
            var clone = _cluster.WaitForCloneComplete(cloneHandle);
            _logger.Message("Finished creating clone [{0}] for restore from snapshot [{1}]", clone.Id, snapshotId);

            return new SfStorageLunClone(clone);
        }

        public IStorageLUNClone GetLunClone(string lunCloneIdStr)
        {
            if (!long.TryParse(lunCloneIdStr, out var longCloneId))
            {
                throw new ArgumentException("The specified lunCloneIdStr is not a valid PelroTo volume ID");
            }

            var storageVol = _cluster.GetVolume(longCloneId);

            // Restore delete, export and unexport all pass through this check first, so none of
            // them can act on a production volume or a scan or backup clone. The failure is an
            // ApplicationException, unlike the ArgumentException used for bad IDs.
            if (storageVol.Usage != SfUsage.SF_CYLENO_EXPORT_CLONE_RESTORE)
            {
                throw new ApplicationException(
                    "The specified lunCloneIdStr corresponds to a PelroTo volume that is not a CYLENO restore clone");
            }

            return new SfStorageLunClone(storageVol);
        }

        public void DeleteRestoreLUNSnapshotClone(string lunCloneId)
        {
            _logger.Message("Ensuring the specified lunCloneId is a valid PelroTo volume used as a CYLENO restore clone");
            var lunClone = GetLunClone(lunCloneId);
            _logger.Message("PelroTo volume [{0}] is a valid PelroTo volume used as a CYLENO restore clone", lunClone.Id);

            // The numeric ID is parsed again from the clone returned by GetLunClone, which has
            // already proved it is a valid restore clone.
            var longLunCloneId = long.Parse(lunClone.Id);
            _logger.Message("Deleting LUN clone volume [{0}]", longLunCloneId);

            _cluster.DeleteVolume(longLunCloneId);

            _logger.Message("LUN clone volume [{0}] has been successfully deleted", longLunCloneId);
        }

        public IStorageiSCSIExport[] ExportRestoreLUNSnapshotClone(string lunCloneId, IISCSIHost iscsiHost)
        {
            _logger.Message("Ensuring the specified lunCloneId is a valid PelroTo volume used as a CYLENO restore clone");
            // The cast holds because GetLunClone always builds an SfStorageLunClone; the concrete
            // type is needed for its Iqn.
            var lunClone = (SfStorageLunClone) GetLunClone(lunCloneId);
            _logger.Message("PelroTo volume [{0}] is a valid PelroTo volume used as a CYLENO restore clone", lunClone.Id);

            var longLunCloneId = long.Parse(lunClone.Id);
            _logger.Message("Unmasking clone [{0}] to host [{1}]", lunClone.Id, iscsiHost.Name);
            // Restore clones are unmasked directly to the host name and IQN, skipping the
            // find-or-create step used for snapshot exports. One export is returned per target
            // address.
            _cluster.UnmaskVolume(longLunCloneId, iscsiHost.Name, iscsiHost.IQN);
            _logger.Message("Successfully unmasked clone [{0}] to host [{1}]", lunClone.Id, iscsiHost.Name);
            
            return _cluster.GetIscsiTargetAddresses()
                .Select(address => (IStorageiSCSIExport)new SfStorageIscsiExport(address, lunClone.Iqn)).ToArray();
        }

        public void UnexportRestoreLUNSnapshotClone(string lunCloneId, IISCSIHost iscsiHost)
        {
            _logger.Message("Ensuring the specified lunCloneId is a valid PelroTo volume used as a CYLENO restore clone");
            var lunClone = GetLunClone(lunCloneId);
            _logger.Message("PelroTo volume [{0}] is a valid PelroTo volume used as a CYLENO restore clone", lunClone.Id);

            var longLunCloneId = long.Parse(lunClone.Id);
            _logger.Message("Masking clone [{0}] from host [{1}]", lunClone.Id, iscsiHost.Name);
            // Masking leaves the restore clone in place; only DeleteRestoreLUNSnapshotClone
            // removes it.
            _cluster.MaskVolume(longLunCloneId, iscsiHost.IQN);
            _logger.Message("Successfully masked clone [{0}] from host [{1}]", lunClone.Id, iscsiHost.Name);
        }

        public IStorageSnapshot CreateVolumeSnapshot(string volumeIdStr, string snapshotName, string snapshotDescription)
        {
            if (!long.TryParse(volumeIdStr, out var longVolumeId))
            {
                throw new ArgumentException("The specified volumeIdStr is not a valid PelroTo volume ID");
            }

            _logger.Message("Creating a new manual snapshot for volume [{0}]", longVolumeId);
            // Manual snapshots get a caller-chosen name and description and no job name, the
            // reverse of production and backup snapshots.
            var snap = _cluster.CreateSnapshot(longVolumeId, SfUsage.SF_CYLENO_SNAPSHOT_MANUAL, null, snapshotName,
                snapshotDescription);
            _logger.Message("Manual snapshot [{0}] created for volume [{1}]", snap.Id, longVolumeId);

            return snap;
        }

        public void ValidateSnapshotName(string volumeId, string snapshotName)
        {
            // Null, empty or whitespace-only names throw ArgumentNullException rather than
            // ArgumentException.
            if (string.IsNullOrWhiteSpace(snapshotName))
            {
                throw new ArgumentNullException(nameof(snapshotName));
            }

            if (snapshotName.Length > SfStorageCluster.MaxSnapnameLength)
            {
                throw new ArgumentException(
                    "Snapshot name cannot be longer than 64 characters");
            }

            // The character class matches anything outside ASCII letters, digits and hyphen. So
            // "daily-01" passes, while "daily_01" and "daily 01" fail on the underscore or the
            // space.
            var regex = new Regex("[^A-Za-z0-9-]");
            if (regex.IsMatch(snapshotName))
            {
                throw new ArgumentException("Snapshot name can contain only alphanumeric characters or \"-\"");
            }
        }

        public void DeleteVolumeSnapshot(string volumeId, string snapshotIdStr)
        {
            if (!long.TryParse(snapshotIdStr, out var longSnapshotId))
            {
                throw new ArgumentException("The specified snapshotIdStr is not a valid PelroTo snapshot ID");
            }

            var snap = _cluster.GetSnapshot(longSnapshotId);

            // Accepts manual and production snapshots only. Backup snapshots must go through
            // DeleteBackupLUNSnapshot, which also removes their clone.
            if (snap.Usage != SfUsage.SF_CYLENO_SNAPSHOT_MANUAL && snap.Usage != SfUsage.SF_CYLENO_SNAPSHOT_PRODUCTION)
            {
                throw new ArgumentException("The specified PelroTo snapshot is not a manual or production snapshot");
            }

            _cluster.DeleteSnapshot(longSnapshotId);
        }

        public IStorageSnapshot CreateProductionSnapshot(string volumeIdStr, string backupJobName)
        {
            // The explicit null check yields ArgumentNullException; without it, long.TryParse
            // returns false for null and the ArgumentException below would be thrown instead.
            if (null == volumeIdStr)
            {
                throw new ArgumentNullException(nameof(volumeIdStr));
            }

            if (!long.TryParse(volumeIdStr, out var longVolumeId))
            {
                throw new ArgumentException("The specified volumeIdStr is not a valid PelroTo volume");
            }

            return _cluster.CreateSnapshot(longVolumeId, SfUsage.SF_CYLENO_SNAPSHOT_PRODUCTION, backupJobName, null, null);
        }

        public void DeleteProductionSnapshot(string volumeIdStr, string snapshotIdStr)
        {
            if (!long.TryParse(snapshotIdStr, out var longSnapshotId))
            {
                throw new ArgumentException("The specified snapshotId is not a valid PelroTo snapshot");
            }

            var storageSnapshot = _cluster.GetSnapshot(longSnapshotId);

            // Stricter than DeleteVolumeSnapshot: manual snapshots are refused here as well as
            // backup ones.
            if (storageSnapshot.Usage != SfUsage.SF_CYLENO_SNAPSHOT_PRODUCTION)
            {
                throw new ArgumentException("The specified PelroTo snapshot is not a production snapshot");
            }

            _cluster.DeleteSnapshot(longSnapshotId);
        }

        public IEnumerable<IStorageSnapshot> GetProductionSnapshots(string volumeIdStr)
        {
            if (!long.TryParse(volumeIdStr, out var longVolumeId))
            {
                throw new ArgumentException("The specified volumeIdStr is not a valid PelroTo snapshot");
            }

            // ToArray materializes the filtered list at call time, whereas GetSnapshots returns a
            // deferred Where query.
            return _cluster.GetSnapshotsForVolume(longVolumeId)
                .Where(snap => snap.Usage == SfUsage.SF_CYLENO_SNAPSHOT_PRODUCTION).ToArray();
        }

        public void RunInternalTest()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Starts the clone and blocks in WaitForCloneComplete, then returns the finished volume so
        /// callers can read its Iqn, LunId and SCSIUniqueId.
        /// </summary>
        private SfStorageVolume _cloneLUNSnapshot(long snapshotId, long volumeId, SfUsage usage, bool readOnly)
        {
            _logger.Message("Creating a clone for snapshot [{0}].", snapshotId);
            var cloneHandle =
                _cluster.StartCloneFromSnapshot(volumeId, snapshotId, usage, readOnly);
            var clone = _cluster.WaitForCloneComplete(cloneHandle);
            _logger.Message("Finished creating clone [{0}] for snapshot [{1}].", clone.VolumeId, snapshotId);

            return clone;
        }

        // The usage and readonly flag select which clone is used; a read-only export reuses a clone created by a previous export.
        private IStorageiSCSISnapshotExport _exportLUNSnapshot(long snapshotId, long volumeId, IISCSIHost iscsiHost,
            SfUsage usage, bool readOnly)
        {
            var volumes = _cluster.GetVolumes();
            // The read-only condition in the match is fixed and does not follow the readOnly
            // argument, so only read-only clones are ever found for reuse.
            var clone = volumes.FirstOrDefault(v => v.Usage == usage
                                                    && v.SourceVol == volumeId
                                                    && v.SourceSnap == snapshotId
                                                    && v.Readonly);

            // With readOnly false, any match is ignored and a new clone is always made. Example: a
            // scan export of snapshot 42 on volume 7 finds nothing and clones; a second scan
            // export of 42/7 before any unexport takes the first branch and only unmasks.
            if (null != clone && readOnly)
            {
                _logger.Message("Exporting snapshot [{0}] using existing readonly clone [{1}].", snapshotId, clone.Name);
            }
            else
            {
                _logger.Message("No existing clone found for snapshot [{0}] or a read/write export is needed. Creating a new clone.", snapshotId);
                /* Clone the snapshot */
                clone = _cloneLUNSnapshot(snapshotId, volumeId, usage, readOnly);
                _logger.Message("Exporting snapshot [{0}] using newly created clone [{1}].", snapshotId, clone.VolumeId);
            }

            _logger.Message("Unmasking clone [{0}] to host [{1}]", clone.Id, iscsiHost.Name);
            // Unmasking runs on both the reuse path and the new-clone path, so a reused clone is
            // unmasked again for this host. The export then lists one entry per target address and
            // carries the clone's SCSIUniqueId.
            _cluster.UnmaskVolume(clone.LunId, iscsiHost.Name, iscsiHost.IQN);
            _logger.Message("Successfully unmasked clone [{0}] to host [{1}]", clone.Id, iscsiHost.Name);

            /* Export the clone */
            return new SfStorageIscsiSnapshotExport(
                _cluster.GetIscsiTargetAddresses().Select(ip => (IStorageiSCSIExport)new SfStorageIscsiExport(ip, clone.Iqn))
                    .ToArray(),
                clone.SCSIUniqueId);
        }

        // Only unexports read-only clone volumes made from exactly the given source volume and snapshot with the given usage. Any other volume is ignored.
        private void _unexportLUNSnapshot(long snapshotId, long lunId, IISCSIHost iscsiHost, SfUsage usage, bool deleteClone)
        {
            /* An existing clone that is exported as iSCSI target */
            var clone = _cluster.GetVolumes().FirstOrDefault(v => v.Usage == usage
                                                                  && v.SourceVol == lunId
                                                                  && v.SourceSnap == snapshotId && v.Readonly);

            // When no clone matches, nothing is masked or deleted; the call logs and returns
            // without error.
            if (null != clone)
            {
                // deleteClone true, used for scan exports, deletes the volume outright. false,
                // used for backup exports, masks it from the host IQN and keeps it for later
                // reuse.
                if (deleteClone)
                {
                    _logger.Message("Deleting export clone [{0}] of snapshot [{1}].", clone.Id, snapshotId);
                    /* Remove the clone */
                    _cluster.DeleteVolume(clone.LunId);
                    _logger.Message("Successfully deleted export clone [{0}] of snapshot [{1}].", clone.Id, snapshotId);
                }
                else
                {
                    _logger.Message("Masking export clone [{0}] of snapshot [{1}] from host IQN [{2}].", clone.Id, snapshotId, iscsiHost.IQN);
                    _cluster.MaskVolume(clone.LunId, iscsiHost.IQN);
                    _logger.Message("Successfully masked export clone [{0}] of snapshot [{1}] from host IQN [{2}].", clone.Id, snapshotId, iscsiHost.IQN);
                }
            }
            else
            {
                _logger.Message("No existing export clone found for snapshot [{0}]. Nothing to do.", snapshotId);
            }
        }
    }
}
