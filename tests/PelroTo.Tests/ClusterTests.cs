/*
 * Exercises the cluster-wide cmdlets in two groups. Reads compare what each cmdlet writes with the
 * state that the session's cluster was seeded with. Changes are made through a cmdlet and then
 * checked through the matching Get cmdlet or through the change cmdlet's own output. Every test
 * uses the connected session S from ModuleTest, so each starts from the same seeded state.
 * Comparisons are on text, so booleans appear as True or False and multi-object results are joined
 * with commas first.
 */
using Xunit;

namespace PelroTo.Tests
{
    /// <summary>Cluster reads: each writes what the cluster holds, with its values.</summary>
    public class ClusterReadTests : ModuleTest
    {
        /// <summary>
        /// Each row pairs a script with the text it must write. Indexers such as ['clusterName']
        /// show that some cmdlets write keyed collections rather than typed objects. The event row
        /// expects 3,2, so events in the asked ID range come out highest ID first.
        /// </summary>
        [Theory]
        [InlineData("(Get-SFClusterAdmin).Username -join ','", "admin,reporter")]
        [InlineData("(Get-SFClusterCapacity).UsedSpace", "1073741824")]
        [InlineData("(Get-SFClusterFullThreshold).Stage2AwareThreshold", "3")]
        [InlineData("(Get-SFClusterInfo).Name", "standin-cluster")]
        [InlineData("(Get-SFClusterMasterNodeID).NodeID", "1")]
        [InlineData("(Get-SFClusterPair).ClusterName", "remote-cluster")]
        [InlineData("(Get-SFClusterState).State -join ','", "Active,Active")]
        [InlineData("(Get-SFClusterStats).ReadOps", "1200")]
        [InlineData("(Get-SFClusterVersionInfo).ClusterVersion", "9.0.0.1")]
        [InlineData("(Get-SFCompleteStats)['clusterName']", "standin-cluster")]
        [InlineData("(Get-SFCurrentClusterAdmin).Username", "admin")]
        [InlineData("(Get-SFFibreChannelPortInfo).FibreChannelPortInfo['port0']['portState']", "Online")]
        [InlineData("(Get-SFFibreChannelSession).InitiatorWWPN", "21:00:00:00:00:00:00:01")]
        [InlineData("(Get-SFIscsiSession).VolumeID", "1")]
        [InlineData("(Get-SFLdapConfiguration).AuthType", "SearchAndBind")]
        [InlineData("(Get-SFLimits).VolumeCountMax", "4000")]
        [InlineData("(Get-SFLoginSessionInfo).Timeout", "00:30:00")]
        [InlineData("(Get-SFNtpInfo).Servers", "ntp1.example.test")]
        [InlineData("(Get-SFRawStats)['services']['block']['readOps']", "10")]
        [InlineData("(Get-SFRemoteLoggingHost).Host", "syslog.example.test")]
        [InlineData("(Get-SFSSLCertificate).Details['subject']", "CN=standin-cluster")]
        [InlineData("(Get-SFServices).ServiceType -join ','", "block,slice")]
        [InlineData("(Get-SFSnmpAcl).Networks.Community", "public")]
        [InlineData("(Get-SFSnmpInfo).Networks.Network", "10.0.0.0")]
        [InlineData("(Get-SFSnmpState).Enabled", "True")]
        [InlineData("(Get-SFSnmpTrapInfo).TrapRecipients.Host", "traps.example.test")]
        [InlineData("(Get-SFVirtualNetwork -VirtualNetworkTag 100).Name", "tenant-net")]
        [InlineData("Get-SFBootstrapConfig | % ClusterName", "standin-cluster")]
        [InlineData("(Get-SFClusterFault current).ClusterFaultID", "1")]
        [InlineData("(Get-SFEvent -StartEventID 2 -EndEventID 3).EventID -join ','", "3,2")]
        [InlineData("(Test-SFLdapAuthentication alice secret).UserDN", "uid=alice,ou=people,dc=example,dc=test")]
        [InlineData("(Test-SFSendSnmpTrap).Status", "complete")]
        public void GetCmdlet_WritesTheClusterValues(string script, string expected) =>
            Assert.Equal(expected, S.Text(script));
    }

