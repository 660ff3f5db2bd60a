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
            // Every response's Services are joined and unrolled, so each service is written as its
            // own object.
            WriteObject(SendRequest<ListServicesResult>("ListServices", null).SelectMany(r => r.Result.Services), true);
        }
    }
}
