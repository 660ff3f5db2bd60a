// Replaces the Element cluster's API client for this repository: the result types, read from
// the JSON-RPC "result" object.
using System.Collections;

namespace PelroTo.Element.Api
{
    public class ListAccountsResult { public Account[] Accounts { get; set; } }
    public class AddAccountResult { public long AccountID { get; set; } }
    public class ModifyAccountResult { }
    public class RemoveAccountResult { }
    public class SetLoginBannerResult { public LoginBanner LoginBanner { get; set; } }

    public class GetEfficiencyResult
    {
        public double Compression { get; set; }
        public double Deduplication { get; set; }
        public double ThinProvisioning { get; set; }
        public long[] MissingVolumes { get; set; }
        public string Timestamp { get; set; }
    }

    public class GetSnmpInfoResult
    {
        public SnmpNetwork[] Networks { get; set; }
        public SnmpV3UsmUser[] UsmUsers { get; set; }
        public bool Enabled { get; set; }
        public bool SnmpV3Enabled { get; set; }
    }

    public class SetSnmpInfoResult { }

    public class GetSnmpTrapInfoResult
    {
        public SnmpTrapRecipient[] TrapRecipients { get; set; }
        public bool ClusterFaultTrapsEnabled { get; set; }
        public bool ClusterFaultResolvedTrapsEnabled { get; set; }
        public bool ClusterEventTrapsEnabled { get; set; }
    }

    public class SetSnmpTrapInfoResult { }
    public class GetSnmpACLResult { public SnmpNetwork[] Networks { get; set; } public SnmpV3UsmUser[] UsmUsers { get; set; } }
    public class SetSnmpACLResult { }
    public class GetSnmpStateResult { public bool Enabled { get; set; } public bool SnmpV3Enabled { get; set; } }
    public class DisableSnmpResult { }
    public class SnmpSendTestTrapsResult { public string Status { get; set; } }
    public class DisableEncryptionAtRestResult { }
    public class EnableEncryptionAtRestResult { }
    public class GetRemoteLoggingHostsResult { public LoggingServer[] RemoteHosts { get; set; } }
    public class SetRemoteLoggingHostsResult { }
    public class GetSystemStatusResult { public bool RebootRequired { get; set; } }
    public class ListVirtualNetworksResult { public VirtualNetwork[] VirtualNetworks { get; set; } }
    public class AddVirtualNetworkResult { public long VirtualNetworkID { get; set; } }
    public class ListServicesResult { public Service[] Services { get; set; } }
    public class GetSSLCertificateResult { public string Certificate { get; set; } public Hashtable Details { get; set; } }
    public class GetNodeSSLCertificateResult : GetSSLCertificateResult { }
    public class SetSSLCertificateResult { }
    public class ClearClusterFaultsResult { public long[] ClearedFaultIDs { get; set; } }
    public class RemoveClusterPairResult { public long ClusterPairID { get; set; } }
    public class SetNtpInfoResult { }
    public class SetLoginSessionInfoResult { }

    public class GetClusterFullThresholdResult
    {
        public string Fullness { get; set; }
        public string BlockFullness { get; set; }
        public string MetadataFullness { get; set; }
        public long Stage2AwareThreshold { get; set; }
        public long Stage3BlockThresholdPercent { get; set; }
        public long MaxMetadataOverProvisionFactor { get; set; }
    }

    public class ModifyClusterFullThresholdResult : GetClusterFullThresholdResult { }
    public class StartClusterPairingResult { public long ClusterPairID { get; set; } public string ClusterPairingKey { get; set; } }
    public class TestLdapAuthenticationResult { public string UserDN { get; set; } public string[] Groups { get; set; } }

    public class GetBootstrapConfigResult
    {
        public string ClusterName { get; set; }
        public string NodeName { get; set; }
        public string Version { get; set; }
        public string[] Nodes { get; set; }
    }

    public class ListClusterAdminsResult { public ClusterAdmin[] ClusterAdmins { get; set; } }
    public class GetClusterCapacityResult { public ClusterCapacity ClusterCapacity { get; set; } }
    public class ListClusterFaultsResult { public ClusterFaultInfo[] Faults { get; set; } }
    public class GetClusterInfoResult { public ClusterInfo ClusterInfo { get; set; } }
    public class GetClusterMasterNodeIDResult { public long NodeID { get; set; } }
    public class ListClusterPairsResult { public ClusterPair[] ClusterPairs { get; set; } }
    public class GetClusterStateResult { public ClusterStateNode[] Nodes { get; set; } }
    public class GetClusterStatsResult { public ClusterStats ClusterStats { get; set; } }
    public class GetClusterVersionInfoResult { public string ClusterAPIVersion { get; set; } public string ClusterVersion { get; set; } }
    public class GetCurrentClusterAdminResult { public ClusterAdmin ClusterAdmin { get; set; } }
    public class ListEventsResult { public EventInfo[] Events { get; set; } }
    public class ListFibreChannelPortInfoResult { public Hashtable FibreChannelPortInfo { get; set; } }
    public class ListFibreChannelSessionsResult { public FibreChannelSession[] Sessions { get; set; } }
    public class ListISCSISessionsResult { public ISCSISession[] Sessions { get; set; } }
    public class GetLdapConfigurationResult { public LdapConfiguration LdapConfiguration { get; set; } }

