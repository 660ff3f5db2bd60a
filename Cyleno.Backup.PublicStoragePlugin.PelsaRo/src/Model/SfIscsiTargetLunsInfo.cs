using System;
using Cyleno.Backup.PublicStoragePlugin.Interaction;

namespace Cyleno.Backup.PublicStoragePlugin.PelsaRo.Model
{
    /// <summary>
    /// Immutable holder pairing the cluster's iSCSI target addresses with the LUN identifiers
    /// mapped behind them.
    /// </summary>
    public sealed class SfIscsiTargetLunsInfo : IISCSITargetLUNsInfo
    {
        /// <summary>
        /// Initialize a new instance of the SF LUN mapping wrapper.
        /// </summary>
        /// <param name="ipAddresses">The IP ddresses of the cluster being connected to.</param>
        /// <param name="lunIds">The identifiers for the LUNs mapped to this LUN's iSCSI target.</param>
        public SfIscsiTargetLunsInfo(string[] ipAddresses, string[] lunIds)
        {
            // Null arrays are rejected, but empty arrays are accepted as they are.
            ISCSITargetIPs = ipAddresses ?? throw new ArgumentNullException(nameof(ipAddresses));
            LunIds = lunIds ?? throw new ArgumentNullException(nameof(lunIds));
        }

        /// <inheritdoc />
        public string[] ISCSITargetIPs { get; }

        /// <inheritdoc />
        public string[] LunIds { get; }
    }

}
