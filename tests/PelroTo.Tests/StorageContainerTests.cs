/*
 * Covers the initiator and storage-container cmdlets, each on its own freshly seeded session.
 * Every change is followed in the same script by a Get that shows its effect.
 */
using Xunit;

namespace PelroTo.Tests
{
    public class StorageContainerTests : ModuleTest
    {
        [Fact]
        public void GetSFInitiator_FiltersById() =>
            Assert.Equal("host2", S.Text("(Get-SFInitiator -InitiatorID 2).Alias"));

        /// <summary>
        /// The new initiator must appear among group 2's initiators, so creating it with a group ID
        /// also links it to that group.
        /// </summary>
        [Fact]
        public void NewSFInitiator_StoresItInItsGroup() =>
            Assert.Equal("newi iqn.x:new", S.Text("$i = New-SFInitiator -Name iqn.x:new -Alias newi -VolumeAccessGroupID 2; \"$($i.Alias) $((Get-SFVolumeAccessGroup 2).Initiators)\""));

        [Fact]
        public void SetSFInitiator_ChangesTheAlias() =>
            Assert.Equal("changed", S.Text("Set-SFInitiator -InitiatorID 1 -Alias changed -Confirm:$false | Out-Null; (Get-SFInitiator -InitiatorID 1).Alias"));

        /// <summary>
        /// Removing initiator 2 leaves only initiator 1.
        /// </summary>
        [Fact]
        public void RemoveSFInitiator_TakesItAway() =>
            Assert.Equal("1", S.Text("Remove-SFInitiator -InitiatorID 2 -Confirm:$false; (Get-SFInitiator).InitiatorID"));

        [Fact]
        public void GetSFStorageContainer_WritesTheContainers() =>
            Assert.Equal("vvols1", S.Text("(Get-SFStorageContainer).Name"));

        /// <summary>
        /// Removing the only container leaves the Get with nothing, so Count reads 0.
        /// </summary>
        [Fact]
        public void RemoveSFStorageContainer_TakesItAway() =>
            Assert.Equal("0", S.Text("Remove-SFStorageContainer -StorageContainerID 5c3c4cbd-1b4e-4c38-8f38-2d0e1a8a0001 -Confirm:$false; (Get-SFStorageContainer).Count"));
    }
}
