using System;
using System.Linq;
using Cyleno.Backup.PublicStoragePlugin.Interaction;
using Xunit;

namespace PelroTo.Plugin.Tests
{
    /// <summary>Each job through IStoragePlugin.Connect against the cluster stand-in.</summary>
    public class PluginTests : PluginSession
    {
        [Fact]
        public void Info_DescribesThePluginWithItsImages()
        {
            Assert.Equal(Guid.Parse("1FC3A328-98D5-4460-9B42-C05B7D6487B9"), Plugin.Info.Id);
            Assert.Equal("GaldaLor Element", Plugin.Info.StorageTypeName);
            Assert.Equal(443, Plugin.Info.DefaultPluginPort);
            var images = Plugin.Info.Images;
            // Joining the five widths into one string checks every image and their order in a
            // single assert.
            Assert.Equal("64 16 16 16 16", string.Join(" ", new[] { images.PluginImage64, images.PluginImage16, images.StorageImage16, images.VolumeImage16, images.SnapshotImage16 }.Select(i => i.Width)));
        }

        [Fact]
        public void Connect_RefusesAWrongPassword() =>
            Assert.Equal("Unable to connect to the storage cluster using the specified address or credentials", Assert.Throws<ApplicationException>(() => Connect("wrong")).Message);

        [Fact]
        public void Storage_NameVersionAndProtocols()
        {
            Assert.Equal("standin-cluster", Client.GetStorageName());
            Assert.Equal("9.0.0.1", Client.GetStorageOsVersion());
            Assert.Equal(EStorageProtocols.iSCSI, Client.GetSupportedProtocols());
        }

        [Fact]
        public void VolumesLunsAndSnapshots_ComeFromTheCluster()
        {
            Assert.Equal("db01,web01,log01", string.Join(",", Client.GetVolumes().Select(v => v.Name)));
            Assert.Equal(5368709120UL, Client.GetVolume("2").Size);
            Assert.Equal("1", Client.GetLUNs("1").Single().Id);
            Assert.Equal(Volumes()[2].ScsiNAADeviceID, Client.GetLUN("3").SCSIUniqueId);
            Assert.Equal("1,2", string.Join(",", Client.GetSnapshots("1").Select(s => s.Id)));
            Assert.Equal("web01-group:2026-12-02 01:00:00Z", Client.GetSnapshot("3").Name);
            // Volume ids are strings that must parse as numbers; "abc" gives an ArgumentException.
            Assert.Throws<ArgumentException>(() => Client.GetVolume("abc"));
        }

        [Fact]
        public void IscsiTargetInfo_ListsThePortalsAndTheLunsAHostMayReach()
        {
            var info = Client.GetiSCSILUNsTargetInfo().Single();
            Assert.Equal("127.0.0.2,127.0.0.3", string.Join(",", info.ISCSITargetIPs));
            Assert.Equal("1,2,3", string.Join(",", info.LunIds));
            Assert.Equal(3, Client.GetLUNsThatMayBeAccessedByIScsiHost(Host).Length);
        }

        [Fact]
        public void ExportLUNSnapshot_UnmasksAReadOnlyCloneAndUnexportRemovesIt()
        {
            // Exporting snapshot 1 of LUN 1 makes a read-only clone named from the snapshot id and
            // puts it alone in a group named from the host.
            var export = Client.ExportLUNSnapshot("1", "1", Host);
            var clone = Volumes().Single(v => v.Name == "SF-CYLENO-CLONEOF-SNAP-1");
            Assert.Equal("readOnly", clone.Access);
            Assert.Equal(clone.ScsiNAADeviceID, export.SCSIUniqueId);
            Assert.Equal(clone.Iqn, export.Exports.First().IQN);
            Assert.Equal(new[] { clone.VolumeID }, Groups().Single(g => g.Name == "SF-CYLENO-backup01").Volumes);

            // A second export with the same arguments gives back the same device and adds no
            // second clone.
            Assert.Equal(export.SCSIUniqueId, Client.ExportLUNSnapshot("1", "1", Host).SCSIUniqueId);
            Assert.Single(Volumes(), v => v.Name == clone.Name);

            Client.UnexportLUNSnapshot("1", "1", Host);
            Assert.DoesNotContain(Volumes(), v => v.Name == clone.Name);
            // The clone must also be missing from the deleted-volumes list, so unexporting has to
            // purge it as well as delete it.
            Assert.Empty(Api.SendRequest<PelroTo.Element.Api.ListDeletedVolumesResult>("ListDeletedVolumes").Volumes.Where(v => v.Name == clone.Name));
            Assert.DoesNotContain(Groups(), g => g.Name.StartsWith("SF-CYLENO"));
        }

