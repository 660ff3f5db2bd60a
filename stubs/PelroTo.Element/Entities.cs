// Replaces the Element cluster's API client for this repository: the objects the cluster
// returns, with the fields the cluster stand-in sends for them.
using System;
using System.Collections;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace PelroTo.Element.Api
{
    /// <summary>
    /// A CHAP secret; sent as a plain string.
    /// </summary>
    [JsonConverter(typeof(CHAPSecretConverter))]
    public class CHAPSecret
    {
        private const string Alphabet = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnpqrstuvwxyz23456789";

        public CHAPSecret(string secret)
        {
            Secret = secret;
        }

        public string Secret { get; }

        /// <summary>
        /// A new random secret of 16 characters.
        /// </summary>
        public static CHAPSecret AutoGenerate()
        {
            var bytes = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            var chars = new char[bytes.Length];
            for (var i = 0; i < bytes.Length; i++)
            {
                chars[i] = Alphabet[bytes[i] % Alphabet.Length];
            }
            return new CHAPSecret(new string(chars));
        }

        public override string ToString() => Secret;
    }

    internal class CHAPSecretConverter : JsonConverter<CHAPSecret>
    {
        public override void WriteJson(JsonWriter writer, CHAPSecret value, JsonSerializer serializer) => writer.WriteValue(value.Secret);

        public override CHAPSecret ReadJson(JsonReader reader, Type objectType, CHAPSecret existingValue, bool hasExistingValue, JsonSerializer serializer) =>
            new CHAPSecret((string)reader.Value);
    }

    public class Account
    {
        public long AccountID { get; set; }
        public string Username { get; set; }
        public string Status { get; set; }
        public long[] Volumes { get; set; }
        public string InitiatorSecret { get; set; }
        public string TargetSecret { get; set; }
        public Hashtable Attributes { get; set; }
    }

    public class QoS
    {
        public long? MinIOPS { get; set; }
        public long? MaxIOPS { get; set; }
        public long? BurstIOPS { get; set; }
        public long? BurstTime { get; set; }
    }

    public class VolumeQOS : QoS { }

    public class QoSPolicy
    {
        public long QosPolicyID { get; set; }
        public string Name { get; set; }
        public QoS Qos { get; set; }
        public long[] VolumeIDs { get; set; }
    }

    public class VolumePair
    {
        public long ClusterPairID { get; set; }
        public long RemoteVolumeID { get; set; }
        public string Mode { get; set; }
        public bool? PausedManual { get; set; }
    }

    public class Volume
    {
        public long VolumeID { get; set; }
        public string Name { get; set; }
        public long AccountID { get; set; }
        public string CreateTime { get; set; }
        public string Status { get; set; }
        public string Access { get; set; }
        public long TotalSize { get; set; }
        public string Iqn { get; set; }
        public string ScsiNAADeviceID { get; set; }
        public long? QosPolicyID { get; set; }
        public QoS Qos { get; set; }
        public long[] VolumeAccessGroups { get; set; }
        public VolumePair[] VolumePairs { get; set; }
        public Hashtable Attributes { get; set; } = new Hashtable();
    }

    public class Snapshot
    {
        public long SnapshotID { get; set; }
        public long VolumeID { get; set; }
        public string Name { get; set; }
        public string CreateTime { get; set; }
        public string Status { get; set; }
        public long TotalSize { get; set; }
        public long? GroupID { get; set; }
        public Hashtable Attributes { get; set; } = new Hashtable();
    }

    public class GroupSnapshot
    {
        public long GroupSnapshotID { get; set; }
        public string Name { get; set; }
        public string CreateTime { get; set; }
        public string Status { get; set; }
        public Snapshot[] Members { get; set; }
        public Hashtable Attributes { get; set; } = new Hashtable();
    }

    public class Schedule
    {
        public long ScheduleID { get; set; }
        public string ScheduleName { get; set; }
        public string ScheduleType { get; set; }
        public Hashtable ScheduleInfo { get; set; }
        public long[] Weekdays { get; set; }
        public long Hours { get; set; }
        public long Minutes { get; set; }
        public bool Paused { get; set; }
        public bool Recurring { get; set; }
        public bool ToBeDeleted { get; set; }
        public string StartingDate { get; set; }
        public Hashtable Attributes { get; set; }
    }

    public class VolumeAccessGroup
    {
        public long VolumeAccessGroupID { get; set; }
        public string Name { get; set; }
        public string[] Initiators { get; set; } = new string[0];
        public long[] InitiatorIDs { get; set; }
        public long[] Volumes { get; set; } = new long[0];
        public long[] DeletedVolumes { get; set; }
        public Hashtable Attributes { get; set; } = new Hashtable();
    }

    public class Initiator
    {
        public long InitiatorID { get; set; }
        public string InitiatorName { get; set; }
        public string Alias { get; set; }
        public long[] VolumeAccessGroups { get; set; }
        public Hashtable Attributes { get; set; }
    }

    public class CreateInitiator
    {
        public string Name { get; set; }
        public string Alias { get; set; }
        public long? VolumeAccessGroupID { get; set; }
        public Hashtable Attributes { get; set; }
    }

    public class ModifyInitiator
    {
        public long InitiatorID { get; set; }
        public string Alias { get; set; }
        public long? VolumeAccessGroupID { get; set; }
        public Hashtable Attributes { get; set; }
    }

    public class LunAssignment
    {
        public long VolumeID { get; set; }
        public long Lun { get; set; }
    }

    public class VolumeAccessGroupLunAssignments
    {
        public long VolumeAccessGroupID { get; set; }
        public LunAssignment[] LunAssignments { get; set; }
        public long[] DeletedLunAssignments { get; set; }
    }

    public class AddressBlock
    {
        public string Start { get; set; }
        public long Size { get; set; }
        public string Available { get; set; }
    }

    public class AddressBlockParams
    {
        public string Start { get; set; }
        public long Size { get; set; }
    }

    public class VirtualNetwork
    {
        public long VirtualNetworkID { get; set; }
        public long VirtualNetworkTag { get; set; }
        public string Name { get; set; }
        public string Svip { get; set; }
        public string Netmask { get; set; }
        public AddressBlock[] AddressBlocks { get; set; }
        public Hashtable Attributes { get; set; }
    }

    public class Node
    {
        public long NodeID { get; set; }
        public string Name { get; set; }
        public string Mip { get; set; }
        public string Sip { get; set; }
        public string SoftwareVersion { get; set; }
    }

    public class PendingNode
    {
        public long PendingNodeID { get; set; }
        public string Name { get; set; }
        public string Mip { get; set; }
        public string Sip { get; set; }
        public string SoftwareVersion { get; set; }
    }

    public class AddedNode
    {
        public long NodeID { get; set; }
        public long PendingNodeID { get; set; }
    }

    public class NodeStats
    {
        public long NodeID { get; set; }
        public long Cpu { get; set; }
        public long UsedMemory { get; set; }
        public double NetworkUtilizationCluster { get; set; }
        public string Timestamp { get; set; }
    }

    public class NodeStatsNodes
    {
        public NodeStats[] Nodes { get; set; }
    }

    public class ClusterFaultInfo
    {
        public long ClusterFaultID { get; set; }
        public string Severity { get; set; }
        public string Type { get; set; }
        public string Code { get; set; }
        public string Details { get; set; }
        public long NodeID { get; set; }
        public string Date { get; set; }
        public bool Resolved { get; set; }
    }

    public class EventInfo
    {
        public long EventID { get; set; }
        public string Message { get; set; }
        public string EventInfoType { get; set; }
        public string TimeOfReport { get; set; }
    }

    public class ClusterPair
    {
        public long ClusterPairID { get; set; }
        public string ClusterName { get; set; }
        public string Mvip { get; set; }
        public string Status { get; set; }
    }

    public class ClusterAdmin
    {
        public long ClusterAdminID { get; set; }
        public string Username { get; set; }
        public string[] Access { get; set; }
        public string AuthMethod { get; set; }
    }

    public class ClusterCapacity
    {
        public long ActiveBlockSpace { get; set; }
        public long MaxProvisionedSpace { get; set; }
        public long ProvisionedSpace { get; set; }
        public long UsedSpace { get; set; }
        public string Timestamp { get; set; }
    }

    public class ClusterStats
    {
        public long ReadOps { get; set; }
        public long WriteOps { get; set; }
        public long ClientQueueDepth { get; set; }
        public string Timestamp { get; set; }
    }

    public class ClusterInfo
    {
        public string Name { get; set; }
        public string Mvip { get; set; }
        public string Svip { get; set; }
        public string UniqueID { get; set; }
        public long RepCount { get; set; }
        public string EncryptionAtRestState { get; set; }
    }

    public class ClusterConfig
    {
        public string Name { get; set; }
        public string Cluster { get; set; }
        public string Role { get; set; }
        public string State { get; set; }
        public string Version { get; set; }
    }

    public class Config
    {
        public ClusterConfig Cluster { get; set; }
        public Hashtable Network { get; set; }
    }

    public class ClusterStateNode
    {
        public string Mip { get; set; }
        public string State { get; set; }
        public string Cluster { get; set; }
    }

    public class LoginSessionInfo { public string Timeout { get; set; } }
    public class LoginBanner { public string Banner { get; set; } public bool Enabled { get; set; } }

    public class LdapConfiguration
    {
        public string AuthType { get; set; }
        public bool Enabled { get; set; }
        public string[] ServerURIs { get; set; }
        public string SearchBindDN { get; set; }
        public string SearchBindPassword { get; set; }
        public string UserSearchBaseDN { get; set; }
        public string UserSearchFilter { get; set; }
    }

    public class SnmpNetwork
    {
        public string Access { get; set; }
        public long Cidr { get; set; }
        public string Community { get; set; }
        public string Network { get; set; }
    }

    public class SnmpV3UsmUser
    {
        public string Access { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public string Passphrase { get; set; }
        public string SecLevel { get; set; }
    }

    public class SnmpTrapRecipient
    {
        public string Host { get; set; }
        public string Community { get; set; }
        public long Port { get; set; }
    }

    public class LoggingServer
    {
        public string Host { get; set; }
        public long Port { get; set; }
    }

    public class Service
    {
        public long ServiceID { get; set; }
        public string ServiceType { get; set; }
        public long NodeID { get; set; }
        public string Status { get; set; }
    }

    public class ISCSISession
    {
        public long SessionID { get; set; }
        public string InitiatorName { get; set; }
        public string TargetName { get; set; }
        public long VolumeID { get; set; }
        public long NodeID { get; set; }
    }

    public class FibreChannelSession
    {
        public string InitiatorWWPN { get; set; }
        public string TargetWWPN { get; set; }
        public long NodeID { get; set; }
        public long VolumeAccessGroupID { get; set; }
    }

    public class NetworkInterface
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public string Type { get; set; }
        public long Mtu { get; set; }
    }

    public class StorageContainer
    {
        public Guid StorageContainerID { get; set; }
        public string Name { get; set; }
        public long AccountID { get; set; }
        public string Status { get; set; }
    }

    public class BulkVolumeJob
    {
        public long BulkVolumeID { get; set; }
        public long SrcVolumeID { get; set; }
        public string Status { get; set; }
        public string Type { get; set; }
        public string Format { get; set; }
        public string Key { get; set; }
        public long PercentComplete { get; set; }
    }
}
