/*
 * Reads the SSL certificate through GetSSLCertificate after checking the cluster connection. It
 * writes the result of each response as its own object and drops the wrapper.
 */
using PelroTo.Core;
using PelroTo.Core.Helpers;
using PelroTo.Element.Api;
using System.Linq;
using System.Management.Automation;

namespace PelroTo.Cluster.Get
{
    [Cmdlet("Get", "SFSSLCertificate")]
    public class SFSSLCertificate : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7, Core.Helpers.PelroToUtilities.SFEndPoint.Cluster, null, true);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            WriteObject(SendRequest<GetSSLCertificateResult>("GetSSLCertificate", null).Select(r => r.Result), true);
        }
    }
}
