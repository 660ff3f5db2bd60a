/*
 * Covers what every cmdlet rests on: connecting, the check each cmdlet makes on its connections
 * before sending, and how requests and errors pass between cmdlets and the cluster. Each test
 * builds its own ModuleSession, some left unconnected or seeded with a changed state, to reach the
 * case it checks.
 */
using Xunit;

namespace PelroTo.Tests
{
    /// <summary>The start and the rules every cmdlet rests on.</summary>
    public class CoreTests
    {
        [Fact]
        public void ConnectSFCluster_WritesTheConnectionAndRefusesAWrongPassword()
        {
            using var s = new ModuleSession(connect: false);
            // Connecting writes the connection object, holding the cluster name, API version 9 and
            // the Cluster endpoint kind.
            Assert.Equal("standin-cluster 9 Cluster", s.Text(ModuleSession.Connect("127.0.0.1", s.Port) + " | % { \"$($_.Name) $($_.ApiVersion) $($_.EndPoint)\" }"));
            // The same port with a wrong password makes the cluster refuse, and the refusal
            // reaches the caller as an error.
            Assert.Contains("refused the credentials", s.Error(ModuleSession.Connect("127.0.0.1", s.Port, "wrong")));
        }

        [Fact]
        public void CheckConnection_StopsWithoutAConnection()
        {
            using var s = new ModuleSession(connect: false);
            Assert.Contains("Run Connect-SFCluster first", s.Error("Get-SFClusterInfo"));
        }

        [Fact]
        public void CheckConnection_StopsBelowTheCmdletsApiVersion()
        {
            // Seeding API version 7.0 still lets Get-SFClusterInfo run, while
            // Get-SFLdapConfiguration, which needs 8.0, stops.
            using var s = new ModuleSession(state => state["clusterVersionInfo"]["clusterAPIVersion"] = "7.0");
            Assert.Equal("standin-cluster", s.Text("(Get-SFClusterInfo).Name"));
            Assert.Contains("needs API version 8.0 or later", s.Error("Get-SFLdapConfiguration"));
        }

        [Fact]
        public void CheckConnection_KeepsOnlyTheEndpointAsked()
        {
            using var s = new ModuleSession();
            // Only a cluster connection exists, so a node cmdlet finds no node connection to use.
            Assert.Contains("No node connection", s.Error("Get-SFConfig"));
        }

        [Fact]
        public void SendRequest_BringsTheClustersErrorToTheUser()
        {
            using var s = new ModuleSession();
            // The cluster's own error message for a missing volume reaches the caller.
            Assert.Contains("volumeID 99 does not exist", s.Error("Remove-SFVolume 99 -Confirm:$false"));
        }

        [Fact]
        public void SendRequest_SendsNothingUnderWhatIf()
        {
            using var s = new ModuleSession();
            // Under -WhatIf no removal is sent, so all three volumes are still listed.
            Assert.Equal("1,2,3", s.Text("Remove-SFVolume 1 -WhatIf; (Get-SFVolume).VolumeID -join ','"));
        }

        [Fact]
        public void SFConnectionAndTarget_ChooseAmongConnections()
        {
            using var s = new ModuleSession();
            using var other = new ModuleSession(state => state["clusterInfo"]["name"] = "other-cluster", connect: false);
            // The first connection is kept in $first before a second cluster is connected, which
            // adds it to $SFConnections.
            s.Run("$first = $SFConnections[0]; " + ModuleSession.Connect("localhost", other.Port) + " | Out-Null");
            // With no selector, the cmdlet runs against every connection and writes both names in
            // connection order.
            Assert.Equal("standin-cluster,other-cluster", s.Text("(Get-SFClusterInfo).Name -join ','"));
            Assert.Equal("other-cluster", s.Text("(Get-SFClusterInfo -Target localhost).Name"));
            Assert.Equal("standin-cluster", s.Text("(Get-SFClusterInfo -SFConnection $first).Name"));
            // The new account goes only to the first cluster, so the second still lists just its
            // seeded tenants.
            Assert.Equal("tenant1,tenant2", s.Text("(New-SFAccount tenant9 -SFConnection $first -Confirm:$false | Out-Null); (Get-SFAccount -Target localhost -Username tenant*).Username -join ','"));
        }
    }
}
