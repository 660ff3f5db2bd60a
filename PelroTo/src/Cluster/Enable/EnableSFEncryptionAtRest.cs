/*
 * Sends an EnableEncryptionAtRest request for each record once BeginProcessing has checked the
 * cluster connection. ConfirmImpact High means any ShouldProcess check prompts under the default
 * confirm preference.
 */
namespace PelroTo.Cluster.Enable
{
    using Core;
    using Core.Helpers;
    using System.Management.Automation;

    [Cmdlet("Enable", "SFEncryptionAtRest", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.High)]
    public class EnableSFEncryptionAtRest : SFCmdlet
    {
        #region Methods

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7, Core.Helpers.PelroToUtilities.SFEndPoint.Cluster, null, true);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // The returned results are discarded, so nothing is written to output.
            SendRequest<PelroTo.Element.Api.EnableEncryptionAtRestResult>("EnableEncryptionAtRest", null, true);
        }

        #endregion
    }
}
