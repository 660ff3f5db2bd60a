/*
 * Describes one iSCSI target as a portal IP address and a target IQN, both required to be
 * non-blank, for the host to connect to.
 */
using System;
using Cyleno.Backup.PublicStoragePlugin.Interaction;

namespace Cyleno.Backup.PublicStoragePlugin.PelsaRo.Model
{
    public sealed class SfStorageIscsiExport : IStorageiSCSIExport
    {
        public SfStorageIscsiExport(string ipAddress, string iqn)
        {
            if (string.IsNullOrWhiteSpace(ipAddress)) throw new ArgumentNullException(nameof(ipAddress));
            if (string.IsNullOrWhiteSpace(iqn)) throw new ArgumentNullException(nameof(iqn));

            IPAddress = ipAddress;
            IQN = iqn;
        }

        /// <summary>
        /// Every export reports LUN 0.
        /// </summary>
        public int LUNNumber => 0;
        public string IPAddress { get; }
        public string IQN { get; }
    }
}
