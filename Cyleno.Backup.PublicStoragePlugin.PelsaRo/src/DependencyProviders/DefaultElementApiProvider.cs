/*
 * Builds the SDK element client for a cluster by wrapping the plugin's username and password in a
 * NetworkCredential and passing them, with the address and port, to the SDK factory.
 */
using System.Net;
using Cyleno.Backup.PublicStoragePlugin.Interaction;
using PelroTo.Element;
using PelroTo.Element.Api;

namespace Cyleno.Backup.PublicStoragePlugin.PelsaRo.DependencyProviders
{
    public sealed class DefaultElementApiProvider 
        : IElementApiProvider
    {
        public DefaultElementApiProvider() { }

        public IPelroToElement GetElementApi(string address, IStorageCredentials credentials, int port)
        {
            // Initialize PelroTo SDK
            var nCredentials = new NetworkCredential(credentials.Username, credentials.Password);
            return ElementFactory.Create(address, nCredentials, port: port);
        }
    }
}
