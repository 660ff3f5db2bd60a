/*
 * Retrieves the stored result of an earlier asynchronous call by its handle through
 * GetAsyncResult. It writes each returned result as a Hashtable, untyped. KeepResult passes the
 * flag that says whether the result should be kept after retrieval.
 */
using System.Management.Automation;
using System.Collections;

using Newtonsoft.Json;
using PelroTo.Element.Api;
using PelroTo.Core;
using PelroTo.Core.Objects;
using PelroTo.Core.Helpers;
using PelroTo.Core.Extensions;
using PelroTo.Exceptions;

namespace PelroTo.Async
{
    [Cmdlet("Get", "SFASyncResult")]
    public class GetSFASyncResult : SFCmdlet
    {
        private long aSyncResultID;

        /// <summary>
        /// Binds from the pipeline by value or by a property named ASyncResultID, so one
        /// GetAsyncResult request is sent for each piped handle.
        /// </summary>
        [Parameter(Mandatory = true, Position = 1, ValueFromPipeline = true
             , ValueFromPipelineByPropertyName = true
             , HelpMessage = "Async Handle from a previous method call")]
        public long ASyncResultID
        {
            get { return aSyncResultID; }
            set { aSyncResultID = value; }
        }

        [Parameter(HelpMessage = "Should the result be kept after this command retrieves it?")]
        public SwitchParameter KeepResult { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7.0f);
        }
        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            var request = new GetAsyncResultRequest();
            request.AsyncHandle = aSyncResultID;
            // KeepResult is false when the switch is omitted.
            request.KeepResult = KeepResult.IsPresent;

            // The response is read as a Hashtable, so results of any shape pass through without a
            // dedicated result type.
            var objFromApi = this.SendRequest<Hashtable>("GetAsyncResult", request);


            foreach (var obj in objFromApi)
            {
                WriteObject(obj.Result, true);
            }

        }
    }
}
