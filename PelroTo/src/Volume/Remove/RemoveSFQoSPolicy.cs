/*
 * Deletes one QoS policy per record by sending DeleteQoSPolicy with the bound QoSPolicyID, after
 * BeginProcessing has checked the connection.
 */
using System.Management.Automation;
using PelroTo.Core;
using PelroTo.Element.Api;
using PelroTo.Core.Helpers;

namespace PelroTo.Volume.Remove
{
	[Cmdlet( Verb.Remove, "SFQoSPolicy", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.High )]
	public class RemoveSFQoSPolicy : SFCmdlet
	{
		[Parameter( Position = 0, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true,
			HelpMessage = "The ID of the policy to be deleted." )]
        public int QoSPolicyID { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing( );
            CheckConnection(7f, PelroToUtilities.SFEndPoint.Cluster);
        }

		protected override void ProcessRecord( )
		{
            base.ProcessRecord( );

            // The request property is spelled QosPolicyID while the parameter is QoSPolicyID; the
            // initializer maps one onto the other.
            DeleteQoSPolicyRequest parameters = new DeleteQoSPolicyRequest() { QosPolicyID = QoSPolicyID };
            SendRequest<DeleteQoSPolicyResult>("DeleteQoSPolicy", parameters, true);
        }
	}
}