    public class GetLimitsResult
    {
        public long AccountCountMax { get; set; }
        public long VolumeCountMax { get; set; }
        public long VolumesPerAccountCountMax { get; set; }
        public long SnapshotsPerVolumeMax { get; set; }
    }

    public class GetLoginSessionInfoResult { public LoginSessionInfo LoginSessionInfo { get; set; } }
    public class ListNetworkInterfacesResult { public NetworkInterface[] Interfaces { get; set; } }
    public class GetNtpInfoResult { public string[] Servers { get; set; } public bool Broadcastclient { get; set; } }

    public class AddNodesResult { public AddedNode[] Nodes { get; set; } }
    public class GetClusterConfigResult { public ClusterConfig Cluster { get; set; } }
    public class GetConfigResult { public Config Config { get; set; } }
    public class GetNetworkConfigResult { public Hashtable Network { get; set; } }
    public class ListActiveNodesResult { public Node[] Nodes { get; set; } }
    public class GetNodeStatsResult { public NodeStats NodeStats { get; set; } }
    public class ListNodeStatsResult { public NodeStatsNodes NodeStats { get; set; } }
    public class ListPendingNodesResult { public PendingNode[] PendingNodes { get; set; } }
    public class GetPendingOperationResult { public bool PendingOperation { get; set; } public string CurrentOperation { get; set; } }
    public class ListTestsResult { public string[] Tests { get; set; } }
    public class ListUtilitiesResult { public string[] Utilities { get; set; } }
    public class CreateSupportBundleResult { public Hashtable Details { get; set; } }

    public class ListInitiatorsResult { public Initiator[] Initiators { get; set; } }
    public class CreateInitiatorsResult { public Initiator[] Initiators { get; set; } }
    public class ModifyInitiatorsResult { public Initiator[] Initiators { get; set; } }
    public class DeleteInitiatorsResult { }
    public class ListStorageContainersResult { public StorageContainer[] StorageContainers { get; set; } }
    public class DeleteStorageContainerResult { }

    public class ListBulkVolumeJobsResult { public BulkVolumeJob[] BulkVolumeJobs { get; set; } }
    public class ListDeletedVolumesResult { public Volume[] Volumes { get; set; } }
    public class ListGroupSnapshotsResult { public GroupSnapshot[] GroupSnapshots { get; set; } }
    public class GetVolumeAccessGroupLunAssignmentsResult { public VolumeAccessGroupLunAssignments VolumeAccessGroupLunAssignments { get; set; } }
    public class RollbackToSnapshotResult { public long? SnapshotID { get; set; } public string Checksum { get; set; } }
    public class PurgeDeletedVolumesResult { }
    public class PurgeDeletedVolumeResult { }
    public class DeleteGroupSnapshotResult { }
    public class DeleteQoSPolicyResult { }
    public class ModifyScheduleResult { }
    public class DeleteSnapshotResult { }
    public class DeleteVolumeResult { }
    public class DeleteVolumeAccessGroupResult { }
    public class RemoveVolumePairResult { public long VolumeID { get; set; } }
    public class ModifyVolumeAccessGroupLunAssignmentsResult { }
    public class ModifyQoSPolicyResult { public QoSPolicy QosPolicy { get; set; } }
    public class ModifyVolumeAccessGroupResult { }
    public class ModifyVolumePairResult { }
    public class ModifyVolumeResult { }
    public class StartBulkVolumeWriteResult { public long AsyncHandle { get; set; } public string Key { get; set; } public string Url { get; set; } }
    public class ListActiveVolumesResult { public Volume[] Volumes { get; set; } }
    public class ListSnapshotsResult { public Snapshot[] Snapshots { get; set; } }
    public class ListVolumeAccessGroupsResult { public VolumeAccessGroup[] VolumeAccessGroups { get; set; } }
    public class ListSchedulesResult { public Schedule[] Schedules { get; set; } }
    public class ListActivePairedVolumesResult { public Volume[] Volumes { get; set; } }
    public class CloneVolumeResult { public long VolumeID { get; set; } public long CloneID { get; set; } public long AsyncHandle { get; set; } }
    public class CreateVolumeAccessGroupResult { public long VolumeAccessGroupID { get; set; } public VolumeAccessGroup VolumeAccessGroup { get; set; } }
    public class CreateSnapshotResult { public long SnapshotID { get; set; } public Snapshot Snapshot { get; set; } public string Checksum { get; set; } }
}
