/*
 * Covers the volume, snapshot, access-group, QoS, schedule and pair cmdlets. The read theory
 * compares one value from each Get cmdlet with the seeded state. Each change test runs a cmdlet
 * and reads the effect back, either through a Get cmdlet or through the change cmdlet's own
 * output. Every test has a fresh session, so seeded IDs such as volumes 1 to 3 and snapshots 1 to
 * 3 are the same in each.
 */
using Xunit;

namespace PelroTo.Tests
{
    /// <summary>Volume reads: each writes what the cluster holds, with its values.</summary>
    public class VolumeReadTests : ModuleTest
    {
        /// <summary>
        /// Get-SFLunAssignment takes its access group from the pipe, and Get-SFVolume takes an
        /// array of IDs by position, writing the volumes in that order.
        /// </summary>
        [Theory]
        [InlineData("(Get-SFBulkVolumeJob -VolumeID 1).Key", "a1b2c3")]
        [InlineData("(Get-SFDefaultQoS).MaxIOPS", "15000")]
        [InlineData("(Get-SFDeletedVolume -Name old*).VolumeID", "4")]
        [InlineData("(Get-SFGroupSnapshot -VolumeID 2).Name", "app-group")]
        [InlineData("(Get-SFVolumeAccessGroup 1 | Get-SFLunAssignment).LunAssignments.Lun", "0")]
        [InlineData("(Get-SFSchedule 2).ScheduleName", "weekly")]
        [InlineData("(Get-SFSnapshot 3).Name", "web01-group")]
        [InlineData("(Get-SFVolume 1,3).Name -join ','", "db01,log01")]
        [InlineData("(Get-SFVolumeAccessGroup 1).Initiators.Count", "2")]
        [InlineData("(Get-SFVolumePair).VolumePairs.RemoteVolumeID", "101")]
        public void GetCmdlet_WritesTheVolumeValues(string script, string expected) =>
            Assert.Equal(expected, S.Text(script));
    }

    /// <summary>Volume changes: each shows in what the matching Get returns.</summary>
    public class VolumeChangeTests : ModuleTest
    {
        /// <summary>
        /// Saving the current state before rolling volume 1 back to snapshot 1 creates snapshot 4,
        /// the next after the seeded three.
        /// </summary>
        [Fact]
        public void InvokeSFRollbackToSnapshot_SavesTheCurrentStateAsANewSnapshot() =>
            Assert.Equal("4 before 1", S.Text("$s = Invoke-SFRollbackToSnapshot 1 1 -SaveCurrentState $true -Name before -Confirm:$false; \"$($s.SnapshotID) $($s.Name) $($s.VolumeID)\""));

        [Fact]
        public void RemoveSFDeletedVolume_PurgesByPositionalID() =>
            Assert.Equal("0", S.Text("Remove-SFDeletedVolume 4 -Confirm:$false; @(Get-SFDeletedVolume).Count"));

        /// <summary>
        /// Removing group snapshot 1 is expected to take its member snapshots too, leaving only
        /// snapshot 1 and no groups.
        /// </summary>
        [Fact]
        public void RemoveSFGroupSnapshot_TakesTheGroupAndItsMembers() =>
            Assert.Equal("0 1", S.Text("Remove-SFGroupSnapshot 1 -Confirm:$false; \"$(@(Get-SFGroupSnapshot).Count) $((Get-SFSnapshot).SnapshotID)\""));

        [Fact]
        public void RemoveSFInitiatorFromVolumeAccessGroup_LeavesTheOthers() =>
            Assert.Equal("iqn.1998-01.com.example:host2", S.Text("(Remove-SFInitiatorFromVolumeAccessGroup 1 iqn.1998-01.com.example:host1 -Confirm:$false).Initiators"));

        [Fact]
        public void RemoveSFQoSPolicy_TakesThePolicyAway()
        {
            S.Run("Remove-SFQoSPolicy 2 -Confirm:$false");
            // A later Set on policy 2 gets the cluster's not-found error, which shows the policy
            // is gone.
            Assert.Contains("qosPolicyID 2 does not exist", S.Error("Set-SFQoSPolicy 2 -MaxIOPS 3000 -Confirm:$false"));
        }

        [Fact]
        public void RemoveSFSchedule_DeletesTheScheduleItWasGiven() =>
            Assert.Equal("1", S.Text("Remove-SFSchedule 2 -Confirm:$false | Out-Null; (Get-SFSchedule).ScheduleID"));

