/*
 * Bit values describing file system volume features; [Flags] lets one uint hold several of them
 * combined with bitwise OR.
 */
using System;

namespace taldario.LicenseValidator.Machine
{
    //flags taken from WinSDK
    [Flags]
    internal enum FileSystemFeature : uint
    {
        // search and file name
        CaseSensitiveSearch = 0x00000001,
        CasePreservedNames = 0x00000002,
        /// <summary>
        /// Combined example: CasePreservedNames | UnicodeOnDisk is 0x2 | 0x4 = 0x6.
        /// </summary>
        UnicodeOnDisk = 0x00000004,
        PersistentAcls = 0x00000008,

        // file persistence
        FileCompression = 0x00000010,
        VolumeQuotas = 0x00000020,
        SupportsSparseFiles = 0x00000040,
        SupportsReparsePoints = 0x00000080,
        /// <summary>
        /// No member is defined between 0x80 and 0x8000, so those bits have no name in this enum.
        /// </summary>
        VolumeIsCompressed = 0x00008000,
        SupportsObjectIDs = 0x00010000,
        SupportsEncryption = 0x00020000,
        NamedStreams = 0x00040000,
        ReadOnlyVolume = 0x00080000,
        SequentialWriteOnce = 0x00100000,
        SupportsTransactions = 0x00200000
    }
}
