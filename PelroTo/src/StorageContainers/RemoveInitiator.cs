/*
 * Deletes initiators, chosen either by numeric ID or by Initiator objects, through one
 * DeleteInitiators request per pipeline record. Nothing is written back to the pipeline.
 */
using System.Linq;
using System.Collections.Generic;

using System.Management.Automation;

using PelroTo.Core;
using PelroTo.Core.Helpers;
using PelroTo.Core.Objects;
using PelroTo.Element.Api;

namespace PelroTo.StorageContainers
{
    /// <summary>
    /// Remove-SFInitiator
    /// </summary>
    [Cmdlet(VerbsCommon.Remove, "SFInitiator", SupportsShouldProcess=true, ConfirmImpact=ConfirmImpact.High, DefaultParameterSetName="Initiator")]
    public class RemoveInitiator : SFCmdlet
    {
        [Parameter(Mandatory=true, HelpMessage="An array of IDs of initiators to delete.", ValueFromPipeline=true, ValueFromPipelineByPropertyName=true, ParameterSetName="ID")]
        public long[] InitiatorID { get; set; }

        /// <summary>
        /// Default set; piped Initiator objects bind here, and only their InitiatorID values are
        /// sent.
        /// </summary>
        [Parameter(Mandatory=true, HelpMessage="An array of initiators to delete.", ValueFromPipeline=true, ValueFromPipelineByPropertyName=true, ParameterSetName="Initiator")]
        public Initiator[] Initiator { get; set; }


        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            this.CheckConnection(9f, PelroToUtilities.SFEndPoint.Cluster);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            var request = new DeleteInitiatorsRequest
            {
                Initiators = this.Initiator == null ? this.InitiatorID : this.Initiator.Select(i => i.InitiatorID).ToArray(),
            };

            var result = this.SendRequest<DeleteInitiatorsResult>("DeleteInitiators", request);
        }
    }
}
