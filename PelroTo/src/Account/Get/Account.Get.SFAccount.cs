/*
 * Lists storage accounts by sending ListAccounts on each record and filtering the returned list on
 * the client, either by account ID or by wildcard username patterns. ProcessRecord fetches the
 * full list, then picks a filter by parameter set for each wrapped result the request yields. Both
 * filters skip accounts whose Status is "removed". When no IDs are given, every account in the
 * list is written unfiltered.
 */
using System;
using System.Linq;
using System.Management.Automation;
using System.Collections.Generic;

using Newtonsoft.Json;
using PelroTo.Core;
using PelroTo.Element.Api;
using PelroTo.Core.Objects;
using PelroTo.Core.Helpers;

namespace PelroTo.Account.Get
{
    /// <summary>
    /// With no arguments the AccountId set is chosen and accountId stays null, so the cmdlet writes
    /// every account.
    /// </summary>
    [Cmdlet("Get", "SFAccount", DefaultParameterSetName = "AccountId")]
    public class GetSFAccount : SFCmdlet
    {
        private long[] accountId;
        private String[] username;

        [Parameter(Position = 0, ParameterSetName = "AccountId", Mandatory = false, ValueFromPipeline = true
            , ValueFromPipelineByPropertyName = true
            , ValueFromRemainingArguments = false
            , HelpMessage = "Please enter an account ID or list of account IDs")]
        [ValidateNotNullOrEmpty]
        [ValidatePattern("[0-9\\.]+")]
        public long[] AccountID
        {
            get { return accountId; }
            set { accountId = value; }
        }

        [Parameter(Position = 0, ParameterSetName = "Username", Mandatory = false, ValueFromPipeline = true
            , ValueFromPipelineByPropertyName = true
            , ValueFromRemainingArguments = false
            , HelpMessage = "Please enter a username or list of usernames")]
        [ValidateNotNullOrEmpty]
        [ValidatePattern("[A-Za-z0-9\\.]+")]
        public String[] Username
        {
            get { return username; }
            set { username = value; }
        }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7.0f);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            var required = new ListAccountsRequest();

            // The whole list is requested on every ProcessRecord call, so each piped value causes
            // its own ListAccounts request.
            var objFromApi = this.SendRequest<ListAccountsResult>("ListAccounts", required);

            foreach (var obj in objFromApi)
            {
                // Only the two declared set names can reach this switch; any other name throws.
                switch (ParameterSetName)
                {
                    case "AccountId":
                        ProcessByAccountId(obj);
                        break;
                    case "Username":
                        ProcessByUserName(obj);
                        break;
                    default:
                        throw new ArgumentException("Invalid parameter set.");
                }
            }
        }

        private void ProcessByUserName(SFWrapper<ListAccountsResult> objFromApi)
        {
            var objsToOutput = new List<Element.Api.Account>();

            //get a list of Accounts that match the wildcard patterns
            foreach (var name in username)
            {
                // Each username is a case-insensitive wildcard, so "adm*" matches both "admin1"
                // and "ADMIN2".
                var pattern = new System.Management.Automation.WildcardPattern(name, WildcardOptions.Compiled | WildcardOptions.IgnoreCase);

                // Accounts marked "removed" are dropped before the pattern test, so they never
                // match.
                var objsFromList = objFromApi.Result.Accounts
                    .Where(r => r.Status != "removed" && pattern.IsMatch(r.Username)).ToList();

                if (objsFromList.Count > 0)
                {
                    objsToOutput.AddRange(objsFromList);
                }
            }

            if (objsToOutput.Count > 0)
            {
                // Distinct stops an account that matches several patterns, for example "a*" and
                // "*1" both matching "a1", from being written twice.
                WriteObject(objsToOutput.Distinct(), true);
            }
        }

        private void ProcessByAccountId(SFWrapper<ListAccountsResult> objFromApi)
        {
            //I have no accountIDs to process, output everything
            if (accountId == null)
            {
                // This path does not filter out accounts marked "removed", unlike both filtered
                // paths.
                WriteObject(objFromApi.Result.Accounts, true);
                return;
            }

            //Only get the accountIDs passed in
            foreach (long id in accountId)
            {
                // An ID that is absent or removed produces no output and no error. An ID listed
                // twice is written twice.
                var objFromList = objFromApi.Result.Accounts.FirstOrDefault(r => r.Status != "removed" && r.AccountID == id);

                if (objFromList != null)
                {
                    WriteObject(objFromList);
                }
            }
        }
    }
}
