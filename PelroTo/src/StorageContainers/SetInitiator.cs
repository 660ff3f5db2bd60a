/*
 * Modifies one initiator per record by sending a single ModifyInitiator inside a
 * ModifyInitiatorsRequest, then writes the initiators the cluster returns. The target comes from
 * InitiatorID, which piped objects can supply by property name. As in initiator creation, the
 * volume access group sits in a nullable field, so leaving it out sends null instead of 0.
 */
using System.Linq;
using System.Collections;

using System.Management.Automation;

using PelroTo.Core;
using PelroTo.Core.Helpers;
using PelroTo.Core.Objects;
using PelroTo.Element.Api;

namespace PelroTo.StorageContainers
{
    /// <summary>
    /// Set-SFInitiator
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "SFInitiator", SupportsShouldProcess=true, ConfirmImpact=ConfirmImpact.High)]
    public class SetInitiator : SFCmdlet
    {
        [Parameter(Mandatory=true, HelpMessage="The numeric ID of the initiator to modify.", ValueFromPipeline=true, ValueFromPipelineByPropertyName=true)]
        public long InitiatorID { get; set; }

        [Parameter(Mandatory=false, HelpMessage="The friendly name to assign to this initiator.")]
        public string Alias { get; set; }

        /// <summary>
        /// Null until bound; the property getter turns that into 0 for callers, but the request
        /// reads this field directly.
        /// </summary>
        private long? _volumeAccessGroupID = null;

        [Parameter(Mandatory=false, HelpMessage="The ID of the volume access group into to which this newly created initiator will be added.")]
        public long VolumeAccessGroupID
        {
            get { return this._volumeAccessGroupID ?? default(long); }
            set { this._volumeAccessGroupID = value; }
        }

        [Parameter(Mandatory=false, ValueFromPipeline=false, HelpMessage="A set of Hashtable attributes assigned to this initiator.")]
        public Hashtable Attributes { get; set; }


        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            this.CheckConnection(9f, PelroToUtilities.SFEndPoint.Cluster);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // Alias and Attributes are sent as null when not given, and the request carries only
            // this one initiator even though its array can hold more.
            var initiator = new ModifyInitiator
            {
                InitiatorID = this.InitiatorID,
                Alias = this.Alias,

                VolumeAccessGroupID = this._volumeAccessGroupID,
                Attributes = this.Attributes,
            };

            var request = new ModifyInitiatorsRequest
            {
                Initiators = new ModifyInitiator[] { initiator }
            };

            var result = this.SendRequest<ModifyInitiatorsResult>("ModifyInitiators", request);

            // Writes each returned initiator as its own pipeline object.
            this.WriteObject(result.SelectMany(obj => obj.Result.Initiators), true);
        }
    }
}
