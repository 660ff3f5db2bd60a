// Stand-in for the backup server's plug-in interfaces: the server is a host program that is not
// rebuilt here. Only the members the plug-in implements or calls.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Cyleno.Backup.PublicStoragePlugin.Interaction
{
    public enum EStorageProtocols { iSCSI }

    public enum EStoragePluginLogLevels { Debug }

    public interface IStoragePlugin
    {
        IStorageClient Connect(string hostName, int port, IStorageCredentials credentials, IStoragePluginLogger logger);
        void RunTest(IStorageClient client);
        IStoragePluginInfo Info { get; }
    }

    public interface IStoragePluginInfo
    {
        Guid Id { get; }
        string Name { get; }
        string Description { get; }
        Version PluginVersion { get; }
        IStorageUIImages Images { get; }
        string StorageTypeName { get; }
        int DefaultPluginPort { get; }
    }

    public interface IStorageUIImages
    {
        Image PluginImage64 { get; }
        Image PluginImage16 { get; }
        Image StorageImage16 { get; }
        Image VolumeImage16 { get; }
        Image SnapshotImage16 { get; }
    }

    public interface IStorageCredentials
    {
        string Username { get; }
        string Password { get; }
    }

    public interface IStoragePluginLogger
    {
        void Error(string text, params object[] args);
        void Exception(Exception ex, string text, params object[] args);
        void Message(string text, params object[] args);
        void Message(EStoragePluginLogLevels logLevels, string text, params object[] args);
        void Warning(string text, params object[] args);
    }

    public interface IISCSIHost
    {
        string Name { get; }
        string IQN { get; }
    }

    public interface IStorageVolume
    {
        string Name { get; }
        string Id { get; }
        ulong Size { get; }
    }

    public interface IStorageLUN
    {
        string Name { get; }
        string Id { get; }
        ulong Size { get; }
        string SCSIUniqueId { get; }
        string VolumeId { get; }
    }

    public interface IStorageSnapshot
    {
        string Name { get; }
        string Id { get; }
        string Description { get; }
        DateTime CreationTimeUtc { get; }
        string VolumeId { get; }
    }

    public interface IStorageLUNSnapshot
    {
        string Name { get; }
        string Id { get; }
        string SCSIUniqueId { get; }
        string LunId { get; }
    }

    public interface IStorageLUNClone
    {
        string Name { get; }
        string Id { get; }
        string SCSIUniqueId { get; }
        string LunId { get; }
        string SnapshotId { get; }
    }

    public interface IStorageiSCSIExport
    {
        int LUNNumber { get; }
        string IPAddress { get; }
        string IQN { get; }
    }

    public interface IStorageiSCSISnapshotExport
    {
        IStorageiSCSIExport[] Exports { get; }
        string SCSIUniqueId { get; }
    }

    public interface IISCSITargetLUNsInfo
    {
        string[] ISCSITargetIPs { get; }
        string[] LunIds { get; }
    }

    public interface IFibreChannelHost { }
    public interface INFSHost { }
    public interface IStorageFibreChannelExport { }
    public interface IStorageFibreChannelSnapshotExport { }
    public interface IStorageNFSShare { }
    public interface IStorageNFSShareSnapshot { }
    public interface IStorageNFSShareClone { }
    public interface IStorageNFSExport { }
    public interface IStorageNFSSnapshotExport { }
    public interface INFSTargetSharesInfo { }

    public interface IStorageClient : IDisposable
    {
        string GetStorageName();
        string GetStorageOsVersion();
        EStorageProtocols GetSupportedProtocols();
        IEnumerable<IStorageVolume> GetVolumes();
        IStorageVolume GetVolume(string volumeIdStr);
        IEnumerable<IStorageLUN> GetLUNs(string volumeIdStr);
        IStorageLUN GetLUN(string lunIdStr);
        IEnumerable<IStorageSnapshot> GetSnapshots(string volumeIdStr);
        IStorageSnapshot GetSnapshot(string snapshotIdStr);
        void DeleteTempStorageInfrastructure();
        IISCSITargetLUNsInfo[] GetiSCSILUNsTargetInfo();
        IStorageLUN[] GetLUNsThatMayBeAccessedByIScsiHost(IISCSIHost iscsiHost);
        IStorageLUN[] GetLUNsThatMayBeAccessedByFcHost(IFibreChannelHost fcHost);
        IStorageiSCSISnapshotExport ExportLUNSnapshot(string snapshotIdStr, string lunIdStr, IISCSIHost iscsiHost);
        IStorageFibreChannelSnapshotExport ExportLUNSnapshot(string snapshotId, string lunId, IFibreChannelHost fcHost, IEnumerable<int> occupiedLunNumbers);
        void UnexportLUNSnapshot(string snapshotIdStr, string lunIdStr, IISCSIHost iscsiHost);
        void UnexportLUNSnapshot(string snapshotId, string lunId, IFibreChannelHost fcHost);
        IStorageLUNSnapshot CreateBackupLUNSnapshot(IStorageLUN storageLun, string backupJobName);
        void DeleteBackupLUNSnapshot(string lunSnapshotId);
        IStorageiSCSIExport[] ExportBackupLUNSnapshot(string storageLunSnapshotId, IISCSIHost iscsiHost);
        IStorageFibreChannelExport[] ExportBackupLUNSnapshot(string storageLunSnapshotId, IFibreChannelHost fcHost, IEnumerable<int> occupiedLunNumbers);
        void UnexportBackupLUNSnapshot(string lunSnapshotId, IISCSIHost iscsiHost);
        void UnexportBackupLUNSnapshot(string lunSnapshotId, IFibreChannelHost fcHost);
        IStorageLUNClone CreateRestoreLUNSnapshotClone(string snapshotIdStr, string lunIdStr);
        IStorageLUNClone GetLunClone(string lunCloneIdStr);
        void DeleteRestoreLUNSnapshotClone(string lunCloneId);
        IStorageiSCSIExport[] ExportRestoreLUNSnapshotClone(string lunCloneId, IISCSIHost iscsiHost);
        IStorageFibreChannelExport[] ExportRestoreLUNSnapshotClone(string lunCloneId, IFibreChannelHost fcHost);
        void UnexportRestoreLUNSnapshotClone(string lunCloneId, IISCSIHost iscsiHost);
        void UnexportRestoreLUNSnapshotClone(string lunCloneId, IFibreChannelHost fcHost);
        IStorageSnapshot CreateVolumeSnapshot(string volumeIdStr, string snapshotName, string snapshotDescription);
        void ValidateSnapshotName(string volumeId, string snapshotName);
        void DeleteVolumeSnapshot(string volumeId, string snapshotIdStr);
        IStorageSnapshot CreateProductionSnapshot(string volumeIdStr, string backupJobName);
        void DeleteProductionSnapshot(string volumeIdStr, string snapshotIdStr);
        IEnumerable<IStorageSnapshot> GetProductionSnapshots(string volumeIdStr);
        IEnumerable<IStorageNFSShare> GetNFSShares(string volumeId);
        IStorageNFSShare GetNFSShare(string nfsShareId);
        INFSTargetSharesInfo[] GetNFSSharesTargetInfo();
        IStorageNFSSnapshotExport ExportNFSShareSnapshot(string snapshotId, string nfsShareId, INFSHost nfsHost);
        void UnexportNFSShareSnapshot(string snapshotId, string nfsShareId, INFSHost nfsHost);
        IStorageNFSShareSnapshot CreateBackupNFSShareSnapshot(IStorageNFSShare nfsShare, string backupJobName);
        void DeleteBackupNFSShareSnapshot(string nfsShareSnapshotId);
        IStorageNFSExport ExportBackupNFSShareSnapshot(string nfsShareSnapshotId, INFSHost nfsHost);
        void UnexportBackupNFSShareSnapshot(string nfsShareSnapshotId, INFSHost nfsHost);
        IStorageNFSShareClone CreateRestoreNFSShareClone(string snapshotId, string shareId);
        void DeleteRestoreNFSShareClone(string nfsShareCloneId);
        IStorageNFSExport ExportRestoreNFSShareClone(string nfsShareCloneId, INFSHost nfsHost);
        void UnexportRestoreNFSShareClone(string nfsShareCloneId, INFSHost nfsHost);
        IStorageNFSShareClone GetNfsShareClone(string nfsShareCloneId);
        void RunInternalTest();
    }
}
