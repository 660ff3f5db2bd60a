/*
 * Deletes schedules by reading each one back with Get-SFSchedule, marking it ToBeDeleted and
 * sending the whole object in a ModifySchedule request. Each removed ID is kept, and EndProcessing
 * queries Get-SFSchedule once with all of them and writes the results. It then clears the list and
 * disposes the nested pipeline. Both the list and that pipeline are created in BeginProcessing, so
 * it must run before the other methods.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using PelroTo.Core;
using PelroTo.Element.Api;
using PelroTo.Core.Helpers;
using PelroTo.Exceptions;
using PelroTo.Core.Objects;

namespace PelroTo.Volume.Remove
{
	[Cmdlet(Verb.Remove, "SFSchedule", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.High)]
	public class RemoveSFSchedule : SFCmdlet
	{
        /// <summary>
        /// Used only in EndProcessing; getSchedule makes its own pipeline for each lookup.
        /// </summary>
        Pipeline _pipeline;
        List<long> _processedIDs;

		[Parameter(Mandatory = true, Position = 0, ValueFromPipeline = true,
					ValueFromPipelineByPropertyName = true, HelpMessage = "Schedule ID(s) to remove")]
		public long[] ScheduleID { get; set; }

		protected override void BeginProcessing()
		{
			base.BeginProcessing();
			// This cmdlet checks with 8f, where the other Remove cmdlets here use 7f.
			CheckConnection(8f, PelroToUtilities.SFEndPoint.Cluster);
            _processedIDs = new List<long>();
            _pipeline = System.Management.Automation.Runspaces.Runspace.DefaultRunspace.CreateNestedPipeline();
		}

		protected override void ProcessRecord() {
			 base.ProcessRecord();

            foreach (var schedID in ScheduleID)
            {
                // The fetched object is sent back with only ToBeDeleted changed, so every other
                // field reaches ModifySchedule as it was read.
                Schedule sched = getSchedule(schedID);
                sched.ToBeDeleted = true;
                ModifyScheduleRequest settings = new ModifyScheduleRequest();
                settings.Schedule = sched;

                SendRequest<ModifyScheduleResult>("ModifySchedule", settings, false);
                // Added only after the request is sent, so an ID whose lookup stopped the loop is
                // not part of the final query.
                _processedIDs.Add(schedID);
            }
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();

            if (_processedIDs.Count > 0)
            {
                Command cmd = new Command("Get-SFSchedule");
                cmd.Parameters.Add("ScheduleID", _processedIDs);
                if (SFConnection != null) 
                {
                    cmd.Parameters.Add("SFConnection", SFConnection);
				}
				else if (Target != null) 
                {
                    cmd.Parameters.Add("Target", Target);
                }

                _pipeline.Commands.Add(cmd);
                WriteObject(_pipeline.Invoke(), true);

                // The list is cleared and the pipeline disposed here, so a later run needs
                // BeginProcessing again to get a fresh list and pipeline.
                _processedIDs.Clear();
            }
            _pipeline.Dispose();
            _pipeline = null;
        }

        private Schedule getSchedule(long scheduleID)
        {
            // A fresh nested pipeline per call, disposed right after Invoke, because the field
            // pipeline is reserved for the final query.
            var pipeline = System.Management.Automation.Runspaces.Runspace.DefaultRunspace.CreateNestedPipeline();

            Command cmd = new Command("Get-SFSchedule");

            cmd.Parameters.Add("ScheduleID", scheduleID);
            if (SFConnection != null) 
            {
				cmd.Parameters.Add("SFConnection", SFConnection);
			}
			else if (Target != null) 
            {
				cmd.Parameters.Add("Target", Target);
			}

            pipeline.Commands.Add(cmd);
            // Only the first result is used; an ID with no match yields null.
            var result = pipeline.Invoke().FirstOrDefault();
            pipeline.Dispose();
            if (result == null)
            {
                var message = string.Format("Unable to find Schedule with ID {0}. Cannot continue with Schedule modification.", scheduleID );
                PelroToUtilities.HandleError(new ErrorRecord(new RequestException(message), message, ErrorCategory.InvalidData, this), this, true);
            }

            // BaseObject is cast to Schedule, so Get-SFSchedule has to emit Schedule objects.
            return (Schedule)result.BaseObject;
        }
	}
}
