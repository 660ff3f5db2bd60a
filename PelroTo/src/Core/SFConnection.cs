using System.Collections.Generic;
using System.Management.Automation;
using PelroTo.Core.Helpers;
using PelroTo.Element.Api;

namespace PelroTo.Core.Objects
{
    /// <summary>
    /// One cluster or node that Connect-SFCluster reached; cmdlets send their requests through it.
    /// </summary>
    public class SFConnection
    {
        /// <summary>
        /// The session variable that holds the connections Connect-SFCluster made, used when a
        /// cmdlet is given neither -SFConnection nor -Target.
        /// </summary>
        internal const string SessionVariable = "global:SFConnections";

        internal static List<SFConnection> Stored(SessionState sessionState)
        {
            return sessionState.PSVariable.GetValue(SessionVariable) as List<SFConnection> ?? new List<SFConnection>();
        }

        internal SFConnection(string target, int port, string username, IPelroToElement element, PelroToUtilities.SFEndPoint endPoint)
        {
            Target = target;
            Port = port;
            Username = username;
            Element = element;
            EndPoint = endPoint;
        }

        public string Target { get; }
        public int Port { get; }
        public string Username { get; }
        public PelroToUtilities.SFEndPoint EndPoint { get; }
        /// <summary>The cluster's name for a cluster connection, the target for a node.</summary>
        public string Name { get; internal set; }
        public float ApiVersion { get; internal set; }
        public string Version { get; internal set; }

        internal IPelroToElement Element { get; }
    }

    /// <summary>
    /// An error the cluster or the connection gave for one request.
    /// </summary>
    public class SFError
    {
        public SFError(System.Exception exception, string name)
        {
            Exception = exception;
            Name = name;
        }

        public System.Exception Exception { get; }
        public string Name { get; }
        public string Message => Exception.Message;
    }

    /// <summary>
    /// The result of one request, with the connection it was sent through.
    /// </summary>
    public class SFWrapper<T>
    {
        public T Result { get; set; }
        public SFConnection Target { get; set; }
        public SFError Error { get; set; }
    }
}
