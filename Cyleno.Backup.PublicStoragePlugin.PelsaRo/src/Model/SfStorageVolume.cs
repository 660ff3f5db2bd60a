using System;
using Cyleno.Backup.PublicStoragePlugin.Interaction;
using PelroTo.Element.Api;
using System.Collections.Generic;

namespace Cyleno.Backup.PublicStoragePlugin.PelsaRo.Model
{
    /// <summary>
    /// Wraps an SDK volume; the attribute tags are read once when the wrapper is built and matched
    /// case-insensitively.
    /// </summary>
    public sealed class SfStorageVolume : IStorageLUN, IStorageVolume
    {
        private readonly Volume _volumeInfo;
        private readonly IDictionary<string, string> _attributes;

        /// <summary>
        /// Initialize a new instance of the SF LUN wrapper using the specified Volume details.
        /// </summary>
        /// <param name="volumeInfo">An object containing details about the volume.</param>
        public SfStorageVolume(Volume volumeInfo)
        {
            _volumeInfo = volumeInfo ?? throw new ArgumentNullException(nameof(volumeInfo));
            // Throws if the volume carries no attribute table, so every wrapped volume needs one.
            _attributes = _volumeInfo.Attributes.ToAttributeDictionary();
        }

        /// <inheritdoc />
        public string Name => _volumeInfo.Name;

        /// <inheritdoc />
        public string Id => _volumeInfo.VolumeID.ToString();

        /// <inheritdoc />
        public ulong Size => (ulong)_volumeInfo.TotalSize;

        /// <inheritdoc />
        public string SCSIUniqueId => _volumeInfo.ScsiNAADeviceID;

        /// <inheritdoc />
        public string VolumeId => Id;

        /// <inheritdoc />
        public long LunId => _volumeInfo.VolumeID;

        /// <inheritdoc />
        public string Iqn => _volumeInfo.Iqn;

        #region custom

        /// <summary>
        /// Exact, case-sensitive match, so any other access mode string counts as writable; a null
        /// Access throws.
        /// </summary>
        public bool Readonly  => _volumeInfo.Access.Equals("readOnly");
        public SfUsage Usage
        {
            get
            {
                _attributes.TryGetValue("SF_CYLENO_USAGE", out var usageStr);
                // A missing or unparsable tag leaves the default, SF_CYLENO_UNKNOWN, since it is
                // the first enum member.
                Enum.TryParse(usageStr, true, out SfUsage usage);
                return usage;
            }
        }

        public long? SourceVol
        {
            get
            {
                _attributes.TryGetValue("SF_CYLENO_SOURCE_VOL", out var volumeIdStr);
                // TryParse fails on a null or non-numeric tag, so untagged volumes report no
                // source.
                if (long.TryParse(volumeIdStr, out var sourceVol))
                    return sourceVol;
                return null;
            }
        }

        public long? SourceSnap
        {
            get
            {
                _attributes.TryGetValue("SF_CYLENO_SOURCE_SNAP", out var snapIdStr);
                if (long.TryParse(snapIdStr, out var sourceSnap))
                    return sourceSnap;
                return null;
            }
        }
        #endregion
    }

}
