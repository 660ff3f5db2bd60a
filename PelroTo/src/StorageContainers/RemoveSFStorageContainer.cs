/*
 * Deletes storage containers by GUID with one DeleteStorageContainers call per pipeline record and
 * writes nothing back to the pipeline.
 */
using System;

using System.Management.Automation;

using PelroTo.Element.Api;

namespace PelroTo.StorageContainers
{
    /// <summary>
    /// Remove-SFStorageContainer
    /// </summary>
    [Cmdlet(VerbsCommon.Remove, "SFStorageContainer", SupportsShouldProcess=true, ConfirmImpact=ConfirmImpact.High)]
    public class RemoveSFStorageContainer : Core.SFCmdlet
    {
        /// <summary>
        /// Backs the mandatory StorageContainerID, which is filled by direct binding, by a piped
        /// Guid array, or by the StorageContainerID property of piped objects.
        /// </summary>
        private Guid[] _storageContainerIDs;

        [Parameter(Mandatory = true, 
            ValueFromPipelineByPropertyName = true,
            ValueFromPipeline = true,
            HelpMessage = "list of storageContainerID of the storage containers to delete.")]
        public Guid[] StorageContainerID
        {
            get { return _storageContainerIDs; }
            set { _storageContainerIDs = value; }
        }


        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            this.CheckConnection(9f, Core.Helpers.PelroToUtilities.SFEndPoint.Cluster);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            var request = new DeleteStorageContainersRequest();
            // The array is passed unchanged, so every ID bound for this record goes into a single
            // request.
            request.StorageContainerIDs = _storageContainerIDs;

            var result = this.SendRequest<DeleteStorageContainerResult>("DeleteStorageContainers", request);
        }
    }
}
