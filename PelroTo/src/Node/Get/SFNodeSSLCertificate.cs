/*
 * Reads a node's SSL certificate. CheckConnection is called once with the Node endpoint and no
 * further arguments beyond those shown. Each pipeline record then sends GetNodeSSLCertificate, and
 * the Result of every response is written as one object.
 */
using System.Management.Automation;
using PelroTo.Core;
using PelroTo.Element.Api;
using System.Linq;
using PelroTo.Core.Helpers;

namespace PelroTo.Node.Get
{
    [Cmdlet(VerbsCommon.Get, "SFNodeSSLCertificate")]
    public class SFNodeSSLCertificate : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7f, PelroToUtilities.SFEndPoint.Node, null, true);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // Enumerated, so each response's result goes out as its own pipeline object.
            WriteObject(SendRequest<GetNodeSSLCertificateResult>("GetNodeSSLCertificate").Select(r => r.Result), true);

        }
    }
}
