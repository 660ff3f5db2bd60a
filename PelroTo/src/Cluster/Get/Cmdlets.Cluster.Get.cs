/*
 * PowerShell Get cmdlets that each read one kind of cluster or node information from the storage
 * API and write it to the pipeline. Every cmdlet follows the same two-step order: BeginProcessing
 * calls CheckConnection with a number and, for some, an endpoint kind, and then ProcessRecord
 * sends one named method through SendRequest<T>. SendRequest returns a list of SFWrapper results,
 * and the cmdlet writes each wrapper's Result, or one property of it, with enumeration on.
 * GetSFClusterFault and GetSFEvent fetch a full list and then filter and order it on the client
 * before writing.
 */
#pragma warning disable 1591

using System;
using System.Management.Automation;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PelroTo.Core;
using PelroTo.Core.Helpers;
using PelroTo.Core.Objects;
using PelroTo.Element.Api;

namespace PelroTo.Cluster.Get
{
    /// <summary>
    /// The connection check here passes SFEndPoint.Both, so this cmdlet accepts either endpoint
    /// kind, unlike most cmdlets below, which use the default.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "SFBootstrapConfig",SupportsShouldProcess=true,ConfirmImpact=ConfirmImpact.Medium)]
    public class GetSFBootstrapConfig : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7, PelroToUtilities.SFEndPoint.Both);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            // No request object is passed. Each wrapper returned for the call is handled in turn,
            // so the loop writes one result per wrapper.
            foreach (var objFromApi in SendRequest<GetBootstrapConfigResult>("GetBootstrapConfig", null, true, true))
            {
                // With enumeration on, a collection Result is written element by element; a single
                // object is written as one item.
                WriteObject(objFromApi.Result,true);
            }
        }
    }

    [Cmdlet(VerbsCommon.Get, "SFClusterAdmin")]
    public class GetSFClusterAdmin : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            foreach (var objFromApi in SendRequest<ListClusterAdminsResult>("ListClusterAdmins"))
            {
                // Only the ClusterAdmins collection is written, not the enclosing result, so the
                // pipeline receives one admin record per element.
                WriteObject(objFromApi.Result.ClusterAdmins,true);
            }
        }
    }
    [Cmdlet(VerbsCommon.Get, "SFClusterCapacity")]
    public class GetSFClusterCapacity : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            foreach (var objFromApi in SendRequest<GetClusterCapacityResult>("GetClusterCapacity"))
            {
                WriteObject(objFromApi.Result.ClusterCapacity,true);
            }
        }
    }

    [Cmdlet(VerbsCommon.Get, "SFClusterFault",DefaultParameterSetName= "FaultType")]
    public class GetSFClusterFault : SFCmdlet
    {
        private string[] _faultType;

        #region Parameters
        /// <summary>
        /// ValueFromRemainingArguments lets several positional values fill the array, for example
        /// "current resolved". ValidateSet limits each element to the three names, in any case.
        /// </summary>
        [Parameter(Position = 0, ParameterSetName = "FaultType", Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = true,  HelpMessage = "Specify the fault type to retrieve faults on.")]
        [ValidateNotNullOrEmpty]
        [ValidatePattern("[A-Za-z]+")]
        [ValidateSet("all", "current", "resolved", IgnoreCase=true)]
        public string[] FaultType
        {
            get { return (_faultType); }
            set { _faultType = value; }
        }
        #endregion

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // The server is always asked for "all" faults, whatever the caller chose. Narrowing to
            // current or resolved happens afterwards in ProcessByFaultType.
            var requestObj = new ListClusterFaultsRequest();
            requestObj.FaultTypes = "all";

            foreach (var objFromApi in SendRequest<ListClusterFaultsResult>("ListClusterFaults",requestObj))
            {
                // The cmdlet declares only the "FaultType" set, so the default branch is reached
                // only if binding reports some other set name.
                switch (ParameterSetName)
                {
                    case "FaultType":
                        ProcessByFaultType(objFromApi);
                        break;
                    default:
                        throw new ArgumentException("Invalid parameter set.");
                }
            }
        }

        /// <summary>
        /// Each filter value makes its own full pass over the fault list, so overlapping or
        /// repeated filters write the same fault more than once. For example, FaultType
        /// "all","current" writes every fault once and then every unresolved fault a second time.
        /// </summary>
        private void ProcessByFaultType(SFWrapper<ListClusterFaultsResult> objFromApi)
        {
            //If no fault type is given, write all faults.
            if (_faultType == null)
            {
                // No filter was bound, so the whole list is written and enumerated, giving the
                // same output as a single "all" filter.
                WriteObject(objFromApi.Result.Faults,true);
                return;
            }

            //Else, process filters
            foreach (string filter in _faultType)
            {
                //Faults not matching the filter
                var tempCurrentFaults = new List<ClusterFaultInfo>();
                foreach (var fault in objFromApi.Result.Faults)
                {
                    // Filters are lower-cased before matching, which pairs with the
                    // case-insensitive ValidateSet. The default branch is therefore reachable only
                    // for values that escaped validation.
                    switch (filter.ToLower())
                    {
                        case "all":
                            WriteObject(fault);
                            break;
                        case "current":
                            // "current" means not yet resolved, so a fault is written only when
                            // Resolved is false.
                            if(fault.Resolved)
                                tempCurrentFaults.Add(fault);
                            else
                                WriteObject(fault);
                            break;
                        case "resolved":
                            // "resolved" is the mirror case: a fault is written only when Resolved
                            // is true.
                            if(fault.Resolved)
                                WriteObject(fault);
                            else
                                tempCurrentFaults.Add(fault);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        private Dictionary<string, object> dicParameters = new Dictionary<string, object>();
    }

    [Cmdlet(VerbsCommon.Get, "SFClusterFullThreshold")]
    public class GetSFClusterFullThreshold : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            foreach (var objFromApi in SendRequest<GetClusterFullThresholdResult>("GetClusterFullThreshold"))
            {
                WriteObject(objFromApi.Result,true);
            }
        }
    }

    [Cmdlet(VerbsCommon.Get, "SFClusterInfo",DefaultParameterSetName = "Cluster")]
    public class GetSFClusterInfo : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            foreach (var objFromApi in SendRequest<GetClusterInfoResult>("GetClusterInfo"))
            {
                WriteObject(objFromApi.Result.ClusterInfo,true);
            }
        }
    }

    [Cmdlet(VerbsCommon.Get, "SFClusterMasterNodeID")]
    public class GetSFClusterMasterNodeID : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            foreach (var objFromApi in SendRequest<GetClusterMasterNodeIDResult>("GetClusterMasterNodeID"))
            {
                WriteObject(objFromApi.Result,true);
            }
        }
    }

    [Cmdlet(VerbsCommon.Get, "SFClusterPair")]
    public class GetSFClusterPair : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            foreach (var objFromApi in SendRequest<ListClusterPairsResult>("ListClusterPairs"))
            {
                WriteObject(objFromApi.Result.ClusterPairs,true);
            }
        }
    }

    [Cmdlet(VerbsCommon.Get, "SFClusterState")]
    public class GetSFClusterState : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            var objReq = new GetClusterStateRequest();
            // Force is set on every request. The Nodes collection of each result is enumerated, so
            // one object per node entry reaches the pipeline.
            objReq.Force = true;
            SendRequest<GetClusterStateResult>("GetClusterState",objReq).ForEach(delegate (SFWrapper<GetClusterStateResult> o){
                WriteObject(o.Result.Nodes, true);});
        }
    }

    [Cmdlet(VerbsCommon.Get, "SFClusterStats")]
    public class GetSFClusterStats : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            foreach (var objFromApi in SendRequest<GetClusterStatsResult>("GetClusterStats"))
            {
                WriteObject(objFromApi.Result.ClusterStats,true);
            }
        }
    }
    [Cmdlet(VerbsCommon.Get, "SFClusterVersionInfo")]
    public class GetSFClusterVersionInfo : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            foreach (var objFromApi in SendRequest<GetClusterVersionInfoResult>("GetClusterVersionInfo"))
            {
                WriteObject(objFromApi.Result,true);
            }
        }
    }

    [Cmdlet(VerbsCommon.Get, "SFCompleteStats")]
    public class GetSFCompleteStats : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            // The result is deserialized into a plain Hashtable rather than a typed result class,
            // so its keys are whatever the API returns.
            foreach (var objFromApi in SendRequest<Hashtable>("GetCompleteStats"))
            {
                WriteObject(objFromApi.Result, true);
            }
        }
    }

    [Cmdlet(VerbsCommon.Get, "SFCurrentClusterAdmin")]
    public class GetSFCurrentClusterAdmin : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            foreach (var objFromApi in SendRequest<GetCurrentClusterAdminResult>("GetCurrentClusterAdmin"))
            {
                // Only the ClusterAdmin property of the result is written, not the wrapper or the
                // whole result.
                WriteObject(objFromApi.Result.ClusterAdmin,true);
            }
        }
    }

    [Cmdlet(VerbsCommon.Get, "SFEvent", DefaultParameterSetName = "EventId")]
    public class GetSFEvent : SFCmdlet
    {
        #region Fields

        /// <summary>
        /// These three nullable fields are what the request and the filtering logic read. Null
        /// means the caller did not supply that parameter.
        /// </summary>
        long? startEventId;
        long? endEventId;
        long? maxEvents; 
        #endregion

        #region Parameters

        /// <summary>
        /// Both ID parameters copy into nullable fields, so HasValue later tells an omitted bound
        /// apart from an explicit 0.
        /// </summary>
        [Parameter(Position = 0, ParameterSetName = "EventId", Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false, HelpMessage = "Please enter a starting event ID")]
        [ValidateNotNullOrEmpty]
        [ValidatePattern("[0-9\\.]+")]
        public long StartEventID
        {
            // The getter reports 0 for an unset bound. Code that must know whether a bound was
            // given reads the field's HasValue instead of this property.
            get { return startEventId.GetValueOrDefault(); }
            set { startEventId = value; }
        }
        [Parameter(Position = 1, ParameterSetName = "EventId", Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false, HelpMessage = "Please enter an ending event ID")]
        [ValidateNotNullOrEmpty]
        [ValidatePattern("[0-9\\.]+")]
        public long EndEventID
        {
            get { return endEventId.GetValueOrDefault(); }
            set { endEventId = value; }
        }
        /// <summary>
        /// MaxEvents belongs to its own parameter set, so it cannot be combined with the ID bounds.
        /// When it is used, startEventId and endEventId stay null in the request.
        /// </summary>
        [Parameter(Position = 1, ParameterSetName = "MaxEvents", Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false, HelpMessage = "Please enter the maximum number of events to return")]
        [ValidatePattern("[0-9\\.]+")]
        public long MaxEvents
        {
            get { return maxEvents.GetValueOrDefault(); }
            set { maxEvents = value; }
        } 
        #endregion

        #region Cmdlet Methods

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();            
                // All three fields are copied into the request as they are, so unset values go out
                // as null and the server applies its own defaults for them.
                var obj = new ListEventsRequest();
                obj.StartEventID = startEventId;
                obj.EndEventID = endEventId;
                obj.MaxEvents = maxEvents;

                foreach (var objFromApi in SendRequest<ListEventsResult>("ListEvents", obj))
                {
                    switch (ParameterSetName)
                    {
                        case "EventId":
                            ProcessByID(objFromApi);
                            break;
                        // The "MaxEvents" set, and any other set name, skip ID filtering and write
                        // every returned event, newest ID first.
                        case "MaxEvents":
                        default:
                            WriteObject(ReOrderEvents(objFromApi.Result.Events), true);
                            break;
                    }
                }
            }        

        #endregion

        #region Local methods

        /// <summary>
        /// Event IDs are filtered on the client. The one-sided cases depend on exactly matching an
        /// event ID that the server returned. For example, with returned IDs 10 to 20, StartEventID
        /// 12 alone writes IDs 20 down to 12, but StartEventID 25 alone writes nothing.
        /// </summary>
        private void ProcessByID(SFWrapper<ListEventsResult> objFromApi)
        {
            List<EventInfo> arrObjEvents = new List<EventInfo>();
            bool matchStartEventId = false, matchEndEventId = false;
            // The low and high values start at the extremes, so the first event seen replaces both
            // of them.
            long lowEventId = Int64.MaxValue, highEventId = 0;

            foreach (var sfEvent in objFromApi.Result.Events)
            {
                if (sfEvent.EventID < lowEventId)
                    lowEventId = sfEvent.EventID;
                if (sfEvent.EventID > highEventId)
                    highEventId = sfEvent.EventID;

                // Comparing a long with a nullable long is false when the field is null, so an
                // unset bound never counts as a match.
                if (sfEvent.EventID == startEventId)
                    matchStartEventId = true;
                if (sfEvent.EventID == endEventId)
                    matchEndEventId = true;
            }

            // With neither bound supplied, every returned event is written in descending order.
            if (!startEventId.HasValue && !endEventId.HasValue)
            {
                var enumOrdered = ReOrderEvents(objFromApi.Result.Events);
                WriteObject(enumOrdered, true);
                return;
            }
            else if (!startEventId.HasValue && endEventId.HasValue)
            {
                //If no Start ID, and the specified End ID matches an existing event.
                if (matchEndEventId)
                {
                    arrObjEvents.AddRange(from sfEvent in objFromApi.Result.Events
                                             where sfEvent.EventID <= endEventId
                                             select sfEvent);

                    var enumOrdered = ReOrderEvents(arrObjEvents);
                    WriteObject(enumOrdered, true);
                    return;
                }
            }
            else if (startEventId.HasValue && !endEventId.HasValue)
            {
                // As with the end-only case, a start ID that matches no returned event produces no
                // output.
                if (matchStartEventId)
                {
                    arrObjEvents.AddRange(from sfEvent in objFromApi.Result.Events
                                             where sfEvent.EventID >= startEventId
                                             select sfEvent);

                    var enumOrdered = ReOrderEvents(arrObjEvents);
                    WriteObject(enumOrdered, true);
                    return;
                }
            }
            else if (startEventId.HasValue && endEventId.HasValue)
            {
                // With both bounds, no exact match is required, and the range includes both ends.
                // For example, start 12 and end 15 over IDs 10 to 20 write IDs 15, 14, 13 and 12.
                // If start is greater than end, the range is empty and nothing is written.
                arrObjEvents.AddRange(from sfEvent in objFromApi.Result.Events
                                        where (sfEvent.EventID >= startEventId && sfEvent.EventID <= endEventId)
                                        select sfEvent);

                var enumOrdered = ReOrderEvents(arrObjEvents);
                WriteObject(enumOrdered, true);
                return;
            }
        }

        /// <summary>
        /// The query is lazy and is evaluated only when WriteObject enumerates it. Output is always
        /// in descending EventID order, whatever order the server used.
        /// </summary>
        private static IOrderedEnumerable<EventInfo> ReOrderEvents(IEnumerable<EventInfo> matchedEvents)
        {
            //In the event Desc order gets changed
            var query = from e in matchedEvents
                        orderby e.EventID descending
                        select e;

            return query;
        } 
        #endregion
    }
    [Cmdlet(VerbsCommon.Get, "SFFibreChannelPortInfo")]
    public class GetSFFiberChannelPortInfo : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            // This cmdlet and GetSFLdapConfiguration pass 8 to CheckConnection, where the other
            // cmdlets here pass 7.
            CheckConnection(8);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            foreach (var objFromApi in SendRequest<ListFibreChannelPortInfoResult>("ListFibreChannelPortInfo"))
            {
                WriteObject(objFromApi.Result,true);
            }
        }
    }
    [Cmdlet(VerbsCommon.Get, "SFFibreChannelSession")]
    public class GetSFFiberChannelSession : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            foreach (var objFromApi in SendRequest<ListFibreChannelSessionsResult>("ListFibreChannelSessions"))
            {
                // Only the Sessions collection is written, one session per pipeline object.
                WriteObject(objFromApi.Result.Sessions,true);
            }
        }
    }

    [Cmdlet(VerbsCommon.Get, "SFIscsiSession", DefaultParameterSetName ="Cluster")]
    public class GetSFIscsiSession : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            // The request method name uses "ISCSI" casing, which differs from the cmdlet noun.
            // Each element of Sessions is written separately.
            foreach (var objFromApi in SendRequest<ListISCSISessionsResult>("ListISCSISessions"))
            {
                WriteObject(objFromApi.Result.Sessions,true);
            }
        }
    }

    [Cmdlet(VerbsCommon.Get, "SFLdapConfiguration")]
    public class GetSFLdapConfiguration : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(8);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            foreach (var objFromApi in SendRequest<GetLdapConfigurationResult>("GetLdapConfiguration"))
            {
                // Only the LdapConfiguration property of each result is written.
                WriteObject(objFromApi.Result.LdapConfiguration, true);
            }
        }
    }

    [Cmdlet(VerbsCommon.Get, "SFLimits")]
    public class GetSFLimits : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            foreach (var objFromApi in SendRequest<GetLimitsResult>("GetLimits"))
            {
                // The whole limits result object is written, not a property of it.
                WriteObject(objFromApi.Result,true);
            }
        }
    }

    [Cmdlet(VerbsCommon.Get, "SFLoginSessionInfo")]
    public class GetSFLoginSessionInfo : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            // The wrappers are collected into a list first, and then the LoginSessionInfo of each
            // one is projected. Enumerating the projection writes one object per wrapper; each
            // LoginSessionInfo itself is not flattened.
            List<SFWrapper<GetLoginSessionInfoResult>> nResult = SendRequest<GetLoginSessionInfoResult>("GetLoginSessionInfo");
            WriteObject(nResult.Select(obj => obj.Result.LoginSessionInfo), true);
        }
    }

    [Cmdlet(VerbsCommon.Get, "SFNetworkInterface")]
    public class GetSFNetworkInterface : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            // The connection check passes SFEndPoint.Node, so this cmdlet is tied to the node
            // endpoint rather than the default.
            CheckConnection(7, PelroToUtilities.SFEndPoint.Node);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            List<SFWrapper<ListNetworkInterfacesResult>> nResult = SendRequest<ListNetworkInterfacesResult>("ListNetworkInterfaces");
            // Each wrapper's whole Result is written as one object, so the interface list inside
            // it is not enumerated into separate pipeline items.
            WriteObject(nResult.Select(obj => obj.Result), true);
        }
    }

    [Cmdlet(VerbsCommon.Get, "SFNtpInfo")]
    public class GetSFNtpInfo : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            List<SFWrapper<GetNtpInfoResult>> nResult = SendRequest<GetNtpInfoResult>("GetNtpInfo");
            // The same projection pattern as above: one NTP result object per wrapper, written
            // unchanged.
            WriteObject(nResult.Select(obj => obj.Result), true);
        }
    }
}
#pragma warning restore 1591
