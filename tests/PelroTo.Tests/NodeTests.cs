/*
 * Runs the node cmdlets over a node connection made next to the usual cluster connection, both to
 * the same local server. Theory rows pair a script with the text it must write; the two facts make
 * a change and read it back.
 */
using Xunit;

namespace PelroTo.Tests
{
    /// <summary>Node cmdlets, over a node connection beside the cluster one.</summary>
    public class NodeTests : ModuleTest
    {
        /// <summary>
        /// Runs for each test after ModuleTest has made S, adding the -Node connection that node
        /// cmdlets need.
        /// </summary>
        public NodeTests() => S.Run(ModuleSession.Connect("127.0.0.1", S.Port, extra: "-Node"));

        /// <summary>
        /// The piped bundle row expects an empty extraArgs and a timeout of 1500 when only the name
        /// is given.
        /// </summary>
        [Theory]
        [InlineData("(Get-SFClusterConfig).Cluster", "standin-cluster")]
        [InlineData("(Get-SFConfig).Cluster.Role", "Storage")]
        [InlineData("(Get-SFNetworkConfig)['bond10G']['mtu']", "9000")]
        [InlineData("(Get-SFNetworkInterface).Interfaces.Name -join ','", "Bond1G,Bond10G")]
        [InlineData("(Get-SFPendingOperation).CurrentOperation", "none")]
        [InlineData("(Get-SFTests).Tests -join ','", "TestConnectEnsemble,TestConnectMvip,TestPing")]
        [InlineData("(Get-SFUtilities).Utilities[0]", "ResetNode")]
        [InlineData("(Get-SFNodeSSLCertificate).Details['subject']", "CN=node1")]
        [InlineData("(Get-SFSystemStatus).RebootRequired", "False")]
        [InlineData("(Get-SFActiveNode -Name node2).NodeID", "2")]
        [InlineData("(Get-SFNodeStats 2).Cpu", "9")]
        [InlineData("(Get-SFPendingNode).Name", "node3")]
        [InlineData("(New-SFNodeSupportBundle mybundle).Details['url'][0]", "https://127.0.0.1/config/supportbundles/mybundle.tar.gz")]
        [InlineData("'bun1' | New-SFNodeSupportBundle | % { \"$($_.Details['bundleName'])|$($_.Details['extraArgs'])|$($_.Details['timeoutSec'])\" }", "bun1||1500")]
        [InlineData("(Restart-SFNetworking -Confirm:$false)['status']", "restarted")]
        public void NodeCmdlet_WritesTheNodeValues(string script, string expected) =>
            Assert.Equal(expected, S.Text(script));

        /// <summary>
        /// Adding pending node 1 is expected to make it active node 3, named node3, and to empty
        /// the pending list.
        /// </summary>
        [Fact]
        public void AddSFNode_MovesThePendingNodeToTheActiveOnes() =>
            Assert.Equal("3 node3 0", S.Text("$n = Add-SFNode 1; \"$($n.NodeID) $((Get-SFActiveNode 3).Name) $(@(Get-SFPendingNode).Count)\""));

        /// <summary>
        /// The service and the action bind by position in that order.
        /// </summary>
        [Fact]
        public void RestartSFServices_BindsServiceAndActionByPosition() =>
            Assert.Equal("ntp restart", S.Text("$r = Restart-SFServices ntp restart -Confirm:$false; \"$($r['service']) $($r['action'])\""));
    }
}
