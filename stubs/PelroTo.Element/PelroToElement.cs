// Replaces the Element cluster's API client for this repository: JSON-RPC over HTTP with Basic
// authentication, and the typed calls the callers make.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using PelroTo.Core.Exceptions;

namespace PelroTo.Element.Api
{
    public interface IPelroToElement
    {
        T SendRequest<T>(string method, RpcBase request = null, TimeSpan? timeout = null);
        GetClusterInfoResult GetClusterInfo();
        GetClusterVersionInfoResult GetClusterVersionInfo();
        ListVirtualNetworksResult ListVirtualNetworks(long[] virtualNetworkIDs = null, long[] virtualNetworkTags = null);
        ListActiveVolumesResult ListActiveVolumes(long? startVolumeID = null, long? limit = null, bool? includeVirtualVolumes = null);
        ListSnapshotsResult ListSnapshots(long? volumeID = null, long? snapshotID = null);
        ListVolumeAccessGroupsResult ListVolumeAccessGroups(long? startVolumeAccessGroupID = null, long? limit = null);
        CloneVolumeResult CloneVolume(long volumeID, string name, long? newAccountID = null, long? newSize = null, long? snapshotID = null, Hashtable attributes = null, string access = null);
        Hashtable GetAsyncResult(long asyncHandle, bool? keepResult = null);
        CreateVolumeAccessGroupResult CreateVolumeAccessGroup(string name, string[] initiators = null, long[] volumes = null, Hashtable attributes = null);
        ModifyVolumeAccessGroupResult AddVolumesToVolumeAccessGroup(long volumeAccessGroupID, long[] volumes);
        ModifyVolumeAccessGroupResult RemoveVolumesFromVolumeAccessGroup(long volumeAccessGroupID, long[] volumes);
        DeleteVolumeResult DeleteVolume(long volumeID);
        PurgeDeletedVolumeResult PurgeDeletedVolume(long volumeID);
        CreateSnapshotResult CreateSnapshot(long volumeID, long? snapshotID = null, string name = null, string retention = null, Hashtable attributes = null);
        DeleteSnapshotResult DeleteSnapshot(long snapshotID);
        DeleteVolumeAccessGroupResult DeleteVolumeAccessGroup(long volumeAccessGroupID);
    }