        [Fact]
        public void BackupLUNSnapshot_IsCreatedExportedUnexportedAndDeleted()
        {
            var snapshot = Client.CreateBackupLUNSnapshot(Client.GetLUN("2"), "job1");
            // The name carries the LUN id. Neither the snapshot nor any SF-CYLENO volume shows up
            // through the client's listings.
            Assert.StartsWith("SF-CYLENO-BACKUP-SNAPOF-2", snapshot.Name);
            Assert.DoesNotContain(Client.GetSnapshots("2"), s => s.Id == snapshot.Id);
            Assert.DoesNotContain(Client.GetVolumes(), v => v.Name.StartsWith("SF-CYLENO"));

            var exports = Client.ExportBackupLUNSnapshot(snapshot.Id, Host);
            Assert.Equal(0, exports.First().LUNNumber);
            Assert.Single(Groups(), g => g.Name == "SF-CYLENO-backup01");
            Client.UnexportBackupLUNSnapshot(snapshot.Id, Host);
            Assert.DoesNotContain(Groups(), g => g.Name.StartsWith("SF-CYLENO"));

            Client.DeleteBackupLUNSnapshot(snapshot.Id);
            Assert.DoesNotContain(Api.ListSnapshots().Snapshots, s => s.SnapshotID.ToString() == snapshot.Id);
            Assert.DoesNotContain(Volumes(), v => v.Name.StartsWith("SF-CYLENO"));
        }

        [Fact]
        public void RestoreLUNSnapshotClone_IsCreatedExportedUnexportedAndDeleted()
        {
            // The first argument is the snapshot id, as GetLunClone's SnapshotId of "3" shows.
            // Unlike an export clone, this clone is read-write.
            var clone = Client.CreateRestoreLUNSnapshotClone("3", "2");
            Assert.Equal("3", Client.GetLunClone(clone.Id).SnapshotId);
            Assert.Equal("readWrite", Volumes().Single(v => v.VolumeID.ToString() == clone.Id).Access);

            Assert.Equal("127.0.0.2", Client.ExportRestoreLUNSnapshotClone(clone.Id, (IISCSIHost)Host).First().IPAddress);
            Assert.Single(Groups(), g => g.Volumes.Contains(long.Parse(clone.Id)));
            Client.UnexportRestoreLUNSnapshotClone(clone.Id, (IISCSIHost)Host);
            Assert.DoesNotContain(Groups(), g => g.Volumes.Contains(long.Parse(clone.Id)));

            Client.DeleteRestoreLUNSnapshotClone(clone.Id);
            Assert.DoesNotContain(Volumes(), v => v.VolumeID.ToString() == clone.Id);
        }

        [Fact]
        public void VolumeSnapshot_IsValidatedCreatedAndDeleted()
        {
            Client.ValidateSnapshotName("1", "before-upgrade");
            // The description is stored as given, braces included.
            var snapshot = Client.CreateVolumeSnapshot("1", "before-upgrade", "manual {copy}");
            Assert.Equal("manual {copy}", snapshot.Description);
            Assert.Contains(Client.GetSnapshots("1"), s => s.Id == snapshot.Id);
            Client.DeleteVolumeSnapshot("1", snapshot.Id);
            Assert.DoesNotContain(Client.GetSnapshots("1"), s => s.Id == snapshot.Id);
        }

