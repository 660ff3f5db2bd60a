/*
 * Turns the Element API client into the cluster operations the backup plugin needs: listing
 * volumes, snapshots and access groups; creating and deleting snapshots; cloning volumes from
 * snapshots; unmasking and masking volumes for iSCSI initiators; and deleting volumes. Most
 * methods catch ApiServerException and rethrow an ApplicationException with a readable message.
 * Cloning takes two calls: StartCloneFromSnapshot returns an SfAsyncHandle whose state is the new
 * volume ID, and WaitForCloneComplete polls that handle and then reads the volume back.
 * Access-group changes and volume deletion run inside LockAndRun, under a named mutex built from
 * the cluster's unique ID, so callers using the same mutex name take turns. Cluster info, version
 * and mutex are each fetched or created once per instance, on first use.
 */
using PelroTo.Core.Exceptions;
using PelroTo.Element.Api;
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using Cyleno.Backup.PublicStoragePlugin.Interaction;

namespace Cyleno.Backup.PublicStoragePlugin.PelsaRo.Model
{
    public sealed class SfStorageCluster : ISfStorageCluster
    {
        /// <summary>
        /// Attribute key that stores the SfUsage value on every clone and snapshot this class
        /// creates.
        /// </summary>
        public const string UsageKey = "SF_CYLENO_USAGE";
        /// <summary>
        /// Clone names are this prefix plus the snapshot ID, so cloning snapshot 42 gives
        /// "SF-CYLENO-CLONEOF-SNAP-42".
        /// </summary>
        public const string ClonePrefix = "SF-CYLENO-CLONEOF-SNAP-";
        /// <summary>
        /// Access groups created in UnmaskVolume are named from this prefix; MaskVolume and
        /// DeleteVolume only delete whole groups whose names start with it.
        /// </summary>
        public const string VagPrefix = "SF-CYLENO";
        public const string SnapPrefixBackup = "SF-CYLENO-BACKUP-SNAPOF-";
        /// <summary>
        /// Production snapshot names also carry a UTC timestamp, so repeated snapshots of one
        /// volume get distinct names.
        /// </summary>
        public const string SnapPrefixProduction = "VP-";
        public const string SnapPrefixManual = "SF-CYLENO-MANUAL-SNAPOF-";
        public const string SourceVolKey = "SF_CYLENO_SOURCE_VOL";
        public const string SourceSnapKey = "SF_CYLENO_SOURCE_SNAP";
        public const string BackupJobKey = "SF_CYLENO_BACKUP_JOB";
        public const string DescriptionKey = "SF_CYLENO_DESCRIPTION";
        /// <summary>
        /// "HH" is the 24-hour clock, so 01:00 and 13:00 give different timestamp text.
        /// </summary>
        public const string TimestampFormat = "yyyyMMddHHmmssfff";
        /// <summary>
        /// Milliseconds to sleep between status checks in WaitForCloneComplete.
        /// </summary>
        public const int AsyncSleep = 5000;
        public const int MaxSnapnameLength = 64;

        private readonly IPelroToElement _api;
        private readonly IStoragePluginLogger _logger;
        /// <summary>
        /// Cluster info is read once, on first use of Name, GetIscsiTargetAddresses or the mutex.
        /// </summary>
        private readonly Lazy<ClusterInfo> _info;
        private readonly Lazy<string> _version;
        /// <summary>
        /// The mutex name needs the cluster's unique ID, so creating it also triggers the
        /// cluster-info call.
        /// </summary>
        private readonly Lazy<Mutex> _mutex;