    public class PelroToElement : IPelroToElement
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() },
            NullValueHandling = NullValueHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters = { new StringEnumConverter(), new HashtableConverter() }
        };

        private static readonly JsonSerializer Serializer = JsonSerializer.Create(Settings);

        private readonly string _target;
        private readonly int _port;
        private readonly string _userName;
        private readonly string _authorization;
        private int _requestId;

        /// <summary>Raised with the JSON text of each request before it is sent.</summary>
        public event Action<string> OnRequest;
        /// <summary>Raised with the JSON text of each response.</summary>
        public event Action<string> OnResponse;

        public PelroToElement(string target, NetworkCredential credentials, int port = 443, string apiVersion = "1.0")
        {
            _target = target;
            _port = port;
            ApiVersion = apiVersion;
            _userName = credentials.UserName;
            _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials.UserName + ":" + credentials.Password));
        }

        public string ApiVersion { get; set; }

        public T SendRequest<T>(string method, RpcBase request = null, TimeSpan? timeout = null)
        {
            var body = JsonConvert.SerializeObject(new JObject
            {
                ["method"] = method,
                ["params"] = request == null ? new JObject() : JObject.FromObject(request, Serializer),
                ["id"] = ++_requestId
            });
            OnRequest?.Invoke(body);
            var web = (HttpWebRequest)WebRequest.Create($"http://{_target}:{_port}/json-rpc/{ApiVersion}");
            web.Method = "POST";
            web.ContentType = "application/json";
            web.Headers[HttpRequestHeader.Authorization] = _authorization;
            if (timeout.HasValue)
            {
                web.Timeout = web.ReadWriteTimeout = (int)timeout.Value.TotalMilliseconds;
            }
            string text;
            try
            {
                var bytes = Encoding.UTF8.GetBytes(body);
                using (var stream = web.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                using (var response = web.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    text = reader.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                var status = (ex.Response as HttpWebResponse)?.StatusCode;
                throw new ConnectionException(status == HttpStatusCode.Unauthorized
                    ? $"The cluster at {_target}:{_port} refused the credentials of {_userName}"
                    : $"Unable to reach the cluster at {_target}:{_port}: {ex.Message}", ex);
            }
            OnResponse?.Invoke(text);
            var reply = JsonConvert.DeserializeObject<JObject>(text, Settings);
            if (reply["error"] is JObject error)
            {
                throw new ApiServerException((string)error["name"], (int?)error["code"] ?? 500, (string)error["message"]);
            }
            return reply["result"].ToObject<T>(Serializer);
        }

        public GetClusterInfoResult GetClusterInfo() => SendRequest<GetClusterInfoResult>("GetClusterInfo");

        public GetClusterVersionInfoResult GetClusterVersionInfo() => SendRequest<GetClusterVersionInfoResult>("GetClusterVersionInfo");

        public ListVirtualNetworksResult ListVirtualNetworks(long[] virtualNetworkIDs = null, long[] virtualNetworkTags = null) =>
            SendRequest<ListVirtualNetworksResult>("ListVirtualNetworks", new ListVirtualNetworksRequest { VirtualNetworkIDs = virtualNetworkIDs, VirtualNetworkTags = virtualNetworkTags });

        public ListActiveVolumesResult ListActiveVolumes(long? startVolumeID = null, long? limit = null, bool? includeVirtualVolumes = null) =>
            SendRequest<ListActiveVolumesResult>("ListActiveVolumes", new ListActiveVolumesRequest { StartVolumeID = startVolumeID, Limit = limit, IncludeVirtualVolumes = includeVirtualVolumes });

        public ListSnapshotsResult ListSnapshots(long? volumeID = null, long? snapshotID = null) =>
            SendRequest<ListSnapshotsResult>("ListSnapshots", new ListSnapshotsRequest { VolumeID = volumeID, SnapshotID = snapshotID });

        public ListVolumeAccessGroupsResult ListVolumeAccessGroups(long? startVolumeAccessGroupID = null, long? limit = null) =>
            SendRequest<ListVolumeAccessGroupsResult>("ListVolumeAccessGroups", new ListVolumeAccessGroupsRequest { StartVolumeAccessGroupID = startVolumeAccessGroupID, Limit = limit });

        public CloneVolumeResult CloneVolume(long volumeID, string name, long? newAccountID = null, long? newSize = null, long? snapshotID = null, Hashtable attributes = null, string access = null) =>
            SendRequest<CloneVolumeResult>("CloneVolume", new CloneVolumeRequest { VolumeID = volumeID, Name = name, NewAccountID = newAccountID, NewSize = newSize, SnapshotID = snapshotID, Attributes = attributes, Access = access });

        public Hashtable GetAsyncResult(long asyncHandle, bool? keepResult = null) =>
            SendRequest<Hashtable>("GetAsyncResult", new GetAsyncResultRequest { AsyncHandle = asyncHandle, KeepResult = keepResult });

        public CreateVolumeAccessGroupResult CreateVolumeAccessGroup(string name, string[] initiators = null, long[] volumes = null, Hashtable attributes = null) =>
            SendRequest<CreateVolumeAccessGroupResult>("CreateVolumeAccessGroup", new CreateVolumeAccessGroupRequest { Name = name, Initiators = initiators, Volumes = volumes, Attributes = attributes });

        public ModifyVolumeAccessGroupResult AddVolumesToVolumeAccessGroup(long volumeAccessGroupID, long[] volumes) =>
            SendRequest<ModifyVolumeAccessGroupResult>("AddVolumesToVolumeAccessGroup", new AddVolumesToVolumeAccessGroupRequest { VolumeAccessGroupID = volumeAccessGroupID, Volumes = volumes });

        public ModifyVolumeAccessGroupResult RemoveVolumesFromVolumeAccessGroup(long volumeAccessGroupID, long[] volumes) =>
            SendRequest<ModifyVolumeAccessGroupResult>("RemoveVolumesFromVolumeAccessGroup", new RemoveVolumesFromVolumeAccessGroupRequest { VolumeAccessGroupID = volumeAccessGroupID, Volumes = volumes });

        public DeleteVolumeResult DeleteVolume(long volumeID) =>
            SendRequest<DeleteVolumeResult>("DeleteVolume", new DeleteVolumeRequest { VolumeID = volumeID });

        public PurgeDeletedVolumeResult PurgeDeletedVolume(long volumeID) =>
            SendRequest<PurgeDeletedVolumeResult>("PurgeDeletedVolume", new PurgeDeletedVolumeRequest { VolumeID = volumeID });

        public CreateSnapshotResult CreateSnapshot(long volumeID, long? snapshotID = null, string name = null, string retention = null, Hashtable attributes = null) =>
            SendRequest<CreateSnapshotResult>("CreateSnapshot", new CreateSnapshotRequest { VolumeID = volumeID, SnapshotID = snapshotID, Name = name, Retention = retention, Attributes = attributes });

        public DeleteSnapshotResult DeleteSnapshot(long snapshotID) =>
            SendRequest<DeleteSnapshotResult>("DeleteSnapshot", new DeleteSnapshotRequest { SnapshotID = snapshotID });

        public DeleteVolumeAccessGroupResult DeleteVolumeAccessGroup(long volumeAccessGroupID) =>
            SendRequest<DeleteVolumeAccessGroupResult>("DeleteVolumeAccessGroup", new DeleteVolumeAccessGroupRequest { VolumeAccessGroupID = volumeAccessGroupID });
    }

    /// <summary>
    /// Reads a JSON object into a Hashtable whose nested objects are Hashtables and whose arrays
    /// are object arrays, with keys as on the wire; an absent table reads as an empty one.
    /// </summary>
    internal class HashtableConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) => objectType == typeof(Hashtable);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
            ToPlain(JToken.Load(reader)) as Hashtable ?? new Hashtable();

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();

        private static object ToPlain(JToken token)
        {
            switch (token)
            {
                case JObject obj:
                    var table = new Hashtable();
                    foreach (var property in obj.Properties())
                    {
                        table[property.Name] = ToPlain(property.Value);
                    }
                    return table;
                case JArray array:
                    return array.Select(ToPlain).ToArray();
                case JValue value:
                    return value.Value;
                default:
                    return null;
            }
        }
    }
}
