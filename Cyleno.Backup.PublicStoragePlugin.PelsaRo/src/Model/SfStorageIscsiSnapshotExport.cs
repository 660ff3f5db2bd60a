/*
 * Pairs the iSCSI exports through which a snapshot can be reached with its SCSI unique ID. Neither
 * value is checked, so nulls are stored as given.
 */
using Cyleno.Backup.PublicStoragePlugin.Interaction;

namespace Cyleno.Backup.PublicStoragePlugin.PelsaRo.Model
{
    public sealed class SfStorageIscsiSnapshotExport : IStorageiSCSISnapshotExport
    {
        public SfStorageIscsiSnapshotExport(IStorageiSCSIExport[] exports, string scsiUniqueId)
        {
            Exports = exports;
            SCSIUniqueId = scsiUniqueId;
        }
        
        public IStorageiSCSIExport[] Exports { get; }
        public string SCSIUniqueId { get; }
    }
}
