using System.Management.Automation;
using System.Linq;

using Newtonsoft.Json;
using PelroTo.Core;
using PelroTo.Element.Api;
using PelroTo.Core.Objects;
using PelroTo.Core.Helpers;

namespace PelroTo.Account.Get
{
    /// <summary>
    /// Retrieves storage efficiency information for specified account
    /// </summary>
    [Cmdlet("Get", "SFAccountEfficiency", DefaultParameterSetName = "AccountId")]
    public class GetSFAccountEfficiency : SFCmdlet
    {
        private long[] accountId;

        /// <summary>
        /// List of AccountIDs specified in the ParameterSet
        /// </summary>
        [Parameter(Position = 0
            , ParameterSetName = "AccountId"
            , Mandatory = true
            , ValueFromPipeline = true
            , ValueFromPipelineByPropertyName = true
            , ValueFromRemainingArguments = false
            , HelpMessage = "Please enter an account ID")]
        [ValidateNotNullOrEmpty]
        [ValidatePattern("[0-9\\.]+")]
        public long[] AccountID
        {
            get { return accountId; }
            set { accountId = value; }
        }
        /// <summary>
        /// Begin/Init
        /// </summary>
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7.0f);
        }
        /// <summary>
        /// Retrieves storage efficiency based on the specified account ID
        /// </summary>
        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            // AccountID is mandatory and not empty, so the loop always has at least one ID.
            ProcessByAccountId(accountId);
        }

        /// <summary>
        /// Retrieves storage efficiency based on the specified account ID
        /// </summary>
        /// <param name="accountIDs">Specified AccountIDs to base storage efficiency calculations on</param>
        private void ProcessByAccountId(long[] accountIDs)
        {
            foreach (var id in accountIDs)
            {
                var getAccountEfficiencyRequest = new GetAccountEfficiencyRequest { AccountID = id };
                // One request per account ID; every result is enumerated into the output.
                var objFromGet = SendRequest<GetEfficiencyResult>("GetAccountEfficiency", getAccountEfficiencyRequest, false);
                WriteObject(objFromGet.Select(obj => obj.Result), true);
            }
        }
    }
}
