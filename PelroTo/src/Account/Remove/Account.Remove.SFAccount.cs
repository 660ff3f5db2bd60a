/*
 * Removes accounts by sending one RemoveAccount request for each ID. The IDs come either straight
 * from the AccountID parameter or from the AccountID of piped Account objects, such as those
 * written by Get-SFAccount. The cmdlet writes nothing to the pipeline, and it does not read the
 * results of the requests.
 */
using System;
using System.Management.Automation;

using PelroTo.Core;
using PelroTo.Core.Objects;
using PelroTo.Element.Api;
using PelroTo.Core.Helpers;
using PelroTo.Core.Extensions;
using PelroTo.Exceptions;

namespace PelroTo.Account.Remove
{
    /// <summary>
    /// Remove an account from the system
    /// </summary>
    [Cmdlet("Remove", "SFAccount", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.High, DefaultParameterSetName = "AccountId")]
    public class RemoveSFAccount : SFCmdlet
    {
        /// <summary>
        /// Bound only in the AccountId set.
        /// </summary>
        private long[] _accountId;
        /// <summary>
        /// Bound only in the SFAccountIn set. Exactly one of the two fields is used per record,
        /// chosen by ParameterSetName.
        /// </summary>
        private Element.Api.Account[] _account;

        /// <summary>
        /// List of AccountIDs to remove
        /// </summary>
        [Parameter(Position = 0, ParameterSetName = "AccountId", Mandatory = true
            , ValueFromPipeline = true
            , ValueFromPipelineByPropertyName = true
            , ValueFromRemainingArguments = false
            , HelpMessage = "Please enter an account ID")]
        [ValidateNotNullOrEmpty]
        [ValidatePattern("[0-9\\.]+")]
        public long[] AccountID
        {
            get { return _accountId; }
            set { _accountId = value; }
        }

        /// <summary>
        /// List of SFAccount, also used to pipe input into cmdlet
        /// </summary>
        [Parameter(Position = 0, ParameterSetName = "SFAccountIn", Mandatory = true
            , ValueFromPipeline = true
            , ValueFromPipelineByPropertyName = true
            , ValueFromRemainingArguments = false
            , HelpMessage = "Please enter an account ID")]
        [ValidateNotNullOrEmpty]
        public Element.Api.Account[] Account
        {
            get { return _account; }
            set { _account = value; }
        }

        /// <summary>
        /// Begin/Init
        /// </summary>
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7.0f);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // The active parameter set decides which field is read. The other field is left
            // unread.
            switch (ParameterSetName)
            {
                case "AccountId":
                    foreach (var accountId in _accountId)
                    {
                        var request = new RemoveAccountRequest();
                        request.AccountID = accountId;

                        // Each ID is sent as its own request, so an array of three IDs produces
                        // three RemoveAccount calls.
                        SendRequest<RemoveAccountResult>("RemoveAccount", request);
                    }
                    break;
                case "SFAccountIn":
                    foreach (var item in _account)
                    {
                        var request = new RemoveAccountRequest();
                        // Only AccountID is taken from each piped Account. Its other properties
                        // are ignored.
                        request.AccountID = item.AccountID;

                        SendRequest<RemoveAccountResult>("RemoveAccount", request);
                    }
                    break;
                default:
                    throw new ArgumentException("Invalid parameter set.");
            }
        }
    }
}
