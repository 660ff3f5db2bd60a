using System.Management.Automation;
using System.Linq;

using Newtonsoft.Json;
using PelroTo.Core;
using PelroTo.Core.Objects;
using PelroTo.Element.Api;
using PelroTo.Core.Helpers;
using PelroTo.Core.Extensions;
using PelroTo.Exceptions;

namespace PelroTo.Account.Set
{
    /// <summary>
    /// Configuration of the login banner at the top of the GUI
    /// </summary>
    [Cmdlet("Set", "SFLoginBanner", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.Medium, DefaultParameterSetName = "enable")]
    public class SetSFLoginBanner : SFCmdlet
    {
        /// <summary>
        /// HTML-formatted string to display as the Login Banner
        /// </summary>
        [Parameter(Position = 0, HelpMessage = "The HTML string to use for the Login Banner.")]
        public string Banner { get; set; }

        /// <summary>
        /// Enable the Login Banner
        /// </summary>
        [Parameter(ParameterSetName = "enable", HelpMessage = "Include this parameter to enable the custom Login Banner")]
        public SwitchParameter Enabled { get; set; }

        /// <summary>
        /// Disable the Login Banner
        /// </summary>
        [Parameter(ParameterSetName = "disable", HelpMessage = "Include this parameter to disable the custom Login Banner")]
        public SwitchParameter Disabled { get; set; }

        /// <summary>
        /// Begin/Init
        /// </summary>
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7.0f);
        }

        /// <summary>
        /// Main processing method
        /// </summary>
        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // A null Banner is sent as is when the parameter is omitted.
            var setLoginBannerRequest = new SetLoginBannerRequest
            {
                Banner = Banner,
                Enabled = (!Disabled.IsPresent || Enabled.IsPresent || (!Enabled.IsPresent && !Disabled.IsPresent))
            };
            var objFromSet = SendRequest<SetLoginBannerResult>("SetLoginBanner", setLoginBannerRequest);

            WriteObject(objFromSet.Select(r => r.Result), true);
        }
    }
}
