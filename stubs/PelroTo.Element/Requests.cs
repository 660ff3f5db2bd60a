// Replaces the Element cluster's API client for this repository: the request types. Each is
// sent as the JSON-RPC params, with its non-null properties under their lower-camel names.
using System;
using System.Collections;

namespace PelroTo.Element.Api
{
    /// <summary>
    /// The base of every request.
    /// </summary>
    public abstract class RpcBase { }

    public class ListAccountsRequest : RpcBase { }
    public class GetAccountEfficiencyRequest : RpcBase { public long AccountID { get; set; } }
    public class RemoveAccountRequest : RpcBase { public long AccountID { get; set; } }
    public class GetAsyncResultRequest : RpcBase { public long AsyncHandle { get; set; } public bool? KeepResult { get; set; } }
    public class SetLoginBannerRequest : RpcBase { public string Banner { get; set; } public bool? Enabled { get; set; } }

    public class AddAccountRequest : RpcBase
    {
        public string Username { get; set; }
        public CHAPSecret InitiatorSecret { get; set; }
        public CHAPSecret TargetSecret { get; set; }
        public Hashtable Attributes { get; set; }
    }

    public class ModifyAccountRequest : RpcBase
    {
        public long AccountID { get; set; }
        public string Status { get; set; }
        public string Username { get; set; }
        public CHAPSecret InitiatorSecret { get; set; }
        public CHAPSecret TargetSecret { get; set; }
        public Hashtable Attributes { get; set; }
    }

    public class SetSnmpInfoRequest : RpcBase
    {
        public SnmpNetwork[] Networks { get; set; }
        public SnmpV3UsmUser[] UsmUsers { get; set; }
        public bool? Enabled { get; set; }
        public bool? SnmpV3Enabled { get; set; }
    }

    public class SetSnmpTrapInfoRequest : RpcBase
    {
        public SnmpTrapRecipient[] TrapRecipients { get; set; }
        public bool ClusterFaultTrapsEnabled { get; set; }
        public bool ClusterFaultResolvedTrapsEnabled { get; set; }
        public bool ClusterEventTrapsEnabled { get; set; }
    }

    public class SetSnmpACLRequest : RpcBase { public SnmpNetwork[] Networks { get; set; } public SnmpV3UsmUser[] UsmUsers { get; set; } }
    public class SetRemoteLoggingHostsRequest : RpcBase { public LoggingServer[] RemoteHosts { get; set; } }
    public class ListVirtualNetworksRequest : RpcBase { public long[] VirtualNetworkIDs { get; set; } public long[] VirtualNetworkTags { get; set; } }

    public class ModifyVirtualNetworkRequest : RpcBase
    {
        public long? VirtualNetworkID { get; set; }
        public long? VirtualNetworkTag { get; set; }
        public AddressBlockParams[] AddressBlocks { get; set; }
        public string Name { get; set; }
        public string Netmask { get; set; }
        public string Svip { get; set; }
        public Hashtable Attributes { get; set; }
    }

    public class SetSSLCertificateRequest : RpcBase { public string Certificate { get; set; } public string PrivateKey { get; set; } }
    public class ClearClusterFaultsRequest : RpcBase { public string FaultTypes { get; set; } }
    public class RemoveClusterPairRequest : RpcBase { public long ClusterPairID { get; set; } }
    public class RestartNetworkingRequest : RpcBase { public bool Force { get; set; } }
    public class RestartServicesRequest : RpcBase { public bool Force { get; set; } public string Service { get; set; } public string Action { get; set; } }
    public class SetNtpInfoRequest : RpcBase { public string[] Servers { get; set; } public bool? Broadcastclient { get; set; } }
    public class SetLoginSessionInfoRequest : RpcBase { public string Timeout { get; set; } }

    public class ModifyClusterFullThresholdRequest : RpcBase
    {
        public long? Stage2AwareThreshold { get; set; }
        public long? Stage3BlockThresholdPercent { get; set; }
        public long? MaxMetadataOverProvisionFactor { get; set; }
    }

