/*
 * Abstracts creation of the SDK element client, so DefaultSfClusterProvider can be given another
 * implementation.
 */
using Cyleno.Backup.PublicStoragePlugin.Interaction;
using PelroTo.Element.Api;

namespace Cyleno.Backup.PublicStoragePlugin.PelsaRo.DependencyProviders
{
    public interface IElementApiProvider
    {
        IPelroToElement GetElementApi(string address, IStorageCredentials credentials, int port);
    }
}
