/*
 * Deletes group snapshots, sending one DeleteGroupSnapshot request per ID in GroupSnapshotID after
 * BeginProcessing has checked the connection. Every request in an invocation carries the same
 * SaveMembers value, so one call either keeps or removes the member snapshots for all the groups
 * it touches.
 */
using System.Management.Automation;
using PelroTo.Core;
using PelroTo.Element.Api;
using PelroTo.Core.Helpers;
using PelroTo.Core.Objects;

namespace PelroTo.Volume.Remove
{
    [Cmdlet(Verb.Remove, "SFGroupSnapshot", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.High)]
    public class RemoveSFGroupSnapshot : SFCmdlet
    {
        [Parameter(Mandatory = true, Position = 0, ValueFromPipeline = true,
                ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false, HelpMessage = "Group snapshot ID(s) to remove")]
        [ValidatePattern(@"[0-9\.]+")]
        public long[] GroupSnapshotID {get;set;}

        [Parameter(Mandatory = false, Position = 1, ValueFromPipeline = false,
                ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = false, HelpMessage = "Save the individual snapshots for the specified group snapshot ID(s), Default False - Both the group and individual snapshots are removed.")]
        public SwitchParameter SaveMembers { get; set; }

        protected override void BeginProcessing() 
        {
            base.BeginProcessing();
            CheckConnection(7f, PelroToUtilities.SFEndPoint.Cluster);
        }

        protected override void ProcessRecord() 
        {
            base.ProcessRecord();

            foreach( var grpSnapId in this.GroupSnapshotID )
            {
                DeleteGroupSnapshotRequest settings = new DeleteGroupSnapshotRequest( );
                settings.GroupSnapshotID = grpSnapId;
                // IsPresent is false unless the switch is given, so by default the member
                // snapshots are removed together with the group.
                settings.SaveMembers = this.SaveMembers.IsPresent;
                SendRequest<DeleteGroupSnapshotResult>("DeleteGroupSnapshot", settings, true);
            }
        }
    }
}
