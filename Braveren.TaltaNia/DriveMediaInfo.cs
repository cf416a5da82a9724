using System;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Type information for an drive (corresponds to <see cref="DriveMediaInfo"/>)
    /// </summary>
    public enum DriveMediaType
    {
        /// <summary>
        /// Zero means no media; Media_Unknown means media is present but its type was not
        /// recognised.
        /// </summary>
        Media_None = 0,
        Media_Unknown,
        Media_CD_ROM,
        Media_CD_R,
        Media_CD_RW,
        Media_DVD_ROM,
        Media_DVD_MINUS_R,
        Media_DVD_MINUS_RW,
        Media_DVD_MINUS_R_DL,
        Media_DVD_MINUS_RW_DL,
        Media_DVD_PLUS_R,
        Media_DVD_PLUS_RW,
        Media_DVD_PLUS_R_DL,
        Media_DVD_PLUS_RW_DL,
        Media_DVD_RAM,
        Media_HDDVD_ROM,
        Media_HDDVD_R,
        Media_HDDVD_RW,
        Media_HDDVD_R_DL,
        Media_HDDVD_RAM,
        Media_BD_ROM,
        Media_BD_R,
        Media_BD_RE,
        /// <summary>
        /// Members have implicit sequential values, so inserting a member before this one renumbers
        /// every later member.
        /// </summary>
        Media_SDCard
    }

    /// <summary>
    /// Contains type information for an drive (corresponds to <see cref="DriveMediaType"/>)
    /// </summary>
    public struct DriveMediaInfo
    {
        /// <summary>
        /// A struct, so it is copied on assignment; changing a copy does not update the drive.
        /// </summary>
        public UInt64 Size;
        public DriveMediaType DriveType;
        public string TypeName;
        public UInt64 Capacity;
        /// <summary>
        /// Kept apart from Capacity; the two values can differ.
        /// </summary>
        public UInt64 MarketingCapacity;
        public UInt64 FreeSpace;
        public bool IsWritable;
        public bool IsErasable;
    }
}
