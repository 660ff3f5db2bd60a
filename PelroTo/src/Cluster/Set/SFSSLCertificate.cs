/*
 * Installs an SSL certificate and its private key on the cluster by sending both PEM strings in a
 * SetSSLCertificate request for each input record. The returned wrapper collection is kept in a
 * local and nothing is written to the pipeline, so callers see no output when the call succeeds.
 */
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using PelroTo.Core;
using PelroTo.Core.Objects;
using PelroTo.Element.Api;

namespace PelroTo.Cluster.Set
{
    [Cmdlet(VerbsCommon.Set, "SFSSLCertificate", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.High)]
    public class SFSSLCertificate : SFCmdlet
    {
        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The PEM-encoded text version of the certificate.")]
        public string Certificate { get; set; }
        [Parameter(Position = 1, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The PEM-encoded text version of the private key.")]
        public string PrivateKey { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            // Unlike the plain cluster check used by most of these cmdlets, this call also passes
            // null and true as extra arguments to CheckConnection.
            this.CheckConnection(7f, PelroTo.Core.Helpers.PelroToUtilities.SFEndPoint.Cluster, null, true);

        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            var request = new SetSSLCertificateRequest()
            {
                Certificate = Certificate,
                PrivateKey = PrivateKey
            };
            var resp = this.SendRequest<SetSSLCertificateResult>("SetSSLCertificate", request);
        }
    }
}
