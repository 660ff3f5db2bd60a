/*
 * Lists initiators from the cluster with one ListInitiators call per record and writes them to the
 * pipeline. Only the ID parameter set narrows the request itself. The Name, Alias and
 * VolumeAccessGroup sets fetch the full listing and pick matches locally. BeginProcessing checks
 * the connection once, before any ProcessRecord call runs.
 */
using System;
using System.Linq;

using System.Management.Automation;

using PelroTo.Core;
using PelroTo.Core.Helpers;
using PelroTo.Core.Objects;
using PelroTo.Element.Api;

namespace PelroTo.StorageContainers
{
    /// <summary>
    /// Get-SFInitiator
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "SFInitiator", DefaultParameterSetName="ID")]
    public class GetInitiator : SFCmdlet
    {
        /// <summary>
        /// In the default ID set this array is copied straight into the request, and it stays null
        /// when no IDs are bound.
        /// </summary>
        [Parameter(Mandatory=false, Position=0, HelpMessage="The IDs of the initiators to retrieve.", ParameterSetName = "ID")]
        public long[] InitiatorID { get; set; }

        [Parameter(Mandatory = false, Position = 0, HelpMessage = "The name of the initiator (IQN or WWPN) to retrieve.", ParameterSetName = "Name")]
        public string Name { get; set; }

        [Parameter(Mandatory = false, Position = 0, HelpMessage = "The friendly name to of the initiator to retrieve.", ParameterSetName = "Alias")]
        public string Alias { get; set; }

        [Parameter(Mandatory = false, Position = 0, HelpMessage = "The ID of the volume access group in the initiator to retrieve.", ParameterSetName = "VolumeAccessGroup")]
        public long VolumeAccessGroupID { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            this.CheckConnection(9f, PelroToUtilities.SFEndPoint.Cluster);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            ListInitiatorsRequest request = new ListInitiatorsRequest();
            // Only the ID set puts anything on the request; the other sets send it empty and
            // filter the reply afterwards.
            switch (this.ParameterSetName)
            {
                case "ID":
                    request.Initiators = this.InitiatorID;
                    break;
            }
            var result = this.SendRequest<ListInitiatorsResult>("ListInitiators", request);

            switch (this.ParameterSetName)
            {
                case "Name":
                    // Matching is ordinal and ignores case, so an initiator stored as IQN.A
                    // matches a Name of iqn.a. SelectMany flattens the initiators of every entry
                    // in result into one sequence, and passing true makes WriteObject emit each
                    // initiator separately.
                    this.WriteObject(result.SelectMany(obj => obj.Result.Initiators.Where(i => string.Equals(i.InitiatorName, this.Name, StringComparison.OrdinalIgnoreCase))), true);
                    break;

                case "Alias":
                    this.WriteObject(result.SelectMany(obj => obj.Result.Initiators.Where(i => string.Equals(i.Alias, this.Alias, StringComparison.OrdinalIgnoreCase))), true);
                    break;

                case "VolumeAccessGroup":
                    // Keeps an initiator only when its VolumeAccessGroups list holds the given ID,
                    // so an initiator in groups 2 and 4 is written for 4 but not for 3.
                    this.WriteObject(result.SelectMany(obj => obj.Result.Initiators.Where(i => i.VolumeAccessGroups.Contains(this.VolumeAccessGroupID))), true);
                    break;

                case "ID":
                    this.WriteObject(result.SelectMany(obj => obj.Result.Initiators), true);
                    break;
            }
        }
    }
}
