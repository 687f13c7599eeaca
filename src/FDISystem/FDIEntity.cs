using Pritatro.Common.Communication.TetraUtility;

namespace FDISystem
{
    /// <summary>
    /// Creates FDI areas: an erased one (all 0xFF) of a given geometry to pack a codeplug into, or
    /// one over the raw bytes read from a radio, whose geometry its first block header gives.
    /// </summary>
    public sealed class FDIEntity : IFDI
    {
        /// <summary>
        /// The first word of every block header ("FDI1").
        /// </summary>
        internal const uint BlockSignature = 0x46444931;

        private FDIEntity(uint maxBlocks, uint blockSize, uint blockHeaderSize, ByteOrder byteOrder, FDIVersion version, byte[] raw)
        {
            MaxBlocks = maxBlocks;
            BlockSize = blockSize;
            BlockHeaderSize = blockHeaderSize;
            ByteOrder = byteOrder;
            Version = version;
            FDIRawStream = raw;
        }

        public uint MaxBlocks { get; }

        public uint BlockSize { get; }

        public uint BlockHeaderSize { get; }

        public ByteOrder ByteOrder { get; }

        public FDIVersion Version { get; }

        public byte[] FDIRawStream { get; private set; }

        /// <summary>
        /// An erased area of maxBlocks blocks of blockSize bytes, each with a header of
        /// blockHeaderSize bytes (32 or more; the header fields take 32).
        /// </summary>
        public static IFDI CreateFDI(uint maxBlocks, uint blockSize, uint blockHeaderSize, ByteOrder byteOrder, FDIVersion version)
        {
            if (blockHeaderSize < CodeplugFDILayout.MinBlockHeaderSize || blockSize <= blockHeaderSize)
            {
                throw new FDIException(FDIErrorCodes.FDIError, "A block must be larger than its header of at least 32 bytes.");
            }
            byte[] raw = new byte[(long)maxBlocks * blockSize];
            for (int i = 0; i < raw.Length; i++)
            {
                raw[i] = 0xFF;
            }
            return new FDIEntity(maxBlocks, blockSize, blockHeaderSize, byteOrder, version, raw);
        }

        /// <summary>
        /// The area held in raw. Its first block header gives the geometry; an area that does not
        /// open with a block header, or is shorter than the geometry says, raises FDIError.
        /// </summary>
        public static IFDI CreateFDI(byte[] raw, FDIVersion version, ByteOrder byteOrder)
        {
            if (raw == null || raw.Length < CodeplugFDILayout.MinBlockHeaderSize
                || CodeplugFDILayout.ReadUInt32(raw, 0, byteOrder) != BlockSignature)
            {
                throw new FDIException(FDIErrorCodes.FDIError, "The data holds no FDI block header.");
            }
            uint headerSize = CodeplugFDILayout.ReadUInt16(raw, 6, byteOrder);
            uint blockSize = CodeplugFDILayout.ReadUInt32(raw, 8, byteOrder);
            uint maxBlocks = CodeplugFDILayout.ReadUInt32(raw, 12, byteOrder);
            if (blockSize < headerSize || (long)blockSize * maxBlocks > raw.Length)
            {
                throw new FDIException(FDIErrorCodes.FDIError, "The FDI geometry does not fit the data.");
            }
            return new FDIEntity(maxBlocks, blockSize, headerSize, byteOrder, version, raw);
        }

        public void Dispose()
        {
            FDIRawStream = null;
        }
    }
}
