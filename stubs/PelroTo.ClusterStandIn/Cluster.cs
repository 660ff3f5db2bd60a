// Stand-in for the Element storage cluster: the state and the JSON-RPC methods it answers.
// Lists return what is stored; Add/Create store with a new ID; Modify/Set change what the
// matching List/Get returns; Delete/Remove/Purge take away; an unknown ID gives the error that
// names it, as the cluster does.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace PelroTo.ClusterStandIn
{
    /// <summary>
    /// Answers JSON-RPC calls over HTTP against one in-memory JSON state document. Serve accepts
    /// only a POST under /json-rpc/ carrying Basic credentials built from the state's admin
    /// username and password, then parses the body and passes the method and params to Call. Call
    /// maps each method name to a read, a filtered read or a change of the state, through shared
    /// helpers: Find locates an item by ID or throws an RpcException naming the ID, Add assigns an
    /// ID one past the highest used, and Set copies only the keys the request supplies. Serve
    /// echoes the request id, deep-copies the result into the reply, and turns an RpcException into
    /// an error object carrying its name and message.
    /// </summary>
    public class Cluster
    {
        private readonly JsonObject _state;

        public Cluster(JsonObject state)
        {
            _state = state;
        }

        public void Serve(HttpListenerContext context)
        {
            var response = context.Response;
            if (context.Request.HttpMethod != "POST" || !context.Request.Url.AbsolutePath.StartsWith("/json-rpc/"))
            {
                response.StatusCode = 404;
                return;
            }
            var admin = _state["admin"];
            var expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{admin["username"]}:{admin["password"]}"));
            if (context.Request.Headers["Authorization"] != expected)
            {
                response.StatusCode = 401;
                response.AddHeader("WWW-Authenticate", "Basic realm=\"cluster\"");
                return;
            }
            var body = JsonNode.Parse(new StreamReader(context.Request.InputStream).ReadToEnd()).AsObject();
            var reply = new JsonObject { ["id"] = body["id"]?.DeepClone() };
            try
            {
                reply["result"] = Call((string)body["method"], body["params"] as JsonObject ?? new JsonObject())?.DeepClone();
            }
            catch (RpcException ex)
            {
                reply["error"] = new JsonObject { ["name"] = ex.Name, ["code"] = 500, ["message"] = ex.Message };
            }
            var bytes = Encoding.UTF8.GetBytes(reply.ToJsonString());
            response.ContentType = "application/json";
            response.OutputStream.Write(bytes);
        }

        /// <summary>
        /// SnmpSendTestTraps, RestartNetworking, RestartServices and TestLdapAuthentication only
        /// build a reply from the request and the state here; unlike the cluster, the stub sends no
        /// traps, restarts nothing and contacts no LDAP server.
        /// </summary>
        public JsonNode Call(string method, JsonObject p) => method switch
        {
            // Documents, returned as stored.
            "GetClusterInfo" => Wrap("clusterInfo", _state["clusterInfo"]),
            "GetClusterVersionInfo" => Copy(_state["clusterVersionInfo"]),
            "GetClusterCapacity" => Wrap("clusterCapacity", _state["clusterCapacity"]),
            "GetClusterStats" => Wrap("clusterStats", _state["clusterStats"]),
            "GetClusterFullThreshold" => Copy(_state["clusterFullThreshold"]),
            "GetClusterMasterNodeID" => Copy(_state["clusterMasterNodeID"]),
            "GetBootstrapConfig" => Copy(_state["bootstrapConfig"]),
            "GetLimits" => Copy(_state["limits"]),
            "GetNtpInfo" => Copy(_state["ntpInfo"]),
            "GetLoginSessionInfo" => Wrap("loginSessionInfo", _state["loginSessionInfo"]),
            "GetSnmpInfo" => Copy(_state["snmpInfo"]),
            "GetSnmpACL" => Pick(Doc("snmpInfo"), "networks", "usmUsers"),
            "GetSnmpState" => Pick(Doc("snmpInfo"), "enabled", "snmpV3Enabled"),
            "GetSnmpTrapInfo" => Copy(_state["snmpTrapInfo"]),
            "GetRemoteLoggingHosts" => Wrap("remoteHosts", _state["remoteHosts"]),
            "GetSSLCertificate" => Copy(_state["sslCertificate"]),
            "GetNodeSSLCertificate" => Copy(_state["nodeSSLCertificate"]),
            "GetLdapConfiguration" => Wrap("ldapConfiguration", _state["ldapConfiguration"]),
            "GetConfig" => Wrap("config", _state["config"]),
            "GetClusterConfig" => Wrap("cluster", _state["config"]["cluster"]),
            "GetNetworkConfig" => Wrap("network", _state["config"]["network"]),
            "GetPendingOperation" => Copy(_state["pendingOperation"]),
            "ListTests" => Copy(_state["tests"]),
            "ListUtilities" => Copy(_state["utilities"]),
            "GetSystemStatus" => Copy(_state["systemStatus"]),
            "GetDefaultQoS" => Copy(_state["defaultQoS"]),
            "GetRawStats" => Copy(_state["rawStats"]),
            "GetCompleteStats" => Copy(_state["completeStats"]),
            "ListFibreChannelPortInfo" => Wrap("fibreChannelPortInfo", _state["fibreChannelPortInfo"]),
            "ListClusterAdmins" => Wrap("clusterAdmins", _state["clusterAdmins"]),
            "GetCurrentClusterAdmin" => Wrap("clusterAdmin", Items("clusterAdmins").FirstOrDefault(a => Key(a["username"]) == Key(_state["admin"]["username"]))),
            "ListServices" => Wrap("services", _state["services"]),
            "ListISCSISessions" => Wrap("sessions", _state["iscsiSessions"]),
            "ListFibreChannelSessions" => Wrap("sessions", _state["fibreChannelSessions"]),
            "ListNetworkInterfaces" => Wrap("interfaces", _state["networkInterfaces"]),
            "ListAccounts" => Wrap("accounts", _state["accounts"]),
            "ListDeletedVolumes" => Wrap("volumes", _state["deletedVolumes"]),
            "ListGroupSnapshots" => Wrap("groupSnapshots", _state["groupSnapshots"]),
            "ListSchedules" => Wrap("schedules", _state["schedules"]),
            "ListActiveNodes" => Wrap("nodes", _state["nodes"]),
            "ListPendingNodes" => Wrap("pendingNodes", _state["pendingNodes"]),
            "ListClusterPairs" => Wrap("clusterPairs", _state["clusterPairs"]),
            "ListBulkVolumeJobs" => Wrap("bulkVolumeJobs", _state["bulkVolumeJobs"]),
            "ListNodeStats" => new JsonObject { ["nodeStats"] = Wrap("nodes", _state["nodeStats"]) },
            "GetNodeStats" => Wrap("nodeStats", Find("nodeStats", "nodeID", p["nodeID"])),

            // Lists filtered by what the request names.
            "ListActiveVolumes" => Wrap("volumes", Array(Items("volumes")
                .Where(v => L(p, "startVolumeID") == null || (long)v["volumeID"] >= L(p, "startVolumeID"))
                .OrderBy(v => (long)v["volumeID"]).Take((int)(L(p, "limit") ?? int.MaxValue)))),
            "ListActivePairedVolumes" => Wrap("volumes", Array(Items("volumes").Where(v => v["volumePairs"]?.AsArray().Count > 0))),
            "ListSnapshots" => Wrap("snapshots", Array(Items("snapshots")
                .Where(s => Matches(p["volumeID"], s["volumeID"]) && Matches(p["snapshotID"], s["snapshotID"])))),
            "ListVolumeAccessGroups" => Wrap("volumeAccessGroups", Array(Items("volumeAccessGroups")
                .Where(g => L(p, "startVolumeAccessGroupID") == null || (long)g["volumeAccessGroupID"] >= L(p, "startVolumeAccessGroupID"))
                .Take((int)(L(p, "limit") ?? int.MaxValue)))),
            "ListInitiators" => Wrap("initiators", Array(Items("initiators").Where(i => In(p["initiators"], i["initiatorID"])))),
            "ListStorageContainers" => Wrap("storageContainers", Array(Items("storageContainers").Where(c => In(p["storageContainerIDs"], c["storageContainerID"])))),
            "ListVirtualNetworks" => Wrap("virtualNetworks", Array(Items("virtualNetworks")
                .Where(n => In(p["virtualNetworkIDs"], n["virtualNetworkID"]) && In(p["virtualNetworkTags"], n["virtualNetworkTag"])))),
            "ListClusterFaults" => Wrap("faults", Array(Items("faults").Where(f => Key(p["faultTypes"]) switch
            {
                "current" => !(bool)f["resolved"],
                "resolved" => (bool)f["resolved"],
                _ => true
            }))),
            "ListEvents" => Wrap("events", Array(Items("events")
                .Where(e => (L(p, "startEventID") ?? 0) <= (long)e["eventID"] && (long)e["eventID"] <= (L(p, "endEventID") ?? long.MaxValue))
                .Take((int)(L(p, "maxEvents") ?? int.MaxValue)))),
            "GetClusterState" => Wrap("nodes", Array(Items("nodes").Select(n => new JsonObject
            {
                ["mip"] = Copy(n["mip"]), ["state"] = "Active", ["cluster"] = Copy(_state["clusterInfo"]["name"])
            }))),
            "GetVolumeAccessGroupLunAssignments" => Wrap("volumeAccessGroupLunAssignments", LunAssignments(p["volumeAccessGroupID"])),
            "GetAccountEfficiency" => Find("accounts", "accountID", p["accountID"]) == null ? null : Copy(_state["efficiency"]),
            "GetAsyncResult" => Copy(_state["asyncResults"][Key(p["asyncHandle"])] ?? throw new RpcException("xAsyncHandleNotFound", $"No async handle {Key(p["asyncHandle"])}")),

            // Accounts.
            "AddAccount" => new JsonObject { ["accountID"] = Add("accounts", "accountID", new JsonObject
            {
                ["username"] = Copy(p["username"]), ["status"] = "active", ["volumes"] = new JsonArray(),
                ["initiatorSecret"] = Copy(p["initiatorSecret"]) ?? Secret(), ["targetSecret"] = Copy(p["targetSecret"]) ?? Secret(),
                ["attributes"] = Copy(p["attributes"]) ?? new JsonObject()
            })["accountID"].DeepClone() },
            "ModifyAccount" => Set(Find("accounts", "accountID", p["accountID"]), p, "username", "status", "initiatorSecret", "targetSecret", "attributes"),
            "RemoveAccount" => Remove("accounts", "accountID", p["accountID"]),

            // Cluster settings.
            "SetLoginBanner" => Wrap("loginBanner", Set(Doc("loginBanner"), p, "banner", "enabled")),
            "SetSnmpInfo" => Set(Doc("snmpInfo"), p, "networks", "usmUsers", "enabled", "snmpV3Enabled"),
            "SetSnmpACL" => Set(Doc("snmpInfo"), p, "networks", "usmUsers"),
            "SetSnmpTrapInfo" => Set(Doc("snmpTrapInfo"), p, "trapRecipients", "clusterFaultTrapsEnabled", "clusterFaultResolvedTrapsEnabled", "clusterEventTrapsEnabled"),
            "DisableSnmp" => Set(Doc("snmpInfo"), new JsonObject { ["enabled"] = false }, "enabled"),
            "SnmpSendTestTraps" => new JsonObject { ["status"] = "complete" },
            "EnableEncryptionAtRest" => Set(Doc("clusterInfo"), new JsonObject { ["encryptionAtRestState"] = "enabled" }, "encryptionAtRestState"),
            "DisableEncryptionAtRest" => Set(Doc("clusterInfo"), new JsonObject { ["encryptionAtRestState"] = "disabled" }, "encryptionAtRestState"),
            "SetRemoteLoggingHosts" => Set(_state, p, "remoteHosts"),
            "SetSSLCertificate" => Set(Doc("sslCertificate"), p, "certificate"),
            "SetNtpInfo" => Set(Doc("ntpInfo"), p, "servers", "broadcastclient"),
            "SetLoginSessionInfo" => Set(Doc("loginSessionInfo"), p, "timeout"),
            "ModifyClusterFullThreshold" => Set(Doc("clusterFullThreshold"), p, "stage2AwareThreshold", "stage3BlockThresholdPercent", "maxMetadataOverProvisionFactor"),
            "ClearClusterFaults" => new JsonObject { ["clearedFaultIDs"] = ClearFaults(Key(p["faultTypes"]) ?? "resolved") },
            "TestLdapAuthentication" => new JsonObject
            {
                ["userDN"] = $"uid={Key(p["username"])},{Key((p["ldapConfiguration"] ?? _state["ldapConfiguration"])["userSearchBaseDN"])}",
                ["groups"] = new JsonArray()
            },
            "ModifyVirtualNetwork" => new JsonObject { ["virtualNetworkID"] = Set(p["virtualNetworkID"] != null
                ? Find("virtualNetworks", "virtualNetworkID", p["virtualNetworkID"])
                : Find("virtualNetworks", "virtualNetworkTag", p["virtualNetworkTag"]), p, "addressBlocks", "name", "netmask", "svip", "attributes")["virtualNetworkID"].DeepClone() },

            // Cluster pairs.
            "StartClusterPairing" => StartClusterPairing(),
            "RemoveClusterPair" => new JsonObject { ["clusterPairID"] = Copy(Remove("clusterPairs", "clusterPairID", p["clusterPairID"])["clusterPairID"]) },

            // Nodes.
            "AddNodes" => Wrap("nodes", Array(p["pendingNodes"].AsArray().Select(id =>
            {
                var pending = Remove("pendingNodes", "pendingNodeID", id);
                var node = Add("nodes", "nodeID", Pick(pending, "name", "mip", "sip", "softwareVersion"));
                return new JsonObject { ["nodeID"] = Copy(node["nodeID"]), ["pendingNodeID"] = Copy(id) };
            }))),
            "RestartNetworking" => new JsonObject { ["status"] = "restarted", ["force"] = Copy(p["force"]) },
            "RestartServices" => new JsonObject { ["service"] = Copy(p["service"]), ["action"] = Copy(p["action"]), ["status"] = "complete" },
            "CreateSupportBundle" => new JsonObject
            {
                ["details"] = new JsonObject
                {
                    ["bundleName"] = Copy(p["bundleName"]) ?? "supportbundle", ["extraArgs"] = Copy(p["extraArgs"]) ?? "",
                    ["timeoutSec"] = Copy(p["timeoutSec"]) ?? 1500,
                    ["url"] = new JsonArray($"https://{Key(Items("nodes").First()["mip"])}/config/supportbundles/{Key(p["bundleName"]) ?? "supportbundle"}.tar.gz")
                }
            },

            // Initiators and storage containers.
            "CreateInitiators" => Wrap("initiators", Array(p["initiators"].AsArray().Select(i => JoinGroup(Add("initiators", "initiatorID", new JsonObject
            {
                ["initiatorName"] = Copy(i["name"]), ["alias"] = Copy(i["alias"]) ?? "", ["volumeAccessGroups"] = new JsonArray(),
                ["attributes"] = Copy(i["attributes"]) ?? new JsonObject()
            }), i["volumeAccessGroupID"])))),
            "ModifyInitiators" => Wrap("initiators", Array(p["initiators"].AsArray().Select(i =>
                JoinGroup(Set(Find("initiators", "initiatorID", i["initiatorID"]), i.AsObject(), "alias", "attributes"), i["volumeAccessGroupID"])))),
            "DeleteInitiators" => ForEach(p["initiators"], id =>
            {
                var initiator = Remove("initiators", "initiatorID", id);
                foreach (var group in Items("volumeAccessGroups"))
                {
                    Without(group, "initiators", initiator["initiatorName"]);
                    Without(group, "initiatorIDs", id);
                }
            }),
            "DeleteStorageContainers" => ForEach(p["storageContainerIDs"], id => Remove("storageContainers", "storageContainerID", id)),

            // Volumes.
            "ModifyVolume" => Wrap("volume", ModifyVolume(p)),
            "DeleteVolume" => ForEach(new JsonArray(Copy(p["volumeID"])), id =>
            {
                var volume = Remove("volumes", "volumeID", id);
                volume["status"] = "deleted";
                Items("deletedVolumes").Add(volume);
                foreach (var group in Items("volumeAccessGroups").Where(g => Without(g, "volumes", id)))
                {
                    group["deletedVolumes"].AsArray().Add(Copy(id));
                }
            }),
            "PurgeDeletedVolume" => Remove("deletedVolumes", "volumeID", p["volumeID"]) == null ? null : new JsonObject(),
            "PurgeDeletedVolumes" => ForEach(Array(Items("deletedVolumes")
                .Where(v => In(p["accountIDs"], v["accountID"]) && (p["volumeAccessGroupIDs"] == null
                    || Items("volumeAccessGroups").Any(g => In(p["volumeAccessGroupIDs"], g["volumeAccessGroupID"]) && Contains(g["deletedVolumes"], v["volumeID"]))))
                .Select(v => v["volumeID"].DeepClone())), id => Remove("deletedVolumes", "volumeID", id)),
            "CloneVolume" => CloneVolume(p),
            "StartBulkVolumeWrite" => StartBulkVolumeWrite(p),
            "RemoveVolumePair" => new JsonObject { ["volumeID"] = Copy(Set(Find("volumes", "volumeID", p["volumeID"]), new JsonObject { ["volumePairs"] = new JsonArray() }, "volumePairs")["volumeID"]) },
            "ModifyVolumePair" => Set(VolumePair(p["volumeID"]), p, "pausedManual", "mode") == null ? null : new JsonObject(),

            // Snapshots and schedules.
            "CreateSnapshot" => CreateSnapshot(p),
            "DeleteSnapshot" => Remove("snapshots", "snapshotID", p["snapshotID"]) == null ? null : new JsonObject(),
            "RollbackToSnapshot" => RollbackToSnapshot(p),
            "DeleteGroupSnapshot" => DeleteGroupSnapshot(p),
            "ModifySchedule" => ModifySchedule(p["schedule"].AsObject()),

            // Volume access groups.
            "CreateVolumeAccessGroup" => CreateVolumeAccessGroup(p),
            "ModifyVolumeAccessGroup" => Set(Find("volumeAccessGroups", "volumeAccessGroupID", p["volumeAccessGroupID"]), p, "name", "attributes", "initiators", "volumes") == null ? null : new JsonObject(),
            "AddVolumesToVolumeAccessGroup" => Wrap("volumeAccessGroup", Change(p, "volumes", (group, id) => { if (!Contains(group["volumes"], id)) group["volumes"].AsArray().Add(Copy(id)); })),
            "RemoveVolumesFromVolumeAccessGroup" => Wrap("volumeAccessGroup", Change(p, "volumes", (group, id) => Without(group, "volumes", id))),
            "RemoveInitiatorsFromVolumeAccessGroup" => Wrap("volumeAccessGroup", Change(p, "initiators", (group, name) => Without(group, "initiators", name))),
            "DeleteVolumeAccessGroup" => Remove("volumeAccessGroups", "volumeAccessGroupID", p["volumeAccessGroupID"]) == null ? null : new JsonObject(),
            "ModifyVolumeAccessGroupLunAssignments" => Set(LunAssignments(p["volumeAccessGroupID"]), p, "lunAssignments"),

            // QoS policies.
            "ModifyQoSPolicy" => Wrap("qosPolicy", ModifyQoS(Set(Find("qosPolicies", "qosPolicyID", p["qosPolicyID"]), p, "name"), p["qos"])),
            "DeleteQoSPolicy" => Remove("qosPolicies", "qosPolicyID", p["qosPolicyID"]) == null ? null : new JsonObject(),

            _ => throw new RpcException("xUnknownAPIMethod", $"Unknown API method: {method}")
        };

        private JsonNode CloneVolume(JsonObject p)
        {
            var source = Find("volumes", "volumeID", p["volumeID"]);
            if (p["snapshotID"] != null)
            {
                Find("snapshots", "snapshotID", p["snapshotID"]);
            }
            var clone = Add("volumes", "volumeID", Pick(source, "accountID", "totalSize", "access", "qos", "qosPolicyID"));
            Set(clone, p, "name", "access", "attributes");
            Set(clone, new JsonObject { ["accountID"] = Copy(p["newAccountID"]), ["totalSize"] = Copy(p["newSize"]) }, "accountID", "totalSize");
            DescribeVolume(clone);
            // The clone's async result is stored as complete at once, and the volume already
            // exists. The cluster instead copies data in the background, and GetAsyncResult
            // reports the clone as running until it finishes.
            var handle = NextAsyncHandle();
            _state["asyncResults"][handle.ToString()] = new JsonObject
            {
                ["status"] = "complete", ["resultType"] = "Clone", ["createTime"] = Now(), ["lastUpdateTime"] = Now(),
                ["result"] = new JsonObject { ["message"] = "Clone complete", ["volumeID"] = Copy(clone["volumeID"]), ["cloneID"] = handle }
            };
            return new JsonObject { ["volumeID"] = Copy(clone["volumeID"]), ["cloneID"] = handle, ["asyncHandle"] = handle };
        }

        private JsonNode StartBulkVolumeWrite(JsonObject p)
        {
            var volume = Find("volumes", "volumeID", p["volumeID"]);
            var key = Guid.NewGuid().ToString("N").Substring(0, 12);
            Add("bulkVolumeJobs", "bulkVolumeID", new JsonObject
            {
                ["srcVolumeID"] = Copy(volume["volumeID"]), ["status"] = "running", ["type"] = "write",
                ["format"] = Copy(p["format"]), ["key"] = key, ["percentComplete"] = 0
            });
            var handle = NextAsyncHandle();
            // The job and its async result stay running with percentComplete 0, and no data is
            // transferred. On the cluster the bulk job progresses and completes.
            _state["asyncResults"][handle.ToString()] = new JsonObject { ["status"] = "running", ["resultType"] = "BulkVolume", ["createTime"] = Now() };
            return new JsonObject { ["asyncHandle"] = handle, ["key"] = key, ["url"] = $"https://{Key(_state["clusterInfo"]["svip"])}/bulkvolume/{key}" };
        }

        private JsonNode CreateSnapshot(JsonObject p)
        {
            var volume = Find("volumes", "volumeID", p["volumeID"]);
            var snapshot = Add("snapshots", "snapshotID", new JsonObject
            {
                ["volumeID"] = Copy(volume["volumeID"]), ["name"] = Copy(p["name"]) ?? Now(), ["createTime"] = Now(),
                ["status"] = "done", ["totalSize"] = Copy(volume["totalSize"]), ["attributes"] = Copy(p["attributes"]) ?? new JsonObject()
            });
            // The checksum is the fixed "0x0", whereas the cluster computes one from the
            // snapshot's data.
            return new JsonObject { ["snapshotID"] = Copy(snapshot["snapshotID"]), ["snapshot"] = Copy(snapshot), ["checksum"] = "0x0" };
        }

        private JsonNode RollbackToSnapshot(JsonObject p)
        {
            var volume = Find("volumes", "volumeID", p["volumeID"]);
            var snapshot = Find("snapshots", "snapshotID", p["snapshotID"]);
            var result = new JsonObject { ["checksum"] = "0x0" };
            if (p["saveCurrentState"]?.GetValue<bool>() == true)
            {
                result["snapshotID"] = CreateSnapshot(p)["snapshotID"].DeepClone();
            }
            // Rollback here only copies the snapshot's totalSize onto the volume. The cluster
            // restores the volume's data to the snapshot.
            volume["totalSize"] = Copy(snapshot["totalSize"]);
            return result;
        }

        private JsonNode DeleteGroupSnapshot(JsonObject p)
        {
            var group = Remove("groupSnapshots", "groupSnapshotID", p["groupSnapshotID"]);
            if (p["saveMembers"]?.GetValue<bool>() != true)
            {
                foreach (var member in group["members"].AsArray())
                {
                    Items("snapshots").Remove(Items("snapshots").FirstOrDefault(s => Key(s["snapshotID"]) == Key(member["snapshotID"])));
                }
            }
            return new JsonObject();
        }

        private JsonNode ModifySchedule(JsonObject schedule)
        {
            var stored = Find("schedules", "scheduleID", schedule["scheduleID"]);
            if (schedule["toBeDeleted"]?.GetValue<bool>() == true)
            {
                Items("schedules").Remove(stored);
                return new JsonObject();
            }
            Set(stored, schedule, schedule.Select(kv => kv.Key).ToArray());
            return new JsonObject { ["schedule"] = Copy(stored) };
        }

        private JsonNode CreateVolumeAccessGroup(JsonObject p)
        {
            var group = Add("volumeAccessGroups", "volumeAccessGroupID", new JsonObject
            {
                ["name"] = Copy(p["name"]), ["initiators"] = Copy(p["initiators"]) ?? new JsonArray(), ["initiatorIDs"] = new JsonArray(),
                ["volumes"] = Copy(p["volumes"]) ?? new JsonArray(), ["deletedVolumes"] = new JsonArray(),
                ["attributes"] = Copy(p["attributes"]) ?? new JsonObject()
            });
            return new JsonObject { ["volumeAccessGroupID"] = Copy(group["volumeAccessGroupID"]), ["volumeAccessGroup"] = Copy(group) };
        }

        private JsonObject ModifyVolume(JsonObject p)
        {
            var volume = Set(Find("volumes", "volumeID", p["volumeID"]), p, "accountID", "access", "totalSize", "attributes");
            if (p["qosPolicyID"] != null)
            {
                volume["qosPolicyID"] = Copy(p["qosPolicyID"]);
                volume["qos"] = Copy(Find("qosPolicies", "qosPolicyID", p["qosPolicyID"])["qos"]);
            }
            else if (p["associateWithQoSPolicy"]?.GetValue<bool>() == false)
            {
                volume["qosPolicyID"] = null;
            }
            if (p["setCreateTime"] != null)
            {
                volume["createTime"] = Copy(p["setCreateTime"]);
            }
            return ModifyQoS(volume, p["qos"]);
        }

        private JsonObject ModifyQoS(JsonObject item, JsonNode qos)
        {
            if (qos != null)
            {
                item["qos"] ??= new JsonObject();
                Set(item["qos"].AsObject(), qos.AsObject(), "minIOPS", "maxIOPS", "burstIOPS", "burstTime");
            }
            return item;
        }

        private JsonNode StartClusterPairing()
        {
            var pair = Add("clusterPairs", "clusterPairID", new JsonObject { ["clusterName"] = "", ["mvip"] = "", ["status"] = "Requested" });
            var key = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{Key(_state["clusterInfo"]["uniqueID"])}:{Key(pair["clusterPairID"])}"));
            return new JsonObject { ["clusterPairID"] = Copy(pair["clusterPairID"]), ["clusterPairingKey"] = key };
        }

        private JsonArray ClearFaults(string faultTypes)
        {
            var cleared = Items("faults").Where(f => faultTypes == "all" || (bool)f["resolved"] == (faultTypes == "resolved")).ToList();
            foreach (var fault in cleared)
            {
                Items("faults").Remove(fault);
            }
            return Array(cleared.Select(f => f["clusterFaultID"].DeepClone()));
        }

        private JsonObject LunAssignments(JsonNode volumeAccessGroupID)
        {
            Find("volumeAccessGroups", "volumeAccessGroupID", volumeAccessGroupID);
            var assignments = Items("lunAssignments").FirstOrDefault(a => Key(a["volumeAccessGroupID"]) == Key(volumeAccessGroupID))?.AsObject();
            if (assignments == null)
            {
                assignments = new JsonObject { ["volumeAccessGroupID"] = Copy(volumeAccessGroupID), ["lunAssignments"] = new JsonArray(), ["deletedLunAssignments"] = new JsonArray() };
                Items("lunAssignments").Add(assignments);
            }
            return assignments;
        }

        private JsonObject VolumePair(JsonNode volumeID) =>
            Find("volumes", "volumeID", volumeID)["volumePairs"]?.AsArray().FirstOrDefault()?.AsObject()
            ?? throw new RpcException("xVolumePairDoesNotExist", $"Volume {Key(volumeID)} is not paired");

        /// <summary>Adds an initiator to the volume access group named, if any.</summary>
        private JsonObject JoinGroup(JsonObject initiator, JsonNode volumeAccessGroupID)
        {
            if (volumeAccessGroupID != null)
            {
                var group = Find("volumeAccessGroups", "volumeAccessGroupID", volumeAccessGroupID);
                group["initiators"].AsArray().Add(Copy(initiator["initiatorName"]));
                group["initiatorIDs"].AsArray().Add(Copy(initiator["initiatorID"]));
                initiator["volumeAccessGroups"] = new JsonArray(Copy(volumeAccessGroupID));
            }
            return initiator;
        }

        /// <summary>Applies change to the volume access group for each value of the request's list.</summary>
        private JsonObject Change(JsonObject p, string list, Action<JsonObject, JsonNode> change)
        {
            var group = Find("volumeAccessGroups", "volumeAccessGroupID", p["volumeAccessGroupID"]);
            foreach (var value in p[list]?.AsArray() ?? new JsonArray())
            {
                change(group, value);
            }
            return group;
        }

        private void DescribeVolume(JsonObject volume)
        {
            var id = (long)volume["volumeID"];
            volume["createTime"] = Now();
            volume["status"] = "active";
            volume["iqn"] = $"iqn.2010-01.com.standin:{Key(_state["clusterInfo"]["uniqueID"])}.{Key(volume["name"])}.{id}";
            volume["scsiNAADeviceID"] = $"6f47acc10000000073746931{id:x8}00";
            volume["volumeAccessGroups"] = new JsonArray();
            volume["volumePairs"] = new JsonArray();
            volume["attributes"] ??= new JsonObject();
        }

        private long NextAsyncHandle() => _state["asyncResults"].AsObject().Select(kv => long.Parse(kv.Key)).DefaultIfEmpty(0).Max() + 1;

        private JsonArray Items(string key) => _state[key].AsArray();

        private JsonObject Doc(string key) => _state[key].AsObject();

        /// <summary>The item whose idField is id, or the error that names the ID.</summary>
        private JsonObject Find(string key, string idField, JsonNode id) =>
            Items(key).FirstOrDefault(i => Key(i[idField]) == Key(id))?.AsObject()
            ?? throw new RpcException($"x{char.ToUpperInvariant(idField[0])}{idField.Substring(1)}DoesNotExist", $"{idField} {Key(id)} does not exist");

        /// <summary>Stores item under a new ID, one past the highest ever used, as IDs are never reused.</summary>
        private JsonObject Add(string key, string idField, JsonObject item)
        {
            var used = Items(key).Concat(key == "volumes" ? Items("deletedVolumes") : Enumerable.Empty<JsonNode>()).Select(i => (long)i[idField]);
            var lastIDs = (_state["lastIDs"] ??= new JsonObject()).AsObject();
            lastIDs[key] = Math.Max(used.DefaultIfEmpty(0).Max(), (long?)lastIDs[key] ?? 0) + 1;
            item[idField] = lastIDs[key].DeepClone();
            Items(key).Add(item);
            return item;
        }

        private JsonObject Remove(string key, string idField, JsonNode id)
        {
            var item = Find(key, idField, id);
            Items(key).Remove(item);
            return item;
        }

        private static JsonObject ForEach(JsonNode ids, Action<JsonNode> action)
        {
            foreach (var id in ids?.AsArray().ToList() ?? new List<JsonNode>())
            {
                action(id);
            }
            return new JsonObject();
        }

        /// <summary>Copies the keys that the request gives into item, and returns the item.</summary>
        private static JsonObject Set(JsonObject item, JsonObject p, params string[] keys)
        {
            foreach (var key in keys.Where(k => p[k] != null))
            {
                item[key] = Copy(p[key]);
            }
            return item;
        }

        private static JsonObject Pick(JsonObject item, params string[] keys)
        {
            var picked = new JsonObject();
            foreach (var key in keys)
            {
                picked[key] = Copy(item[key]);
            }
            return picked;
        }

        /// <summary>Takes value out of item's list; true if it was there.</summary>
        private static bool Without(JsonNode item, string list, JsonNode value)
        {
            var array = item[list].AsArray();
            var found = array.FirstOrDefault(v => Key(v) == Key(value));
            return found != null && array.Remove(found);
        }

        private static bool Contains(JsonNode list, JsonNode value) => list?.AsArray().Any(v => Key(v) == Key(value)) == true;

        /// <summary>True when no filter list is given, or the value is in it.</summary>
        private static bool In(JsonNode filter, JsonNode value) => filter == null || Contains(filter, value);

        private static bool Matches(JsonNode filter, JsonNode value) => filter == null || Key(filter) == Key(value);

        private static JsonObject Wrap(string name, JsonNode value) => new JsonObject { [name] = Copy(value) };

        private static JsonArray Array(IEnumerable<JsonNode> items) => new JsonArray(items.Select(Copy).ToArray());

        private static JsonNode Copy(JsonNode node) => node?.DeepClone();

        private static long? L(JsonObject p, string key) => p[key] == null ? null : (long)p[key];

        private static string Key(JsonNode node) =>
            node is JsonValue value && value.TryGetValue<string>(out var text) ? text : node?.ToJsonString();

        private static string Now() => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");

        private static string Secret() => Guid.NewGuid().ToString("N").Substring(0, 16);
    }
}
