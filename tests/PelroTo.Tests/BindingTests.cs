/*
 * Checks that cmdlets bind values given by position or piped in as they declare, and that results
 * come out as separate pipeline objects. Each test runs scripts through S, which ModuleTest makes
 * for each test instance, and compares the text they write. Every session connects to its own
 * freshly seeded cluster, so one test's changes never reach another.
 */
using Xunit;

namespace PelroTo.Tests
{
    /// <summary>
    /// Values given by position or piped in bind as the cmdlets declare, and each result is its
    /// own pipeline object.
    /// </summary>
    public class BindingTests : ModuleTest
    {
        [Fact]
        public void PositionalValues_BindToTheDefaultSet()
        {
            // @(...) makes the Count 0 rather than empty text when ID 9 matches nothing; the
            // second part shows that a lone 1 binds by position as the network ID.
            Assert.Equal("0 tenant-net", S.Text("\"$(@(Get-SFVirtualNetwork 9).Count) $((Get-SFVirtualNetwork 1).Name)\""));
            Assert.Equal("host2", S.Text("(Get-SFInitiator 2).Alias"));
            // Only MaxMetadataOverProvisionFactor is given, so the expected 3 shows that
            // Stage2AwareThreshold kept its earlier value while the factor became 7.
            Assert.Equal("3 7", S.Text("Set-SFClusterFullThreshold -MaxMetadataOverProvisionFactor 7 -Confirm:$false | Out-Null; $t = Get-SFClusterFullThreshold; \"$($t.Stage2AwareThreshold) $($t.MaxMetadataOverProvisionFactor)\""));
            // The word current binds by position as the fault type, and only fault 2 is expected
            // to be left.
            Assert.Equal("2", S.Text("Remove-SFClusterFault current -Confirm:$false | Out-Null; (Get-SFClusterFault).ClusterFaultID"));
        }

        [Fact]
        public void PipedValues_BindOnlyToTheItemsID()
        {
            // Each piped string binds as a Username, giving one account per item; Join-String
            // needs one output object per account to yield both names.
            Assert.Equal("alpha,beta", S.Text("'alpha','beta' | New-SFAccount -Confirm:$false | % Username | Join-String -Separator ','"));
            // The piped 1 binds only to the account ID, so the username tenant1 is expected to
            // stay while Status becomes locked.
            Assert.Equal("tenant1 locked", S.Text("1 | Set-SFAccount -Status locked -Confirm:$false | Out-Null; $a = Get-SFAccount 1; \"$($a.Username) $($a.Status)\""));
            Assert.Equal("1", S.Text("1 | Remove-SFGroupSnapshot -Confirm:$false; (Get-SFSnapshot).SnapshotID"));
            Assert.Equal("2 Volume created", S.Text("2 | Get-SFEvent | % { \"$($_.EventID) $($_.Message)\" }"));
            Assert.Equal("renamed 255.255.255.0 127.0.0.3", S.Text("1 | Set-SFVirtualNetwork -Name renamed -Confirm:$false | Out-Null; $n = Get-SFVirtualNetwork 1; \"$($n.Name) $($n.Netmask) $($n.Svip)\""));
            // A piped username must not fill Password, so the mandatory parameter is reported as
            // missing.
            Assert.Contains("missing mandatory parameters: Password", S.Error("'alice' | Test-SFLdapAuthentication"));
        }

        /// <summary>
        /// Each script pipes two IDs, and the appended -join must give 1,2. That holds only if
        /// every piped item writes its own read-back object, in input order, carrying its own ID.
        /// </summary>
        [Theory]
        [InlineData("(1,2 | Set-SFAccount -Status locked -Confirm:$false).AccountID")]
        [InlineData("(1,2 | Set-SFVolumeAccessGroup -Attributes @{a=1} -Confirm:$false).VolumeAccessGroupID")]
        [InlineData("(1,2 | Remove-SFInitiatorFromVolumeAccessGroup -Initiators iqn.1998-01.com.example:host1 -Confirm:$false).VolumeAccessGroupID")]
        [InlineData("(1,2 | Remove-SFVolumeFromVolumeAccessGroup -VolumeID 3 -Confirm:$false).VolumeAccessGroupID")]
        [InlineData("(1,2 | Set-SFLunAssignment -LunAssignment @{VolumeID=3;Lun=7} -Confirm:$false).VolumeAccessGroupID")]
        public void PipedIDs_AreEachReadBack(string script) =>
            Assert.Equal("1,2", S.Text(script + " -join ','"));

        [Fact]
        public void Results_AreEachTheirOwnObject()
        {
            // A Count of 2 for each shows that lists are unrolled into separate objects, which
            // also lets Where-Object pick initiator 2 by its property.
            Assert.Equal("2 2 host2", S.Text("\"$(@(Get-SFServices).Count) $(@(Get-SFInitiator).Count) $((Get-SFInitiator | ? InitiatorID -eq 2).Alias)\""));
            // Where-Object reads the nested Qos of each written object, so the output must be the
            // updated policy itself.
            Assert.Equal("gold", S.Text("Set-SFQoSPolicy 1 -MaxIOPS 3000 -Confirm:$false | ? { $_.Qos.MaxIOPS -eq 3000 } | % Name"));
        }
    }
}
