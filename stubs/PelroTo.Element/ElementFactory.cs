// Replaces the Element cluster's API client for this repository: creates a connected client.
using System.Net;
using PelroTo.Element.Api;

namespace PelroTo.Element
{
    public static class ElementFactory
    {
        /// <summary>
        /// Creates a client for the cluster at target and asks it for its version, so that a wrong
        /// address or password fails here.
        /// </summary>
        public static IPelroToElement Create(string target, NetworkCredential credentials, string apiVersion = "1.0", int port = 443)
        {
            var element = new PelroToElement(target, credentials, port, apiVersion);
            var versionInfo = element.GetClusterVersionInfo();
            element.ApiVersion = versionInfo.ClusterAPIVersion ?? apiVersion;
            return element;
        }
    }
}