        public SfStorageCluster(IPelroToElement api, IStoragePluginLogger logger)
        {
            _api = api ?? throw new ArgumentNullException(nameof(api));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // Wire up the log of the API calls to our logger...
            if (api is PelroToElement sfApi)
            {
                // Only the concrete client exposes these events; any other IPelroToElement
                // implementation runs without request and response logging.
                sfApi.OnRequest += ElementApi_OnRequest;
                sfApi.OnResponse += ElementApi_OnResponse;
            }
            
            // Lazy init things that return mostly static values...
            _info = new Lazy<ClusterInfo>(() => _api.GetClusterInfo().ClusterInfo);
            _version = new Lazy<string>(() => _api.GetClusterVersionInfo().ClusterVersion);
            // Created unowned; LockAndRun takes and releases it around each guarded action.
            _mutex = new Lazy<Mutex>(() =>new Mutex(false, "GaldaLor_PelroTo_" + _info.Value.UniqueID));
        }

        /// <summary>
        /// Raw API traffic goes to the log at Debug level only.
        /// </summary>
        private void ElementApi_OnResponse(string content) => _logger.Message(EStoragePluginLogLevels.Debug, "PelroTo SDK Response: {0}", content);
        private void ElementApi_OnRequest(string content) => _logger.Message(EStoragePluginLogLevels.Debug, "PelroTo SDK Request: {0}", content);

        /// <summary>
        /// The first read calls GetClusterInfo; later reads reuse the cached result.
        /// </summary>
        public string Name => _info.Value.Name;

        public string Version => _version.Value;

        public string[] GetIscsiTargetAddresses()
        {
            
            // Each virtual network can have its own storage virtual IP, and these are offered as
            // targets alongside the cluster's.
            var vnets = _api.ListVirtualNetworks().VirtualNetworks;
            return new[] { _info.Value.Svip }.Union(vnets.Select(vnet => vnet.Svip)).ToArray();
        }

        public SfStorageVolume[] GetVolumes()
        {
            // Virtual volumes are left out; an empty cluster gives an empty array.
            return _api.ListActiveVolumes(includeVirtualVolumes: false).Volumes
                .Select(v => new SfStorageVolume(v)).ToArray();
        }

        public SfStorageVolume GetVolume(long volumeId)
        {
            // GaldaLor's SDK catches "VolumeIDDoesNotExistException" and throws an "ApiServerException".
            // Throwing a nasty error to our users that is the least informative it could possibly be.
            // Instead, we are doing it ourselves so we can show the user a readable error message.
            var volume = _api.ListActiveVolumes(volumeId, 1, false).Volumes.Select(v => new SfStorageVolume(v)).SingleOrDefault();
            // The listing is asked for one volume starting at the requested ID, but the volume it
            // returns is not assumed to match. The returned volume's LunId must equal volumeId,
            // and an empty result fails the same way.
            if (volume == null || volume.LunId != volumeId )
                throw new ApplicationException($"Getting volume [{volumeId}] failed: The specified PelroTo volume ID does not exist");
            else
                return volume;
            
        }

        public SfStorageSnapshot[] GetSnapshotsForVolume(long volumeId)
        {
            try
            {
                // A volume with no snapshots gives an empty array; only ApiServerException is
                // translated.
                return _api.ListSnapshots(volumeId)
                    .Snapshots.Select(s => new SfStorageSnapshot(s)).ToArray();

            }
            catch (ApiServerException ex)
            {
                throw new ApplicationException($"Getting snapshots for volume [{volumeId}] failed: {ex.Message}");
            }
        }

        public SfStorageSnapshot GetSnapshot(long snapshotId)
        {
            try
            {
                // Single throws InvalidOperationException when no snapshot or more than one comes
                // back, and that exception is not wrapped.
                return _api.ListSnapshots(snapshotID: snapshotId)
                    .Snapshots.Select(s => new SfStorageSnapshot(s)).Single();
            }
            catch (ApiServerException ex)
            {
                throw new ApplicationException($"Getting snapshot [{snapshotId}] failed: {ex.Message}");
            }
        }

        public SfVolumeAccessGroup[] GetVolumeAccessGroups()
        {
            return _api.ListVolumeAccessGroups()
                        .VolumeAccessGroups.Select(vag => new SfVolumeAccessGroup(vag)).ToArray();
        }

