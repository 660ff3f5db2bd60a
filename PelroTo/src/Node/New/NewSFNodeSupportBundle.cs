/*
 * Creates a support bundle on a node. The timeout in seconds is the value shared by both steps.
 * ProcessRecord puts it in the CreateSupportBundle request body together with the optional bundle
 * name and extra arguments. The BeforeRequest override sets the HTTP timeout to that value plus a
 * fixed padding. Each response's Result is written as a single object.
 */
using System.Management.Automation;
using PelroTo.Core;
using PelroTo.Core.Helpers;
using PelroTo.Element.Api;
using PelroTo.Core.Objects;

namespace PelroTo.Node.New
{
    [Cmdlet(VerbsCommon.New, "SFNodeSupportBundle")]
    public class NewSFNodeSupportBundle : SFCmdlet
    {
        private int _timeoutSec = 1500;
        /// <summary>
        /// The padding is added only to the HTTP timeout; the request body carries the unpadded
        /// value.
        /// </summary>
        private const int HTTP_TIMEOUT_BUFFER_SECS = 5;

        [Parameter(Position = 0, Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Unique name for each support bundle created. If no name is provided, then 'supportbundle' and the node name is used as a file name.")]
        public string BundleName
        {
            get;
            set;
        }

        [Parameter(Position = 1, Mandatory = false, ValueFromPipeline = false, ValueFromPipelineByPropertyName = true, HelpMessage = "This parameter is fed to the sf_make_support_bundle script. Should be used only at the request of PelroTo Support.")]
        public string ExtraArgs
        {
            get;
            set;
        }

        [Parameter(Position = 2, Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "This parameter overrides the Timeout parameter in the SFConnection object. It is fed to the sf_make_support_bundle script. Should be used only at the request of PelroTo Support.")]
        public int TimeoutSec
        {
            // The value is kept in _timeoutSec so the default of 1500 applies when the parameter
            // is omitted.
            get { return _timeoutSec; }
            set { _timeoutSec = value; }
        }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(8f, PelroToUtilities.SFEndPoint.Node, null, true);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            var parameters = new CreateSupportBundleRequest();
            // BundleName and ExtraArgs stay null when omitted and are passed on as null.
            parameters.BundleName = BundleName;
            parameters.ExtraArgs = ExtraArgs;
            parameters.TimeoutSec = _timeoutSec;

            foreach (var response in SendRequest<CreateSupportBundleResult>("CreateSupportBundle", parameters, true))
                WriteObject(response.Result);
        }

        /// <summary>
        /// With the default of 1500 seconds, the HTTP timeout becomes TimeSpan(0, 0, 1505), which
        /// is 25 minutes 5 seconds.
        /// </summary>
        public override void BeforeRequest(ref RpcBase request, ref string method, SFConnection connection)
        {
            // Add HTTP_TIMEOUT_BUFFER_SECS secs to timeout to pad for any network idleness before entire CmdlimentTimeoutSec has elasped.
            SetTimeout(new System.TimeSpan(0, 0, _timeoutSec + HTTP_TIMEOUT_BUFFER_SECS));
        }
    }
}
