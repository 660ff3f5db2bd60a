/*
 * Entry point the host uses for this storage type. Connect asks the cluster provider for a cluster
 * object from the host name, port, credentials and logger, and wraps it in a PelroToStorageClient
 * with the same logger. Info returns the fixed plugin description, and RunTest is unsupported.
 */
using System;
using Cyleno.Backup.PublicStoragePlugin.Interaction;
using Cyleno.Backup.PublicStoragePlugin.PelsaRo.DependencyProviders;

namespace Cyleno.Backup.PublicStoragePlugin.PelsaRo
{
    internal sealed class PelroToStoragePlugin : IStoragePlugin
    {

        private readonly ISfClusterProvider _clusterProvider;

        /// <summary>
        /// The constructor the host calls: the default cluster provider over the Element API client.
        /// </summary>
        public PelroToStoragePlugin() : this(new DefaultSfClusterProvider(new DefaultElementApiProvider()))
        {
        }

        /// <summary>
        /// Lets another cluster provider be supplied; the provider is not null-checked, so a null
        /// one fails only when Connect is called.
        /// </summary>
        public PelroToStoragePlugin(ISfClusterProvider clusterProvider)
        {
            _clusterProvider = clusterProvider;
            Info = new PelroToStoragePluginInfo();
        }

        public IStorageClient Connect(string hostName, int port, IStorageCredentials credentials, IStoragePluginLogger logger)
        {
            // A new client and cluster object are created on every call; nothing is cached between
            // connections.
            return new PelroToStorageClient(_clusterProvider.GetSfCluster(hostName, credentials, port, logger), logger);
        }

        public void RunTest(IStorageClient client)
        {
            // Every call throws, whatever client is passed.
            throw new NotSupportedException();
        }

        public IStoragePluginInfo Info { get; }
    }
}