    /// <summary>Cluster changes: each shows in what the matching Get returns.</summary>
    public class ClusterChangeTests : ModuleTest
    {
        /// <summary>
        /// The third positional value, priv, must land as the community and follow the seeded
        /// public entry, so the network is appended to the list rather than replacing it.
        /// </summary>
        [Fact]
        public void AddSFSnmpNetwork_AppendsTheNetwork() =>
            Assert.Equal("public,priv", S.Text("Add-SFSnmpNetwork rw 16 priv 10.2.0.0 -Confirm:$false | Out-Null; (Get-SFSnmpInfo).Networks.Community -join ','"));

        [Fact]
        public void AddSFSnmpTrapRecipient_AppendsTheRecipient()
        {
            // The recipient is appended to the seeded list, so the existing host comes first.
            Assert.Equal("traps.example.test,h2", S.Text("Add-SFSnmpTrapRecipient h2 pub 162 -Confirm:$false | Out-Null; (Get-SFSnmpTrapInfo).TrapRecipients.Host -join ','"));
            // Seeds a cluster whose trapRecipients is null, so the cmdlet must start a new list
            // because there is nothing to append to.
            using var none = new ModuleSession(state => state["snmpTrapInfo"]["trapRecipients"] = null);
            // Only h2 is expected, with no empty entry left from the null list.
            Assert.Equal("h2", none.Text("Add-SFSnmpTrapRecipient h2 pub 162 -Confirm:$false | Out-Null; (Get-SFSnmpTrapInfo).TrapRecipients.Host"));
        }

        /// <summary>
        /// Adding a USM user is expected to also turn SnmpV3Enabled to True.
        /// </summary>
        [Fact]
        public void AddSFSnmpUsmUser_AddsTheUserAndTurnsOnV3() =>
            Assert.Equal("bob True", S.Text("Add-SFSnmpUsmUser rwuser bob pass123456 phrase1234 priv -Confirm:$false | Out-Null; $i = Get-SFSnmpInfo; \"$($i.UsmUsers.Name) $($i.SnmpV3Enabled)\""));

        [Fact]
        public void EnableAndDisableSFEncryptionAtRest_ChangeTheClusterState()
        {
            // Both steps run on the same session, so the second assertion checks disabling right
            // after enabling.
            Assert.Equal("enabled", S.Text("Enable-SFEncryptionAtRest -Confirm:$false; (Get-SFClusterInfo).EncryptionAtRestState"));
            Assert.Equal("disabled", S.Text("Disable-SFEncryptionAtRest -Confirm:$false; (Get-SFClusterInfo).EncryptionAtRestState"));
        }

        [Fact]
        public void DisableSFSnmp_WritesTheDisabledState() =>
            Assert.Equal("False", S.Text("(Disable-SFSnmp -Confirm:$false).Enabled"));

        /// <summary>
        /// Removing the resolved faults is expected to leave fault 1, so FaultType decides which
        /// faults go.
        /// </summary>
        [Fact]
        public void RemoveSFClusterFault_ClearsTheResolvedFaults() =>
            Assert.Equal("1", S.Text("Remove-SFClusterFault -FaultType resolved -Confirm:$false | Out-Null; (Get-SFClusterFault).ClusterFaultID"));

        /// <summary>
        /// @(...) turns no result into an empty array, so Count reads 0 once the only pair is gone.
        /// </summary>
        [Fact]
        public void RemoveSFClusterPair_TakesThePairAway() =>
            Assert.Equal("0", S.Text("Remove-SFClusterPair 1 -Confirm:$false | Out-Null; @(Get-SFClusterPair).Count"));

        /// <summary>
        /// The certificate and key bind by position in that order.
        /// </summary>
        [Fact]
        public void SetSFSSLCertificate_StoresTheCertificate() =>
            Assert.Equal("CERT", S.Text("Set-SFSSLCertificate CERT KEY -Confirm:$false; (Get-SFSSLCertificate).Certificate"));

