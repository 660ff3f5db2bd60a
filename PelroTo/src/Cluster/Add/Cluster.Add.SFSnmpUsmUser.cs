/*
 * Adds an SNMP USM user by reading the current SNMP settings with GetSnmpInfo, appending the new
 * user to the existing user list and writing the whole list back with SetSnmpInfo. The write is
 * done for each result GetSnmpInfo returns, and each target is confirmed through the WhatIf
 * handler. EndProcessing then runs Get-SFSnmpInfo in the nested pipeline opened in
 * BeginProcessing, so the output is the updated SNMP settings.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using PelroTo.Core;
using PelroTo.Element.Api;
using PelroTo.Core.Objects;
using PelroTo.Core.Helpers;

namespace PelroTo.Cluster.Add
{
    /// <summary>
    /// Add a new user to the SNMP subsystem
    /// </summary>
    [Cmdlet("Add", "SFSnmpUsmUser", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.None)]
    public class AddSFSnmpUsmUser : SFCmdlet
    {
        private Pipeline pipeline;

        [Parameter(Position = 1, Mandatory = true, HelpMessage = "The name of the user. Must contain at least one character, but no longer than 32 characters. No blank space.")]
        public string Name { get; set; }

        /// <summary>
        /// Access takes position 0 and Name position 1, so "Add-SFSnmpUsmUser rouser monitor" binds
        /// Access=rouser and Name=monitor.
        /// </summary>
        [Parameter(Position = 0, Mandatory = true, HelpMessage = "rouser: read-only access.*, rwuser: for read-write access, rosys: for read-only access to a restricted set of system information.")]
        [ValidatePattern("[A-Za-z]+")]
        [ValidateSet("rouser", "rwuser", "rosys", IgnoreCase = true)]
        public string Access { get; set; }

        [Parameter(Position = 2, Mandatory = false, HelpMessage = "The password of the user. Must be between 8 and 255 characters long (inclusive). No blanks allowed. Required if 'secLevel' is 'auth' or 'priv.'")]
        public string Password { get; set; }

        [Parameter(Position = 3, Mandatory = false, HelpMessage = "The passphrase of the user. Must be between 8 and 255 characters long (inclusive). No blanks allowed. Required if 'secLevel' is 'priv'.")]
        public string Passphrase { get; set; }

        [Parameter(Position = 4, Mandatory = true, HelpMessage = "'noauth': no password or passphrase required. 'auth': a password is required for user access. 'priv': a password and passphrase is required for user access.")]
        [ValidatePattern("[A-Za-z]+")]
        [ValidateSet("noauth", "auth", "priv", IgnoreCase = true)]
        public string SecLevel { get; set; }

        /// <summary>
        /// Begin/init
        /// </summary>
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(8.0f);

            // The nested pipeline must exist before EndProcessing, which runs Get-SFSnmpInfo
            // through it.
            pipeline = System.Management.Automation.Runspaces.Runspace.DefaultRunspace.CreateNestedPipeline();
        }

        /// <summary>
        /// Clean up and output
        /// </summary>
        protected override void EndProcessing()
        {
            base.EndProcessing();

            // Get-SFSnmpInfo runs even when no user was added, for example under WhatIf.
            Command getSnmpInfoCommand = new Command("Get-SFSnmpInfo");
            if (SFConnection != null) getSnmpInfoCommand.Parameters.Add("SFConnection", SFConnection);
            else if (Target != null) getSnmpInfoCommand.Parameters.Add("Target", Target);

            pipeline.Commands.Add(getSnmpInfoCommand);

            WriteObject(pipeline.Invoke(), true);

            pipeline.Dispose();
            pipeline = null;
        }

        /// <summary>
        /// Main processing method
        /// </summary>
        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // GetSnmpInfo takes no parameters, so the request body is null.
            foreach (var sfObj in SendRequest<GetSnmpInfoResult>("GetSnmpInfo", null))
            {
                // A null UsmUsers list is treated as empty, so the first user added gives a
                // one-element list.
                var usmUsers = sfObj.Result.UsmUsers == null ? new List<SnmpV3UsmUser>() : sfObj.Result.UsmUsers.ToList();

                var item = new SnmpV3UsmUser();

                item.Access = Access;
                item.Name = Name;
                item.Passphrase = Passphrase;
                item.Password = Password;
                item.SecLevel = SecLevel;
                usmUsers.Add(item);

                var req = new SetSnmpInfoRequest();
                // The existing users are sent back together with the new one. Two existing users
                // plus the new one gives a three-element array.
                req.UsmUsers = usmUsers.ToArray();
                // Both the SNMP and SNMPv3 flags are set to true whatever their earlier values
                // were.
                req.SnmpV3Enabled = true;
                req.Enabled = true;

                if (WhatIfShouldProcessHandler(String.Format(sfObj.Target.Target)))
                {
                    // The write goes only to the target that supplied this snapshot, so each
                    // cluster gets its own user list back.
                    var result = SingleConnectionRequest<SetSnmpInfoResult>("SetSnmpInfo", sfObj.Target, req);

                    // On an API error the method returns, skipping any remaining targets.
                    if (PelroToUtilities.HasAPIError(result.Error, this, true))
                        return;
                }
            }
        }
    }
}
