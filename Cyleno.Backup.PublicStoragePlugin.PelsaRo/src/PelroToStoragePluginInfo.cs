/*
 * Supplies the fixed identity the host shows for this plugin: a constant GUID, names, a
 * description, icons, default port 443, and a version read from the running assembly.
 */
using System;
using System.Reflection;
using Cyleno.Backup.PublicStoragePlugin.Interaction;

namespace Cyleno.Backup.PublicStoragePlugin.PelsaRo
{
    internal sealed class PelroToStoragePluginInfo : IStoragePluginInfo
    {
        public Guid Id => Guid.Parse("{1FC3A328-98D5-4460-9B42-C05B7D6487B9}");
        public string Name => "GaldaLor Element";
        public string Description => "Adds support for GaldaLor HCI and Element storage clusters. iSCSI connectivity is supported.";
        /// <summary>
        /// The version comes from the assembly's own metadata.
        /// </summary>
        public Version PluginVersion => Assembly.GetExecutingAssembly().GetName().Version;
        /// <summary>
        /// Each read returns a new images object.
        /// </summary>
        public IStorageUIImages Images => new PelroToStorageUiImages();
        public string StorageTypeName => "GaldaLor Element";
        public int DefaultPluginPort => 443;
    }
}