        public SfAsyncHandle<long> StartCloneFromSnapshot(long volumeId, long snapshotId, SfUsage usage, bool isReadOnly)
        {
            // Every clone of the same snapshot gets the same name.
            var cloneName = $"{ClonePrefix}{snapshotId}";
            // The usage, source volume and source snapshot are stored on the clone so it can be
            // identified later.
            var attribs = new Hashtable()
            {
                {UsageKey, usage},
                {SourceVolKey, volumeId},
                {SourceSnapKey, snapshotId}
            };
            
            // The Element access-mode strings; the clone is created read-only or read-write
            // according to the caller.
            var readOnlyMode = isReadOnly ? "readOnly" : "readWrite";
            try
            {
                _logger.Message($"Starting clone creation of volume [{volumeId}] from snapshot [{snapshotId}]");
                var result = _api.CloneVolume(volumeId, cloneName, snapshotID: snapshotId, attributes: attribs, access:readOnlyMode);
                // The new volume ID is known at once, though the clone is not usable until the
                // async job completes.
                var newVolumeId = result.VolumeID;
                var asyncHandle = result.AsyncHandle;
                _logger.Message($"Creation of clone [{newVolumeId}] started using async handle [{asyncHandle}]");
                // Pass this handle to WaitForCloneComplete, which uses its State as the volume ID
                // to return.
                return new SfAsyncHandle<long>(asyncHandle, newVolumeId);
            }
            catch (ApiServerException ex)
            {
                throw new ApplicationException($"Starting clone creation of volume [{volumeId}] from snapshot [{snapshotId}] failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Polls GetAsyncResult until the status leaves "running", sleeping AsyncSleep ms between
        /// checks. There is no overall timeout, so a job that keeps running blocks the caller
        /// indefinitely. Success needs both the status "complete" and a result message containing
        /// "Clone complete".
        /// </summary>
        public SfStorageVolume WaitForCloneComplete(SfAsyncHandle<long> asyncHandle)
        {
            if (asyncHandle == null) throw new ArgumentNullException(nameof(asyncHandle));

            var handle = asyncHandle.Handle;
            var volumeId = asyncHandle.State;
            try
            {
                bool isRunning;
                do
                {
                    _logger.Message($"Checking status of clone creation on async handle [{handle}]");
                    var result = _api.GetAsyncResult(handle);
                    // A missing status becomes null, and null fails the "complete" check below.
                    var status = result["status"]?.ToString();
                    // If the reply has no "result" table or no message, message is null and the
                    // clone is reported as not completed.
                    var message = ((Hashtable)result["result"])?["message"]?.ToString();
                    isRunning = string.Equals(status, "running");

                    if (isRunning)
                    {
                        _logger.Message($"Clone creation on async handle [{handle}] is still running. Sleeping for {AsyncSleep}ms");
                        Thread.Sleep(AsyncSleep);
                    }
                    else
                    {
                        // Any status other than "running" or "complete" ends polling with an
                        // error.
                        if (!string.Equals(status, "complete"))
                            throw new ApplicationException($"Invalid status: [{status}] returned by GetAsyncResult().");

                        if (message == null)
                            throw new ApplicationException($"Creation of clone [{volumeId}] did not complete");

                        // A "complete" status with another message counts as a failure, and that
                        // message is put in the error.
                        if (!message.Contains("Clone complete"))
                            throw new ApplicationException($"Creation of clone [{volumeId}] failed: {message}");

                        _logger.Message($"Creation of clone [{volumeId}] completed successfully");
                    }
                } while (isRunning);

                // Re-reads the clone through GetVolume, which throws a readable
                // ApplicationException if the volume cannot be found.
                return GetVolume(volumeId);
            }
            catch (ApiServerException ex)
            {
                throw new ApplicationException($"Wait for clone to complete failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Blank or whitespace hostname or IQN is rejected before any API call.
        /// </summary>
        public void UnmaskVolume(long volumeId, string hostname, string iqn)
        {
            if (string.IsNullOrWhiteSpace(hostname)) throw new ArgumentNullException(nameof(hostname));
            if (string.IsNullOrWhiteSpace(iqn)) throw new ArgumentNullException(nameof(iqn));

            try
            {
                // The lookup and the change run under the mutex, so two callers cannot both find
                // no group and both create one for the same initiator.
                LockAndRun(() =>
                {
                    _logger.Message($"Looking for an existing volume access group for host [{hostname}] containing initiator [{iqn}]");
                    // The first group holding the initiator is used, whatever its name; initiators
                    // are compared case-insensitively.
                    var volumeAccessGroup = GetVolumeAccessGroups()
                    .FirstOrDefault(vag => vag.Initiators.Contains(iqn, StringComparer.InvariantCultureIgnoreCase));

                    if (volumeAccessGroup == null)
                    {
                        // The name is passed through SfUtility.Normalize before it is sent to the
                        // cluster.
                        var vagName = SfUtility.Normalize($"{VagPrefix}-{hostname}");
                        _logger.Message($"No volume access group found for host [{hostname}], creating a new volume access group");
                        // One call creates the group with this initiator and volume already in it.
                        var createdVag = _api.CreateVolumeAccessGroup(vagName, new[] { iqn }, new long[] { volumeId }).VolumeAccessGroup;
                        _logger.Message($"Created volume access group [{createdVag.VolumeAccessGroupID}] for host [{hostname}]");
                    }
                    else if (!volumeAccessGroup.Volumes.Contains(volumeId))
                    {
                        _logger.Message($"Adding volume [{volumeId}] to existing volume access group [{volumeAccessGroup.Id}] for host [{hostname}]");
                        _api.AddVolumesToVolumeAccessGroup(volumeAccessGroup.Id, new[] { volumeId });
                        _logger.Message($"Volume [{volumeId}] successfully added to existing volume access group [{volumeAccessGroup.Id}] for host [{hostname}]");
                    }
                    else
                    {
                        // The volume is already visible to this initiator, so no API call is made.
                        _logger.Message($"Volume [{volumeId}] is already unmasked to host [{hostname}] using volume access group [{volumeAccessGroup.Id}]. No action is required");
                    }
                });
            }
            catch (ApiServerException ex)
            {
                throw new ApplicationException($"Unmask of volume [{volumeId}] to hostname [{hostname}] and IQN [{iqn}] failed: {ex.Message}");
            }
        }

        public void MaskVolume(long volumeId, string iqn)
        {
            if (string.IsNullOrWhiteSpace(iqn)) throw new ArgumentNullException(nameof(iqn));

            try
            {
                LockAndRun(() =>
                {
                    _logger.Message($"Looking for an existing volume access group containing initiator [{iqn}] and volume [{volumeId}]");
                    // Only a group holding both this initiator and this volume counts; if none
                    // exists, the volume is treated as already masked.
                    var volumeAccessGroup = GetVolumeAccessGroups()
                        .FirstOrDefault(vag => vag.Initiators.Contains(iqn, StringComparer.InvariantCultureIgnoreCase) && vag.Volumes.Contains(volumeId));

                    if (volumeAccessGroup != null)
                    {
                        // A group shared by more than one initiator is left unchanged and only a
                        // warning is logged, so the volume stays visible to every initiator in it.
                        if (volumeAccessGroup.Initiators.Length > 1)
                        {
                            _logger.Warning($"Multiple IQNs were found in volume access group [{volumeAccessGroup.Name}]. Unable to mask the volume[{volumeId}] because it may be in use by other hosts.");
                        }
                        else if (volumeAccessGroup.Name.StartsWith(VagPrefix) && volumeAccessGroup.Volumes.Length == 1)
                        {
                            // A plugin-named group holding only this volume would be left empty,
                            // so the whole group is deleted. For example, a group of one initiator
                            // with volumes [7] is deleted, while one with volumes [7, 9] only
                            // loses volume 7.
                            _logger.Message($"Removing volume access group [{volumeAccessGroup.Name}] because it is no longer needed");
                            _api.DeleteVolumeAccessGroup(volumeAccessGroup.Id);
                        }
                        else
                        {
                            _logger.Message($"Removing volume [{volumeId}] from volume access group [{volumeAccessGroup.Name}]");
                            // Used for groups without the prefix, or for groups that still hold
                            // other volumes.
                            _api.RemoveVolumesFromVolumeAccessGroup(volumeAccessGroup.Id, new[] { volumeId });
                            _logger.Message($"Volume [{volumeId}] was successfully removed from volume access group [{volumeAccessGroup.Name}]");
                        }
                    }
                    else
                    {
                        _logger.Message($"Volume [{volumeId}] is not currently unmasked to initiator [{iqn}] through any volume access group. No action is required");
                    }
                });
            }
            catch (ApiServerException ex)
            {
                throw new ApplicationException($"Masking of volume [{volumeId}] from IQN [{iqn}] failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Deletes and then purges the volume, then removes every plugin-named access group left
        /// with zero volumes. Group-deletion failures in that cleanup are only logged.
        /// </summary>
        public void DeleteVolume(long volumeId)
        {
            // Unlike most methods here, API errors other than permission denied propagate as the
            // original ApiServerException.
            try
            {
                LockAndRun(() =>
                {
                    _logger.Message($"Deleting volume [{volumeId}]");
                    _api.DeleteVolume(volumeId);
                    // Purging right after deletion removes the volume at once rather than leaving
                    // it in the deleted state.
                    _api.PurgeDeletedVolume(volumeId);
                    _logger.Message($"Volume [{volumeId}] was successfully deleted");

                    // Clean up any dangling VAGs
                    _logger.Message($"Cleaning up any volume access groups no longer needed");
                    // Scans all groups, so it also removes empty plugin-named groups left by
                    // earlier operations, not just ones that held this volume.
                    foreach (var vagToPurge in GetVolumeAccessGroups().Where(vag => vag.Name.StartsWith(VagPrefix) && vag.Volumes.Length == 0))
                    {
                        _logger.Message($"Removing volume access group [{vagToPurge.Name}] because it is no longer needed");
                        DeleteVolumeAccessGroup(vagToPurge.Id);
                    }
                });

            }
            catch (ApiServerException ex)
            {
                // HACK: VRO-3142 - returns cryptic error message from GaldaLor when deleting a volume that VSS is keeping
                // hang on to. Replacing with something useful to the customer
                if (ex.Name.Equals("xPermissionDenied"))
                    throw new ApplicationException($"Deleting of volume [{volumeId}] failed: Permission denied");
                else
                    throw;
            }
        }

        /// <summary>
        /// Maps the usage to a name prefix and builds a name when none is given. The usage, and the
        /// backup job and description when they are not blank, are stored as snapshot attributes.
        /// </summary>
        public SfStorageSnapshot CreateSnapshot(long volumeId, SfUsage usage, string backupJobName = null, string name = null, string description = null)
        {
            string namePrefix;
            switch (usage)
            {
                case SfUsage.SF_CYLENO_SNAPSHOT_BACKUP:
                    namePrefix = SnapPrefixBackup;
                    break;
                case SfUsage.SF_CYLENO_SNAPSHOT_MANUAL:
                    namePrefix = SnapPrefixManual;
                    break;
                case SfUsage.SF_CYLENO_SNAPSHOT_PRODUCTION:
                    namePrefix = SnapPrefixProduction;
                    break;
                default:
                    // Any other usage value is rejected before any API call.
                    throw new ArgumentException("An unsupported value was provided for the usage parameter");
            }

            // A given name is used as it is, without a prefix. Otherwise volume 12 gets
            // "SF-CYLENO-BACKUP-SNAPOF-12" for backups, "SF-CYLENO-MANUAL-SNAPOF-12" for manual
            // snapshots, or "VP-" plus the 17-digit timestamp plus "-12" for production snapshots.
            if (string.IsNullOrWhiteSpace(name))
            {
                if (usage == SfUsage.SF_CYLENO_SNAPSHOT_PRODUCTION)
                {
                    var timestamp = DateTime.UtcNow.ToString(TimestampFormat);
                    name = $"{namePrefix}{timestamp}-{volumeId}";
                }
                else
                {
                    // Backup and manual names carry only the volume ID, so repeated snapshots of
                    // one volume share a name.
                    name = $"{namePrefix}{volumeId}";
                }
            }
            _logger.Message($"Using snapshot name [{name}] for snapshot creation");

            // Usage is always recorded; job name and description are added only when not blank.
            var attribs = new Hashtable
            {
                {UsageKey, usage}
            };
            if (!string.IsNullOrWhiteSpace(backupJobName))
            {
                attribs[BackupJobKey] = backupJobName;
                _logger.Message($"Using backup job name [{backupJobName}] for snapshot creation");
            }
            if (!string.IsNullOrWhiteSpace(description))
            {
                attribs[DescriptionKey] = description;
                _logger.Message($"Using description [{description}] for snapshot creation");
            }

            _logger.Message($"Creating snapshot of volume [{volumeId}] with usage [{usage}]");
            try
            {
                var result = _api.CreateSnapshot(volumeId, name: name, attributes:attribs);
                _logger.Message($"Successfully created snapshot [{result.SnapshotID}] of volume [{volumeId}]");
                // Built from the snapshot object in the create response, without a separate
                // lookup.
                return new SfStorageSnapshot(result.Snapshot);
            }
            catch (ApiServerException ex)
            {
                throw new ApplicationException($"Create snapshot of volume [{volumeId}] failed: {ex.Message}");
            }
        }

        public void DeleteSnapshot(long snapshotId)
        {
            try
            {
                _logger.Message($"Deleting snapshot [{snapshotId}]");
                _api.DeleteSnapshot(snapshotId);
                _logger.Message($"Snapshot [{snapshotId}] successfully deleted.");
            }
            catch (ApiServerException ex)
            {
                throw new ApplicationException($"Delete snapshot [{snapshotId}] failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Failures are only logged; cleanup steps that call this carry on even if a group cannot be
        /// removed.
        /// </summary>
        public void DeleteVolumeAccessGroup(long volumeAccessGroupId)
        {
            try
            {
                _logger.Message($"Deleting volume access group [{volumeAccessGroupId}]");
                _api.DeleteVolumeAccessGroup(volumeAccessGroupId);
                _logger.Message($"Volume access group [{volumeAccessGroupId}] successfully deleted.");
            }
            catch (ApiServerException ex)
            {
                _logger.Warning($"Delete volume access group [{volumeAccessGroupId}] failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Lists every snapshot on the cluster; API errors here propagate unwrapped.
        /// </summary>
        public SfStorageSnapshot[] GetAllSnapshots()
        {
            return _api.ListSnapshots()
               .Snapshots.Select(s => new SfStorageSnapshot(s)).ToArray();
        }

        /// <summary>
        /// Blocks with no timeout until the named mutex is free, runs the action, and releases the
        /// mutex in finally. Exceptions from the action propagate after the release.
        /// </summary>
        private void LockAndRun(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            try
            {
                // There shouldn't be anything nasty lingering around if the Mutex gets abandoned, so let actions
                // continue
                _mutex.Value.WaitOne();
                action();
            }
            catch (AbandonedMutexException)
            {
                _logger.Warning("An executing thread was terminated unexpectedly. Some manual cleanup of orphaned volumes or volume access groups my be required");
                // WaitOne throws this exception only after it has taken ownership of the abandoned
                // mutex, and before the action has run, so the action is run here once instead.
                action();
            }
            finally
            {
                // Releases the ownership taken by WaitOne; the action runs synchronously, so this
                // happens on the thread that took it.
                _mutex.Value.ReleaseMutex();
            }
        }
    }
}