    public class TestLdapAuthenticationRequest : RpcBase
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public LdapConfiguration LdapConfiguration { get; set; }
    }

    public class ListClusterFaultsRequest : RpcBase { public string FaultTypes { get; set; } }
    public class GetClusterStateRequest : RpcBase { public bool Force { get; set; } }
    public class ListEventsRequest : RpcBase { public long? StartEventID { get; set; } public long? EndEventID { get; set; } public long? MaxEvents { get; set; } }
    public class AddNodesRequest : RpcBase { public long[] PendingNodes { get; set; } }
    public class GetNodeStatsRequest : RpcBase { public long NodeID { get; set; } }
    public class CreateSupportBundleRequest : RpcBase { public string BundleName { get; set; } public string ExtraArgs { get; set; } public long? TimeoutSec { get; set; } }
    public class ListInitiatorsRequest : RpcBase { public long[] Initiators { get; set; } }
    public class CreateInitiatorsRequest : RpcBase { public CreateInitiator[] Initiators { get; set; } }
    public class DeleteInitiatorsRequest : RpcBase { public long[] Initiators { get; set; } }
    public class ModifyInitiatorsRequest : RpcBase { public ModifyInitiator[] Initiators { get; set; } }
    public class ListStorageContainersRequest : RpcBase { public Guid[] StorageContainerIDs { get; set; } }
    public class DeleteStorageContainersRequest : RpcBase { public Guid[] StorageContainerIDs { get; set; } }
    public class ListDeletedVolumesRequest : RpcBase { }
    public class ListGroupSnapshotsRequest : RpcBase { }
    public class GetVolumeAccessGroupLunAssignmentsRequest : RpcBase { public long VolumeAccessGroupID { get; set; } }

    public class RollbackToSnapshotRequest : RpcBase
    {
        public long VolumeID { get; set; }
        public long SnapshotID { get; set; }
        public string Name { get; set; }
        public bool SaveCurrentState { get; set; }
        public Hashtable Attributes { get; set; }
    }

    public class PurgeDeletedVolumesRequest : RpcBase { public long[] AccountIDs { get; set; } public long[] VolumeAccessGroupIDs { get; set; } }
    public class PurgeDeletedVolumeRequest : RpcBase { public long VolumeID { get; set; } }
    public class DeleteGroupSnapshotRequest : RpcBase { public long GroupSnapshotID { get; set; } public bool SaveMembers { get; set; } }
    public class RemoveInitiatorsFromVolumeAccessGroupRequest : RpcBase { public long VolumeAccessGroupID { get; set; } public string[] Initiators { get; set; } }
    public class DeleteQoSPolicyRequest : RpcBase { public long QosPolicyID { get; set; } }
    public class ModifyScheduleRequest : RpcBase { public Schedule Schedule { get; set; } }
    public class DeleteSnapshotRequest : RpcBase { public long SnapshotID { get; set; } }
    public class DeleteVolumeRequest : RpcBase { public long VolumeID { get; set; } }
    public class DeleteVolumeAccessGroupRequest : RpcBase { public long VolumeAccessGroupID { get; set; } }
    public class AddVolumesToVolumeAccessGroupRequest : RpcBase { public long VolumeAccessGroupID { get; set; } public long[] Volumes { get; set; } }
    public class RemoveVolumesFromVolumeAccessGroupRequest : RpcBase { public long VolumeAccessGroupID { get; set; } public long[] Volumes { get; set; } }
    public class RemoveVolumePairRequest : RpcBase { public long VolumeID { get; set; } }
    public class ModifyVolumeAccessGroupLunAssignmentsRequest : RpcBase { public long VolumeAccessGroupID { get; set; } public LunAssignment[] LunAssignments { get; set; } }
    public class ModifyQoSPolicyRequest : RpcBase { public long QosPolicyID { get; set; } public string Name { get; set; } public QoS Qos { get; set; } }

    public class ModifyVolumeAccessGroupRequest : RpcBase
    {
        public long VolumeAccessGroupID { get; set; }
        public string Name { get; set; }
        public Hashtable Attributes { get; set; }
        public long[] VirtualNetworkID { get; set; }
        public long[] VirtualNetworkTags { get; set; }
        public string[] Initiators { get; set; }
        public long[] Volumes { get; set; }
    }

    public class ModifyVolumePairRequest : RpcBase { public long VolumeID { get; set; } public bool? PausedManual { get; set; } public string Mode { get; set; } }

    public class ModifyVolumeRequest : RpcBase
    {
        public long VolumeID { get; set; }
        public long? AccountID { get; set; }
        public string Access { get; set; }
        public QoS Qos { get; set; }
        public long? QosPolicyID { get; set; }
        public bool? AssociateWithQoSPolicy { get; set; }
        public long? TotalSize { get; set; }
        public Hashtable Attributes { get; set; }
        public string SetCreateTime { get; set; }
    }

    public class StartBulkVolumeWriteRequest : RpcBase
    {
        public long VolumeID { get; set; }
        public string Format { get; set; }
        public string Script { get; set; }
        public Hashtable ScriptParameters { get; set; }
    }

    public class ListActiveVolumesRequest : RpcBase { public long? StartVolumeID { get; set; } public long? Limit { get; set; } public bool? IncludeVirtualVolumes { get; set; } }
    public class ListSnapshotsRequest : RpcBase { public long? VolumeID { get; set; } public long? SnapshotID { get; set; } }
    public class ListVolumeAccessGroupsRequest : RpcBase { public long? StartVolumeAccessGroupID { get; set; } public long? Limit { get; set; } }

    public class CloneVolumeRequest : RpcBase
    {
        public long VolumeID { get; set; }
        public string Name { get; set; }
        public long? NewAccountID { get; set; }
        public long? NewSize { get; set; }
        public long? SnapshotID { get; set; }
        public Hashtable Attributes { get; set; }
        public string Access { get; set; }
    }

    public class CreateVolumeAccessGroupRequest : RpcBase
    {
        public string Name { get; set; }
        public string[] Initiators { get; set; }
        public long[] Volumes { get; set; }
        public Hashtable Attributes { get; set; }
    }

    public class CreateSnapshotRequest : RpcBase
    {
        public long VolumeID { get; set; }
        public long? SnapshotID { get; set; }
        public string Name { get; set; }
        public string Retention { get; set; }
        public Hashtable Attributes { get; set; }
    }
}