        /// <summary>
        /// Both given thresholds are expected to change in the one call.
        /// </summary>
        [Fact]
        public void SetSFClusterFullThreshold_ChangesTheThresholds() =>
            Assert.Equal("4 6", S.Text("Set-SFClusterFullThreshold -Stage2AwareThreshold 4 -MaxMetadataOverProvisionFactor 6 -Confirm:$false | Out-Null; $t = Get-SFClusterFullThreshold; \"$($t.Stage2AwareThreshold) $($t.MaxMetadataOverProvisionFactor)\""));

        [Fact]
        public void SetSFLoginSessionInfo_ChangesTheTimeoutAndRejectsABadTime()
        {
            // A time in HH:mm:ss binds and is written back as the Timeout.
            Assert.Equal("01:00:00", S.Text("(Set-SFLoginSessionInfo 01:00:00 -Confirm:$false).Timeout"));
            // 1:xx does not match HH:mm:ss, so the cmdlet stops with the quoted message.
            Assert.Contains("The argument is not in the format of HH:mm:ss.", S.Error("Set-SFLoginSessionInfo 1:xx -Confirm:$false"));
        }

        [Fact]
        public void SetSFNtpInfo_ChangesTheServers() =>
            Assert.Equal("ntp9.example.test", S.Text("Set-SFNtpInfo ntp9.example.test -Confirm:$false | Out-Null; (Get-SFNtpInfo).Servers"));

        /// <summary>
        /// The hashtable binds as a single host entry; the output is the stored host list, which
        /// must now hold only log2 on port 10514.
        /// </summary>
        [Fact]
        public void SetSFRemoteLoggingHost_ReplacesTheHosts() =>
            Assert.Equal("log2:10514", S.Text("Set-SFRemoteLoggingHost @{Host='log2'; Port=10514} -Confirm:$false | % { \"$($_.Host):$($_.Port)\" }"));

        /// <summary>
        /// The given networks replace the seeded ones, so only community c is left.
        /// </summary>
        [Fact]
        public void SetSFSnmpAcl_ReplacesTheNetworks() =>
            Assert.Equal("c", S.Text("Set-SFSnmpAcl -Networks @{Access='ro';Cidr=8;Community='c';Network='10.0.0.0'} -Confirm:$false | Out-Null; (Get-SFSnmpAcl).Networks.Community"));

        /// <summary>
        /// The flag is set through Set-SFSnmpInfo but read back through Get-SFSnmpState, so both
        /// cmdlets must see the same value.
        /// </summary>
        [Fact]
        public void SetSFSnmpInfo_ChangesTheFlags() =>
            Assert.Equal("True", S.Text("Set-SFSnmpInfo -SnmpV3Enabled $true -Enabled $true -Confirm:$false | Out-Null; (Get-SFSnmpState).SnmpV3Enabled"));

        /// <summary>
        /// The recipient list is replaced, leaving only t3, and the cluster-event traps flag is set
        /// in the same call.
        /// </summary>
        [Fact]
        public void SetSFSnmpTrapInfo_ReplacesTheRecipients() =>
            Assert.Equal("t3 True", S.Text("Set-SFSnmpTrapInfo @{Host='t3';Community='c';Port=162} -ClusterEventTrapsEnabled $true -Confirm:$false | Out-Null; $t = Get-SFSnmpTrapInfo; \"$($t.TrapRecipients.Host) $($t.ClusterEventTrapsEnabled)\""));

        /// <summary>
        /// The renamed network is written back as the cmdlet's output.
        /// </summary>
        [Fact]
        public void SetSFVirtualNetwork_RenamesTheNetwork() =>
            Assert.Equal("renamed", S.Text("(Set-SFVirtualNetwork -VirtualNetworkID 1 -Name renamed -Confirm:$false).Name"));

        /// <summary>
        /// The pairing result's ClusterPairID is used to find the new pair; with one pair seeded,
        /// the new pair is expected to be 2 with status Requested.
        /// </summary>
        [Fact]
        public void StartSFClusterPairing_AddsAPendingPair() =>
            Assert.Equal("2 Requested", S.Text("$k = Start-SFClusterPairing; $p = Get-SFClusterPair | ? ClusterPairID -eq $k.ClusterPairID; \"$($p.ClusterPairID) $($p.Status)\""));
    }
}
