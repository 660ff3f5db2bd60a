using System;
using PelroTo.Element.Api;
using System.Collections;
using System.Collections.Generic;

namespace Cyleno.Backup.PublicStoragePlugin.PelsaRo.Model
{
    /// <summary>
    /// Wraps an SDK volume access group, exposing its members and the usage tag read at
    /// construction.
    /// </summary>
    public sealed class SfVolumeAccessGroup
    {
        private readonly VolumeAccessGroup _vagInfo;
        private readonly IDictionary<string, string> _attributes;

        /// <summary>
        /// Initialize a new instance of the wrapper for the Volume Access Group type.
        /// </summary>
        /// <param name="vagInfo">An object containing details about the volume access group.</param>
        public SfVolumeAccessGroup(VolumeAccessGroup vagInfo)
        {
            _vagInfo = vagInfo ?? throw new ArgumentNullException(nameof(vagInfo));
            // Throws when the group has no attribute table.
            _attributes = _vagInfo.Attributes.ToAttributeDictionary();
        }

        /// <summary>
        /// Gets the numeric identifier for this Volume Access Group.
        /// </summary>
        public long Id => _vagInfo.VolumeAccessGroupID;

        /// <summary>
        /// Gets the friendly name for this Volume Access Group.
        /// </summary>
        public string Name => _vagInfo.Name;

        /// <summary>
        /// Gets a collection of IQN strings for the initiators connected to this volume access group.
        /// </summary>
        public string[] Initiators => _vagInfo.Initiators;

        /// <summary>
        /// An array of numerical identifiers for the volumes in this volume access group.
        /// </summary>
        public long[] Volumes => _vagInfo.Volumes;

        public SfUsage Usage
        {
            get
            {
                _attributes.TryGetValue("SF_CYLENO_USAGE", out var usageStr);
                // A missing or unknown tag yields SF_CYLENO_UNKNOWN, so groups made outside this
                // plugin read as unknown.
                Enum.TryParse(usageStr, true, out SfUsage usage);
                return usage;
            }
        }
    }

}
