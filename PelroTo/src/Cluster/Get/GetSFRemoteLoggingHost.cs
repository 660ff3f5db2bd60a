using PelroTo.Core;
using PelroTo.Core.Helpers;
using PelroTo.Element.Api;
using System.Linq;
using System.Management.Automation;

namespace PelroTo.Cluster.Get
{
    [Cmdlet("Get", "SFRemoteLoggingHost")]
    public class GetSFRemoteLoggingHost : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7, Core.Helpers.PelroToUtilities.SFEndPoint.Cluster, null, true);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            var Result = SendRequest<GetRemoteLoggingHostsResult>("GetRemoteLoggingHosts", null);
            // Every response's RemoteHosts are joined and unrolled, so each host goes out as its
            // own object.
            WriteObject(Result.SelectMany(obj => obj.Result.RemoteHosts), true);
        }
    }
}
