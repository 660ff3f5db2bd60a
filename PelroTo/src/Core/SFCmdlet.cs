using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using PelroTo.Core.Exceptions;
using PelroTo.Core.Helpers;
using PelroTo.Core.Objects;
using PelroTo.Element.Api;

namespace PelroTo.Core
{
    /// <summary>
    /// The base of every cmdlet: picks the connections a cmdlet runs against and sends its
    /// requests through each of them.
    /// </summary>
    public abstract class SFCmdlet : PSCmdlet
    {
        private List<SFConnection> _connections = new List<SFConnection>();
        private TimeSpan? _timeout;

        [Parameter(Mandatory = false, HelpMessage = "The connection(s) to run against, as Connect-SFCluster returns them. By default, every connection made.")]
        [ValidateNotNullOrEmpty]
        public SFConnection[] SFConnection { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "The target(s) of the connections to run against.")]
        [ValidateNotNullOrEmpty]
        public string[] Target { get; set; }

        /// <summary>
        /// Picks the connections given with -SFConnection, else the stored ones whose target
        /// matches -Target, else every stored one; keeps those of the endpoint asked and stops
        /// when none is left or one's API version is below the minimum.
        /// </summary>
        protected bool CheckConnection(float clusterMinVersion = 7, PelroToUtilities.SFEndPoint endPoints = PelroToUtilities.SFEndPoint.Cluster, float? nodeMinVersion = null, bool terminating = true)
        {
            IEnumerable<SFConnection> connections = SFConnection ?? (IEnumerable<SFConnection>)Objects.SFConnection.Stored(SessionState);
            if (SFConnection == null && Target != null)
            {
                connections = connections.Where(c => Target.Any(t => string.Equals(t, c.Target, StringComparison.OrdinalIgnoreCase)));
            }
            _connections = connections
                .Where(c => endPoints == PelroToUtilities.SFEndPoint.Both || c.EndPoint == endPoints)
                .ToList();

            string problem = null;
            if (_connections.Count == 0)
            {
                problem = endPoints == PelroToUtilities.SFEndPoint.Both
                    ? "No connection to use. Run Connect-SFCluster first."
                    : $"No {endPoints.ToString().ToLowerInvariant()} connection to use. Run Connect-SFCluster{(endPoints == PelroToUtilities.SFEndPoint.Node ? " -Node" : "")} first.";
            }
            foreach (var connection in _connections)
            {
                var minVersion = connection.EndPoint == PelroToUtilities.SFEndPoint.Node ? nodeMinVersion ?? clusterMinVersion : clusterMinVersion;
                if (connection.ApiVersion < minVersion)
                {
                    problem = $"{MyInvocation.MyCommand.Name} needs API version {minVersion:0.0} or later; {connection.Target} has {connection.ApiVersion:0.0}.";
                }
            }
            if (problem == null)
            {
                return true;
            }
            PelroToUtilities.HandleError(new ErrorRecord(new InvalidOperationException(problem), "SFConnection", ErrorCategory.ConnectionError, null), this, terminating);
            return false;
        }

        /// <summary>
        /// Sends the request through each connection (asking ShouldProcess first, unless told not
        /// to) and returns one wrapper per connection that answered. An error stops the cmdlet
        /// when terminateOnError is set, and is written otherwise.
        /// </summary>
        protected List<SFWrapper<T>> SendRequest<T>(string method, RpcBase request = null, bool terminateOnError = false, bool ignoreWhatIf = false)
        {
            var results = new List<SFWrapper<T>>();
            foreach (var connection in _connections)
            {
                if (!ignoreWhatIf && !ShouldProcess(connection.Target, method))
                {
                    continue;
                }
                var connectionRequest = request;
                var connectionMethod = method;
                BeforeRequest(ref connectionRequest, ref connectionMethod, connection);
                var result = SingleConnectionRequest<T>(connectionMethod, connection, connectionRequest);
                if (!result.Error.HasAPIError(this, terminateOnError))
                {
                    results.Add(result);
                }
            }
            return results;
        }

        /// <summary>
        /// Sends one request through one connection; an error comes back in the wrapper.
        /// </summary>
        protected SFWrapper<T> SingleConnectionRequest<T>(string method, SFConnection connection, RpcBase request)
        {
            var wrapper = new SFWrapper<T> { Target = connection };
            try
            {
                wrapper.Result = connection.Element.SendRequest<T>(method, request, _timeout);
            }
            catch (ApiServerException ex)
            {
                wrapper.Error = new SFError(ex, ex.Name);
            }
            catch (ConnectionException ex)
            {
                wrapper.Error = new SFError(ex, "ConnectionException");
            }
            return wrapper;
        }

        protected bool WhatIfShouldProcessHandler(string message)
        {
            return ShouldProcess(message, MyInvocation.MyCommand.Name);
        }

        /// <summary>
        /// Called before each request is sent through a connection; it may change the request
        /// and method, or set the timeout.
        /// </summary>
        public virtual void BeforeRequest(ref RpcBase request, ref string method, SFConnection connection)
        {
        }

        /// <summary>
        /// The HTTP timeout of the requests sent after this call.
        /// </summary>
        protected void SetTimeout(TimeSpan timeout)
        {
            _timeout = timeout;
        }
    }
}
