/*
 * Maps each icon the host asks for to an image from the project's embedded resources. Each getter
 * returns the matching resource property's value.
 */
using System.Drawing;
using Cyleno.Backup.PublicStoragePlugin.Interaction;
using Cyleno.Backup.PublicStoragePlugin.PelsaRo.Properties;

namespace Cyleno.Backup.PublicStoragePlugin.PelsaRo
{
    internal sealed class PelroToStorageUiImages : IStorageUIImages
    {
        public Image PluginImage64 => Resources.plugin_64;
        public Image PluginImage16 => Resources.plugin_16;
        public Image StorageImage16 => Resources.storage_16;
        public Image VolumeImage16 => Resources.volume_16;
        public Image SnapshotImage16 => Resources.snapshot_16;
    }
}
