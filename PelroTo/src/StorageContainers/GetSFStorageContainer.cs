/*
 * Fetches storage containers from the cluster with ListStorageContainers and writes each returned
 * container to the pipeline. The IDs, whether given directly or piped in by value or property
 * name, go straight into the request. Each ProcessRecord call sends its own request.
 */
using System;

using System.Management.Automation;

using PelroTo.Core.Objects;
using PelroTo.Element.Api;
using System.Collections.Generic;
using System.Linq;


namespace PelroTo.StorageContainers
{
    /// <summary>
    /// Get-SFStorageContainer
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "SFStorageContainer")]
    public class GetSFStorageContainer : Core.SFCmdlet
    {
        
        /// <summary>
        /// Backs StorageContainerID; it stays null when no IDs are bound and is sent as null in
        /// that case.
        /// </summary>
        private Guid[] _storageContainerIDs;

        [Parameter(Mandatory = false,
            ValueFromPipeline = true,
            ValueFromPipelineByPropertyName = true,
            HelpMessage = "List of storage containers to get")]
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

            var request = new ListStorageContainersRequest();
            request.StorageContainerIDs = _storageContainerIDs;

            var result = this.SendRequest<ListStorageContainersResult>("ListStorageContainers", request);

            // Flattens the containers from every entry in result and writes them to the pipeline
            // one by one.
            this.WriteObject(result.SelectMany(obj => obj.Result.StorageContainers), true);
            
        }
    }
}
