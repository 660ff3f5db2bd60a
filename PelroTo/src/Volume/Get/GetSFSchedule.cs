using System.Linq;
using System.Management.Automation;
using PelroTo.Core.Helpers;
using PelroTo.Element.Api;

namespace PelroTo.Volume.Get
{
    /// <summary>
    /// Lists snapshot schedules whole, so that one can be changed and sent back through
    /// ModifySchedule. An unknown ID gives no output.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "SFSchedule")]
    public class GetSFSchedule : PelroTo.Core.SFCmdlet
    {
        [Parameter(Position = 0, Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Please enter a schedule ID or list of schedule IDs")]
        [ValidateNotNullOrEmpty]
        public long[] ScheduleID { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7f, PelroToUtilities.SFEndPoint.Cluster);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            foreach (var r in SendRequest<ListSchedulesResult>("ListSchedules", null, true))
            {
                WriteObject(r.Result.Schedules.Where(s => ScheduleID == null || ScheduleID.Contains(s.ScheduleID)), true);
            }
        }
    }
}
