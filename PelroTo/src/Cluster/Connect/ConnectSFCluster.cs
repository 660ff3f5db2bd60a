/*
 * Builds an element client from the target, credential and port, and asks it for version info
 * before anything is stored, so an unreachable target adds nothing. The answers fill an
 * SFConnection, which is appended to the global session list that SFCmdlet.CheckConnection reads.
 */
using System;
using System.Globalization;
using System.Management.Automation;
using PelroTo.Core.Exceptions;
using PelroTo.Core.Helpers;
using PelroTo.Core.Objects;
using PelroTo.Element;

namespace PelroTo.Cluster.Connect
{
    /// <summary>
    /// Connects to a cluster (or, with -Node, to one node's own API), checks the connection by
    /// asking for the API version, and keeps it for the cmdlets run after it. Each call adds a
    /// connection; cmdlets then run against all of them unless -SFConnection or -Target says.
    /// </summary>
    [Cmdlet(VerbsCommunications.Connect, "SFCluster")]
    public class ConnectSFCluster : PSCmdlet
    {
        [Parameter(Position = 0, Mandatory = true, HelpMessage = "The cluster's management address (MVIP), or a node's address with -Node")]
        [ValidateNotNullOrEmpty]
        public string Target { get; set; }

        [Parameter(Position = 1, Mandatory = true, HelpMessage = "The cluster admin's user name and password")]
        [Credential]
        public PSCredential Credential { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "The API port: 443 by default, 442 with -Node")]
        [ValidateRange(1, 65535)]
        public int Port { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "Connect to the node's own API rather than the cluster's")]
        public SwitchParameter Node { get; set; }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            // Port counts only if it was bound, since an unset int is 0: -Node alone gives 442,
            // and -Node -Port 443 gives 443.
            var port = MyInvocation.BoundParameters.ContainsKey("Port") ? Port : Node ? 442 : 443;
            var endPoint = Node ? PelroToUtilities.SFEndPoint.Node : PelroToUtilities.SFEndPoint.Cluster;
            try
            {
                var element = ElementFactory.Create(Target, Credential.GetNetworkCredential(), port: port);
                var versionInfo = element.GetClusterVersionInfo();
                // ApiVersion is parsed with the invariant culture so the dot is the decimal point
                // under any locale; a node connection skips GetClusterInfo and takes the target as
                // its name.
                var connection = new SFConnection(Target, port, Credential.UserName, element, endPoint)
                {
                    ApiVersion = float.Parse(versionInfo.ClusterAPIVersion, CultureInfo.InvariantCulture),
                    Version = versionInfo.ClusterVersion,
                    Name = Node ? Target : element.GetClusterInfo().ClusterInfo.Name
                };
                var stored = SFConnection.Stored(SessionState);
                stored.Add(connection);
                // Writing the list back is needed when Stored returned a new list because the
                // variable was not set yet.
                SessionState.PSVariable.Set(SFConnection.SessionVariable, stored);
                WriteObject(connection);
            }
            catch (Exception ex) when (ex is ConnectionException || ex is ApiServerException)
            {
                // Only these two exception types become a terminating ConnectionError; any other
                // exception propagates unchanged.
                ThrowTerminatingError(new ErrorRecord(ex, "ConnectionFailed", ErrorCategory.ConnectionError, Target));
            }
        }
    }
}
