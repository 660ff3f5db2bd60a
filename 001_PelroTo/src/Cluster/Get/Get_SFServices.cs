using PelroTo.Core;
using PelroTo.Core.Helpers;
using PelroTo.Element.Api;
using System.Linq;
using System.Management.Automation;

namespace PelroTo.Cluster.Get
{
    [Cmdlet("Get", "SFServices")]
    public class Get_SFServices : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7, Core.Helpers.PelroToUtilities.SFEndPoint.Cluster, null, true);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            // Only the outer sequence is unrolled, so each response's Services array is written as
            // a single object.
            WriteObject(SendRequest<ListServicesResult>("ListServices", null).Select(r => r.Result.Services), true);
        }
    }
}
