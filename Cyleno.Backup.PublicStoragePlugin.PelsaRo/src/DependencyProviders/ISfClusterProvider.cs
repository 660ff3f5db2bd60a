/*
 * Abstracts building an ISfStorageCluster from an address, credentials, port and logger, so
 * callers can be given another provider.
 */
using Cyleno.Backup.PublicStoragePlugin.Interaction;
using Cyleno.Backup.PublicStoragePlugin.PelsaRo.Model;

namespace Cyleno.Backup.PublicStoragePlugin.PelsaRo.DependencyProviders
{
    public interface ISfClusterProvider
    {
        ISfStorageCluster GetSfCluster(string address, IStorageCredentials credentials, int port, IStoragePluginLogger logger);
    }
}
