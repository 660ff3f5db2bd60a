/*
 * Creates one initiator per record by wrapping a single CreateInitiator in a
 * CreateInitiatorsRequest, then writes the initiators the cluster returns. The volume access group
 * is kept in a nullable field, so an unbound parameter reaches the request as null rather than
 * zero.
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
    /// New-SFInitiator
    /// </summary>
    [Cmdlet(VerbsCommon.New, "SFInitiator")]
    public class NewInitiator : SFCmdlet
    {
        [Parameter(Mandatory=true, HelpMessage="The name of the initiator (IQN or WWPN) to create.")]
        public string Name { get; set; }

        [Parameter(Mandatory=false, HelpMessage="The friendly name to assign to this initiator.")]
        public string Alias { get; set; }

        /// <summary>
        /// Null until VolumeAccessGroupID is bound. When it is unbound, the getter reports 0 while
        /// the request gets null; when it is bound to 5, both carry 5.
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

            // Reads the backing field, not the property, so an omitted group is not sent as 0;
            // Alias and Attributes go in as they are, null when unbound.
            var initiator = new CreateInitiator
            {
                Name = this.Name,
                Alias = this.Alias,

                VolumeAccessGroupID = this._volumeAccessGroupID,
                Attributes = this.Attributes,
            };

            var request = new CreateInitiatorsRequest
            {
                Initiators = new CreateInitiator[] { initiator }
            };

            var result = this.SendRequest<CreateInitiatorsResult>("CreateInitiators", request);

            // Each initiator in the response is written separately to the pipeline.
            this.WriteObject(result.SelectMany(obj => obj.Result.Initiators), true);
        }
    }
}
