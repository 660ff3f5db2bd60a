/*
 * Tests LDAP sign-in for a user. BeginProcessing checks the connection, then each record copies
 * Username, Password and the optional LdapConfiguration into a TestLdapAuthentication request and
 * writes the Result of each returned wrapper.
 */
using System.Management.Automation;
using PelroTo.Core;
using PelroTo.Element.Api;

namespace PelroTo.Cluster.Test
{
    [Cmdlet(VerbsDiagnostic.Test, "SFLdapAuthentication")]
    public class TestSFLdapAuthentication : SFCmdlet
    {

        /// <summary>
        /// Username takes pipeline input, so ProcessRecord runs once for each piped name, each time
        /// with the same Password and LdapConfiguration.
        /// </summary>
        [Parameter(Position = 0, Mandatory = true,
            ValueFromPipeline = true,
            HelpMessage = "The distinguished user name for the new LDAP cluster admin.")]
        public string Username { get; set; }

        [Parameter(Position = 1, Mandatory = true,
            ValueFromPipeline = false,
            HelpMessage = "The password for the username to be tested.")]
        public string Password { get; set; }

        [Parameter(Position = 2, Mandatory = false,
            ValueFromPipeline = false,
            HelpMessage = "An LdapConfiguration object to be tested. Optional.")]
        public LdapConfiguration LdapConfiguration { get; set; }

        // Called prior to underlying .NET API invocation
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            this.CheckConnection(8.0f);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // Build the request to be sent with the POST
            var req = new TestLdapAuthenticationRequest();

            req.Username = Username;
            req.Password = Password;
            // This stays null when LdapConfiguration is not supplied, and the object is passed on
            // as bound with no checks here.
            req.LdapConfiguration = LdapConfiguration;


            // Each record makes one TestLdapAuthentication call, and results are written in the
            // order they are returned.
            var response= SendRequest<TestLdapAuthenticationResult>("TestLdapAuthentication", req, true);
            foreach (var r in response)
            {
                WriteObject(r.Result);
            }
        }
    }
}