        [Fact]
        public void ProductionSnapshot_IsCreatedListedAndDeleted()
        {
            var snapshot = Client.CreateProductionSnapshot("3", "nightly-job");
            Assert.Equal(snapshot.Id, Client.GetProductionSnapshots("3").Single().Id);
            // Snapshot 1 belongs to volume 1, not volume 3, so deleting it through volume 3 is
            // refused.
            Assert.Throws<ArgumentException>(() => Client.DeleteVolumeSnapshot("3", "1") );
            Client.DeleteProductionSnapshot("3", snapshot.Id);
            Assert.Empty(Client.GetProductionSnapshots("3"));
        }

        [Fact]
        public void DeleteTempStorageInfrastructure_KeepsOnlyProductionAndManualSnapshots()
        {
            var production = Client.CreateProductionSnapshot("1", "job");
            var manual = Client.CreateVolumeSnapshot("1", "manual", null);
            var backup = Client.CreateBackupLUNSnapshot(Client.GetLUN("1"), "job");
            Client.ExportLUNSnapshot("1", "1", Host);
            Client.CreateRestoreLUNSnapshotClone("2", "1");

            // The cleanup removes the export clone, the restore clone, the backup snapshot and the
            // SF-CYLENO groups. Only volumes 1 to 3 remain, along with the production and manual
            // snapshots.
            Client.DeleteTempStorageInfrastructure();

            Assert.Equal("1,2,3", string.Join(",", Volumes().Select(v => v.VolumeID)));
            var left = Api.ListSnapshots().Snapshots.Select(s => s.SnapshotID.ToString()).ToList();
            Assert.Contains(production.Id, left);
            Assert.Contains(manual.Id, left);
            Assert.DoesNotContain(backup.Id, left);
            Assert.DoesNotContain(Groups(), g => g.Name.StartsWith("SF-CYLENO"));
        }
    }

    /// <summary>The rules the jobs rest on.</summary>
    public class PluginRuleTests : PluginSession
    {
        [Fact]
        public void ValidateSnapshotName_RejectsBlankLongAndOddNames()
        {
            // A blank name gives ArgumentNullException. Assert.Throws matches the exact type, so
            // plain ArgumentException would fail here.
            Assert.Throws<ArgumentNullException>(() => Client.ValidateSnapshotName("1", " "));
            // 65 characters is over the length limit.
            Assert.Throws<ArgumentException>(() => Client.ValidateSnapshotName("1", new string('a', 65)));
            Assert.Contains("alphanumeric", Assert.Throws<ArgumentException>(() => Client.ValidateSnapshotName("1", "a_b")).Message);
        }

        [Fact]
        public void GetLunClone_RefusesAVolumeThatIsNotARestoreClone() =>
            Assert.Throws<ApplicationException>(() => Client.GetLunClone("1"));

        [Fact]
        public void MaskVolume_LeavesAGroupThatHoldsOtherVolumes()
        {
            var clone = Client.CreateRestoreLUNSnapshotClone("1", "1");
            Client.ExportRestoreLUNSnapshotClone(clone.Id, (IISCSIHost)Host);
            var group = Groups().Single(g => g.Name == "SF-CYLENO-backup01");
            // Adding volume 3 to the export's group means unexporting the clone must take out only
            // the clone and keep the group with volume 3 in it.
            Api.AddVolumesToVolumeAccessGroup(group.VolumeAccessGroupID, new[] { 3L });
            Client.UnexportRestoreLUNSnapshotClone(clone.Id, (IISCSIHost)Host);
            Assert.Equal(new[] { 3L }, Groups().Single(g => g.Name == "SF-CYLENO-backup01").Volumes);
        }
    }
}
