/*
 * Creates one account per record through AddAccount and keeps each new AccountID. BeginProcessing
 * checks the connection and opens a nested pipeline. EndProcessing uses that pipeline to run
 * Get-SFAccount on the collected IDs, so the output is the full account objects and not the
 * AddAccount results. The CHAP secrets and Attributes go into the request only when they are
 * given.
 */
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

namespace PelroTo.Account.New
{
    [Cmdlet("New", "SFAccount", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.Medium)]
    public class NewSFAccount : SFCmdlet
    {
        private string username;
        private string initiatorSecret;
        private string targetSecret;

        /// <summary>
        /// Filled across all piped records in ProcessRecord and read once in EndProcessing, so the
        /// accounts are written together at the end.
        /// </summary>
        private List<long> processedIDs = new List<long>();
        private Pipeline pipeline;

        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Unique username for this account")]
        [ValidatePattern("[A-Za-z0-9]+")]
        [ValidateLength(1, 64)]
        public string Username
        {
            get { return username; }
            set { username = value; }
        }

        [Parameter(Position = 1, Mandatory = false, ValueFromPipeline = false, ValueFromPipelineByPropertyName = true, HelpMessage = "CHAP secret to use for the initiator")]
        [ValidatePattern("[A-Za-z0-9]+")]
        [ValidateLength(12, 16)]
        public String InitiatorSecret
        {
            get { return initiatorSecret; }
            set { initiatorSecret = value; }
        }

        [Parameter(Position = 2, Mandatory = false, ValueFromPipeline = false, ValueFromPipelineByPropertyName = true, HelpMessage = "CHAP secret to use for the target")]
        [ValidatePattern("[A-Za-z0-9]+")]
        [ValidateLength(12, 16)]
        public String TargetSecret
        {
            get { return targetSecret; }
            set { targetSecret = value; }
        }

        [Parameter(Position = 3, Mandatory = false, ValueFromPipeline = false, ValueFromPipelineByPropertyName = true, HelpMessage = "Attributes to set")]
        public Hashtable Attributes
        {
            get;
            set;
        }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7.0f);

            // A nested pipeline on the default runspace lets EndProcessing call another cmdlet
            // inside this one. It must exist before EndProcessing runs.
            pipeline = System.Management.Automation.Runspaces.Runspace.DefaultRunspace.CreateNestedPipeline();
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();

            // Skipped when nothing was created, so no query is sent with an empty ID list.
            if (processedIDs.Count == 0)
            {
                return;
            }

            Command command = new Command("Get-SFAccount");
            command.Parameters.Add("AccountID", processedIDs);
            // The follow-up Get-SFAccount uses the same connection or target, so it reads the
            // cluster where the accounts were just created.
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

            // The ID list and the pipeline are released after output, and the pipeline reference
            // is set to null.
            processedIDs.Clear();
            pipeline.Dispose();
            pipeline = null;
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            var required = new AddAccountRequest();

            if (Attributes != null)
            {
                required.Attributes = Attributes;
            }

            // Null or empty secrets leave the request field unset instead of sending an empty CHAP
            // secret.
            if (!string.IsNullOrEmpty(initiatorSecret))
            {
                required.InitiatorSecret = new CHAPSecret(initiatorSecret);
            }

            if (!string.IsNullOrEmpty(targetSecret))
            {
                required.TargetSecret = new CHAPSecret(targetSecret);
            }

            required.Username = username;

            var objFromAdd = SendRequest<AddAccountResult>("AddAccount", required);

            foreach (var obj in objFromAdd)
            {
                // Each result returned by AddAccount adds its new AccountID, so every created
                // account is read back later.
                processedIDs.Add(obj.Result.AccountID);
            }
        }
    }
}
