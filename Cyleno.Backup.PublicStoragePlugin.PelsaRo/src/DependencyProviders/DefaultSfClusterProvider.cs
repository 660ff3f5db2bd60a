/*
 * Turns connection details into an SfStorageCluster: the injected provider opens the SDK client,
 * and the cluster wrapper receives that client and the caller's logger. SDK connection and
 * API-server failures are logged, then rethrown as ApplicationException with a user-facing
 * message.
 */
using System;
using System.Net.Sockets;
using Cyleno.Backup.PublicStoragePlugin.Interaction;
using PelroTo.Core.Exceptions;
using Cyleno.Backup.PublicStoragePlugin.PelsaRo.Model;


namespace Cyleno.Backup.PublicStoragePlugin.PelsaRo.DependencyProviders
{
    public sealed class DefaultSfClusterProvider
        : ISfClusterProvider
    {
        private readonly IElementApiProvider _elementApiProvider;

        public DefaultSfClusterProvider(IElementApiProvider elementApiProvider)
        {
            // A null provider fails here, at construction, instead of on the first GetSfCluster
            // call.
            _elementApiProvider = elementApiProvider ?? throw new ArgumentNullException(nameof(elementApiProvider));
        }

        public ISfStorageCluster GetSfCluster(string address, IStorageCredentials credentials, int port, IStoragePluginLogger logger)
        {
            try
            {
                var elementApi = _elementApiProvider.GetElementApi(address, credentials, port);
                return new SfStorageCluster(elementApi, logger);
            }
            catch (ConnectionException cex)
            {
                logger.Exception(cex, cex.Message);
                throw new ApplicationException("Unable to connect to the storage cluster using the specified address or credentials");
            }
            catch (ApiServerException asex)
            {
                logger.Exception(asex,asex.Message);
                // Unlike the connection case, the server's own message is appended so the caller
                // sees why the cluster refused.
                throw new ApplicationException("Connection to the specified storage cluster failed: " + asex.Message);
            }
        }
    }
}