        /// <summary>
        /// The remove cmdlet writes the snapshots that are left, here 2 and 3.
        /// </summary>
        [Fact]
        public void RemoveSFSnapshot_WritesTheSnapshotsLeft() =>
            Assert.Equal("2,3", S.Text("(Remove-SFSnapshot 1 -Confirm:$false).SnapshotID -join ','"));

        /// <summary>
        /// Volume 3 joins the seeded deleted volume 4, and the list is expected in that order.
        /// </summary>
        [Fact]
        public void RemoveSFVolume_MovesItToTheDeletedVolumes() =>
            Assert.Equal("4,3", S.Text("Remove-SFVolume 3 -Confirm:$false; (Get-SFDeletedVolume).VolumeID -join ','"));

        [Fact]
        public void RemoveSFVolumeAccessGroup_TakesTheGroupAway() =>
            Assert.Equal("1", S.Text("Remove-SFVolumeAccessGroup 2 -Confirm:$false; (Get-SFVolumeAccessGroup).VolumeAccessGroupID"));

        /// <summary>
        /// Volume 1 was the group's only volume, so the written group's Volumes count is 0.
        /// </summary>
        [Fact]
        public void RemoveSFVolumeFromVolumeAccessGroup_WritesTheGroupWithoutIt() =>
            Assert.Equal("0", S.Text("(Remove-SFVolumeFromVolumeAccessGroup 1 1 -Confirm:$false).Volumes.Count"));

        /// <summary>
        /// The output names the unpaired volume, and @() makes the empty pair list count 0.
        /// </summary>
        [Fact]
        public void RemoveSFVolumePair_UnpairsTheVolume() =>
            Assert.Equal("1 0", S.Text("$r = Remove-SFVolumePair 1 -Confirm:$false; \"$($r.VolumeID) $(@(Get-SFVolumePair).Count)\""));

        [Fact]
        public void SetSFLunAssignment_WritesTheNewAssignments() =>
            Assert.Equal("7", S.Text("(Set-SFLunAssignment -VolumeAccessGroupID 1 -LunAssignment @{VolumeID=1;Lun=7} -Confirm:$false).LunAssignments.Lun"));

        /// <summary>
        /// MinIOPS is expected to stay 100 while MaxIOPS becomes 3000.
        /// </summary>
        [Fact]
        public void SetSFQoSPolicy_ChangesOnlyWhatIsGiven() =>
            Assert.Equal("100 3000 gold", S.Text("Set-SFQoSPolicy 1 -MaxIOPS 3000 -Confirm:$false | % { \"$($_.Qos.MinIOPS) $($_.Qos.MaxIOPS) $($_.Name)\" }"));

        [Fact]
        public void SetSFVolume_BindsByPositionAndSendsEveryValue()
        {
            // -GB scales by powers of 1000, so 10 becomes 10 × 1,000,000,000 = 10,000,000,000
            // bytes rather than a power of 1024.
            Assert.Equal("10000000000", S.Text("(Set-SFVolume 3 -TotalSize 10 -GB -Confirm:$false).TotalSize"));
            // MinIOPS and BurstTime are given together, and both must show in the written volume.
            Assert.Equal("200 30", S.Text("Set-SFVolume 2 -MinIOPS 200 -BurstTime 30 -Confirm:$false | % { \"$($_.Qos.MinIOPS) $($_.Qos.BurstTime)\" }"));
            // The create time is sent and read back in the same ISO 8601 form.
            Assert.Equal("2020-05-05T05:05:05Z", S.Text("Set-SFVolume 1 -SetCreateTime 2020-05-05T05:05:05Z -Confirm:$false | Out-Null; (Get-SFVolume 1).CreateTime"));
        }

        [Fact]
        public void SetSFVolumeAccessGroup_RenamesTheGroup() =>
            Assert.Equal("renamed", S.Text("(Set-SFVolumeAccessGroup 1 -Name renamed -Confirm:$false).Name"));

        /// <summary>
        /// PausedManual is read from the pair list in the written result.
        /// </summary>
        [Fact]
        public void SetSFVolumePair_PausesThePair() =>
            Assert.Equal("True", S.Text("(Set-SFVolumePair 1 -PausedManual $true -Confirm:$false).VolumePairs.PausedManual"));

        /// <summary>
        /// A restore from S3 is expected to start a bulk job of type write on volume 2.
        /// </summary>
        [Fact]
        public void StartSFVolumeRestore_StartsABulkWriteFromS3() =>
            Assert.Equal("write", S.Text("Start-SFVolumeRestore 2 native S3 -AccessKeyID a -SecretAccessKey b -Hostname h -Bucket bk -Confirm:$false | Out-Null; (Get-SFBulkVolumeJob -VolumeID 2).Type"));
    }
}
