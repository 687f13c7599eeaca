using System;
using Pritatro.Common.Communication.TetraUtility;

namespace FDISystem
{
    /// <summary>
    /// A codeplug's FDI area: MaxBlocks blocks of BlockSize bytes in one raw stream, each block
    /// opening with a header of BlockHeaderSize bytes; the numbers are written in ByteOrder and the
    /// units laid out as Version gives.
    /// </summary>
    public interface IFDI : IDisposable
    {
        uint MaxBlocks { get; }

        uint BlockSize { get; }

        uint BlockHeaderSize { get; }

        ByteOrder ByteOrder { get; }

        FDIVersion Version { get; }

        /// <summary>
        /// The raw area itself (not a copy): the packers write into it and read from it.
        /// </summary>
        byte[] FDIRawStream { get; }
    }
}
