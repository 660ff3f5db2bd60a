using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Collections;
using System.Collections.Generic;

using Newtonsoft.Json;
using PelroTo.Core;
using PelroTo.Core.Objects;
using PelroTo.Element.Api;
using PelroTo.Core.Helpers;
using PelroTo.Core.Extensions;
using PelroTo.Exceptions;

namespace PelroTo.Account.Set
{
    [Cmdlet("Set", "SFAccount", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.High)]
    public class SetSFAccount : SFCmdlet
    {
        /// <summary>
        /// Created in BeginProcessing and disposed in EndProcessing, so it exists only for the
        /// length of one invocation.
        /// </summary>
        private Pipeline pipeline;
        /// <summary>
        /// The ID of every record processed, so EndProcessing reads back each changed account.
        /// </summary>
        private List<long> processedIDs = new List<long>();
        /// <summary>
        /// Starts as String.Empty, which means "leave the secret unchanged". This keeps it separate
        /// from null, which means "regenerate".
        /// </summary>
        private String initiatorSecret = String.Empty;
        private String targetSecret = String.Empty;

        /// <summary>
        /// A piped object with an AccountID property, for example the output of Get-SFAccount,
        /// binds here for each record.
        /// </summary>
        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "AccountID for the account to modify")]
        [ValidatePattern("[0-9\\.]+")]
        public long AccountID
        {
            get;
            set;
        }

        [Parameter(Position = 1, Mandatory = false, ValueFromPipeline = false, ValueFromPipelineByPropertyName = false, HelpMessage = "Status to set the account to.")]
        [ValidateSet("active", "locked", IgnoreCase = true)]
        [ValidateNotNullOrEmpty]
        public string Status
        {
            get;
            set;
        }

        [Parameter(Position = 2, Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "CHAP secret to use for the initiator")]
        public string InitiatorSecret
        {
            get { return initiatorSecret; }
            set
            {
                // An explicit empty string is reported as an error, so the empty default can only
                // come from omitting the parameter. Before each piped record after the first,
                // PowerShell puts a piped parameter back to that default while it is still bound,
                // which is not reported.
                if (value.IsExactlyEmpty() && !MyInvocation.BoundParameters.ContainsKey("InitiatorSecret"))
                {
                    // The error goes through HandleError before the value is stored. The setter
                    // still assigns the value on the next line.
                    PelroToUtilities.HandleError(new ErrorRecord(new ParameterException("InitiatorSecret can not be an empty string. To have it re-generated, use $null otherwise pass in a valid value."), "ParameterException", ErrorCategory.InvalidOperation, null), this, true);
                }
                initiatorSecret = value;
            }
        }

        [Parameter(Position = 3, Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "CHAP secret to use for the target")]
        public string TargetSecret
        {
            get { return targetSecret; }
            set
            {
                // Uses the same empty-string rule as InitiatorSecret, checked against the
                // TargetSecret key in the bound parameters.
                if (value.IsExactlyEmpty() && !MyInvocation.BoundParameters.ContainsKey("TargetSecret"))
                {
                    PelroToUtilities.HandleError(new ErrorRecord(new ParameterException("TargetSecret can not be an empty string. To have it re-generated, use $null otherwise pass in a valid value."), "ParameterException", ErrorCategory.InvalidOperation, null), this, true);
                }
                targetSecret = value;
            }
        }

        [Parameter(Position = 4, Mandatory = false, ValueFromPipeline = false, ValueFromPipelineByPropertyName = true, HelpMessage = "Change username for this account")]
        [ValidatePattern("[A-Za-z0-9]+")]
        [ValidateLength(1, 64)]
        public string Username
        {
            get;
            set;
        }

        [Parameter(Position = 5, Mandatory = false, ValueFromPipeline = false, ValueFromPipelineByPropertyName = true, HelpMessage = "Attributes to set")]
        public Hashtable Attributes
        {
            get;
            set;
        }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7.0f);

            // The nested pipeline must exist before EndProcessing, which runs Get-SFAccount
            // through it.
            pipeline = System.Management.Automation.Runspaces.Runspace.DefaultRunspace.CreateNestedPipeline();
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();

            // Skipped when no record was processed, so no query is sent with an empty ID list.
            if (processedIDs.Count == 0)
            {
                return;
            }

            Command command = new Command("Get-SFAccount");
            // Holds every ID from this invocation. One piped record gives a single ID, and three
            // records give three.
            command.Parameters.Add("AccountID", processedIDs);
            // The follow-up Get-SFAccount reuses the same connection or target so it reads the
            // accounts that were just changed.
            if (SFConnection != null)
            {
                command.Parameters.Add("SFConnection", SFConnection);
            }
            else if (Target != null)
            {
                command.Parameters.Add("Target", Target);
            }

            pipeline.Commands.Add(command);
            WriteObject(pipeline.Invoke(), true);

            pipeline.Dispose();
            pipeline = null;
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            var required = new ModifyAccountRequest();
            // AccountID is the only field always sent. Every other field is added only when the
            // caller supplied it.
            required.AccountID = AccountID;

            if (!string.IsNullOrEmpty(Status))
            {
                required.Status = Status;
            }

            if (!string.IsNullOrEmpty(Username))
            {
                required.Username = Username;
            }

            if (initiatorSecret == null)
            {
                required.InitiatorSecret = CHAPSecret.AutoGenerate();
            }
            else
            {
                // A value for which IsExactlyEmpty holds, which is the untouched default, leaves
                // InitiatorSecret out of the request.
                if (!initiatorSecret.IsExactlyEmpty())
                {
                    required.InitiatorSecret = new CHAPSecret(initiatorSecret);
                }
            }

            // Same three-way choice as the initiator secret: null generates a secret, the empty
            // default omits it, and anything else is sent.
            if (targetSecret == null)
            {
                required.TargetSecret = CHAPSecret.AutoGenerate();
            }
            else
            {
                if (!targetSecret.IsExactlyEmpty())
                {
                    required.TargetSecret = new CHAPSecret(targetSecret);
                }
            }

            if (Attributes != null)
            {
                required.Attributes = Attributes;
            }

            this.SendRequest<ModifyAccountResult>("ModifyAccount", required);
            // The ID is recorded only after SendRequest returns, so EndProcessing reads back just
            // the accounts that were sent.
            processedIDs.Add(AccountID);
        }
    }
}
