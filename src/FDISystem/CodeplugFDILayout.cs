using System.Collections.Generic;
using System.IO;
using Pritatro.Common.Communication.TetraUtility;

namespace FDISystem
{
    /// <summary>
    /// The layout both packers share. Each block of the area opens with a header: the signature
    /// "FDI1", the FDI version, the header size, the block size, the block count, the block's
    /// index, the number of units it holds and the bytes it uses (32 bytes in all; the rest of the
    /// header and of the block stays erased, 0xFF). The units follow the header back to back. A
    /// unit header holds the codeplug block ID, the unit's sequence number within that block, the
    /// payload length, a flag byte (1 on the block's last unit) and a check byte (0xFF less the sum
    /// of the other header bytes); the 12-byte form adds the whole block's length. Numbers are
    /// written in the area's byte order.
    /// </summary>
    internal static class CodeplugFDILayout
    {
        internal const int MinBlockHeaderSize = 32;

        private const int LastUnitFlag = 1;

        /// <summary>
        /// Fills the reserved header bytes of every unit and returns the units in codeplug order.
        /// </summary>
        internal static List<byte[]> FillUnitHeaders(List<KeyValuePair<ushort, List<byte[]>>> blocks, int unitHeaderSize, ByteOrder order)
        {
            List<byte[]> units = new List<byte[]>();
            foreach (KeyValuePair<ushort, List<byte[]>> block in blocks)
            {
                uint blockLength = 0;
                foreach (byte[] unit in block.Value)
                {
                    blockLength += (uint)(unit.Length - unitHeaderSize);
                }
                for (int seq = 0; seq < block.Value.Count; seq++)
                {
                    byte[] unit = block.Value[seq];
                    WriteUInt16(unit, 0, block.Key, order);
                    WriteUInt16(unit, 2, (ushort)seq, order);
                    WriteUInt16(unit, 4, (ushort)(unit.Length - unitHeaderSize), order);
                    unit[6] = (byte)(seq == block.Value.Count - 1 ? LastUnitFlag : 0);
                    if (unitHeaderSize > 8)
                    {
                        WriteUInt32(unit, 8, blockLength, order);
                    }
                    unit[7] = CheckByte(unit, 0, unitHeaderSize);
                    units.Add(unit);
                }
            }
            return units;
        }

        /// <summary>
        /// Writes the units into the blocks, unitsInBlock[b] of them into block b, and a header
        /// into every block. A block the units do not fit in raises CodeplugExceedBlockSize.
        /// </summary>
        internal static void WriteBlocks(IFDI fdi, List<byte[]> units, int[] unitsInBlock)
        {
            byte[] raw = fdi.FDIRawStream;
            int unitIndex = 0;
            for (uint block = 0; block < fdi.MaxBlocks; block++)
            {
                long blockStart = (long)block * fdi.BlockSize;
                long position = blockStart + fdi.BlockHeaderSize;
                for (int count = 0; count < unitsInBlock[block]; count++, unitIndex++)
                {
                    byte[] unit = units[unitIndex];
                    if (position + unit.Length > blockStart + fdi.BlockSize)
                    {
                        throw new FDIException(FDIErrorCodes.CodeplugExceedBlockSize);
                    }
                    System.Array.Copy(unit, 0, raw, position, unit.Length);
                    position += unit.Length;
                }
                int at = (int)blockStart;
                WriteUInt32(raw, at, FDIEntity.BlockSignature, fdi.ByteOrder);
                WriteUInt16(raw, at + 4, (ushort)fdi.Version, fdi.ByteOrder);
                WriteUInt16(raw, at + 6, (ushort)fdi.BlockHeaderSize, fdi.ByteOrder);
                WriteUInt32(raw, at + 8, fdi.BlockSize, fdi.ByteOrder);
                WriteUInt32(raw, at + 12, fdi.MaxBlocks, fdi.ByteOrder);
                WriteUInt32(raw, at + 16, block, fdi.ByteOrder);
                WriteUInt32(raw, at + 20, (uint)unitsInBlock[block], fdi.ByteOrder);
                WriteUInt32(raw, at + 24, (uint)(position - blockStart), fdi.ByteOrder);
            }
        }

        /// <summary>
        /// Reads the codeplug blocks back from the area. A block header or unit that is not what
        /// WriteBlocks writes (another signature, index or FDI version, a bad check byte, a unit
        /// running past its block, a unit out of sequence) raises FDIError.
        /// </summary>
        internal static List<KeyValuePair<ushort, byte[]>> ReadBlocks(IFDI fdi, int unitHeaderSize, FDIVersion version)
        {
            byte[] raw = fdi.FDIRawStream;
            ByteOrder order = fdi.ByteOrder;
            List<KeyValuePair<ushort, byte[]>> blocks = new List<KeyValuePair<ushort, byte[]>>();
            MemoryStream payload = null;
            ushort key = 0;
            ushort nextSeq = 0;
            for (uint block = 0; block < fdi.MaxBlocks; block++)
            {
                int blockStart = (int)(block * fdi.BlockSize);
                if (ReadUInt32(raw, blockStart, order) != FDIEntity.BlockSignature
                    || ReadUInt16(raw, blockStart + 4, order) != (ushort)version
                    || ReadUInt32(raw, blockStart + 16, order) != block)
                {
                    throw new FDIException(FDIErrorCodes.FDIError, "FDI block " + block + " has no valid header.");
                }
                uint unitCount = ReadUInt32(raw, blockStart + 20, order);
                int position = blockStart + (int)fdi.BlockHeaderSize;
                int blockEnd = blockStart + (int)fdi.BlockSize;
                for (uint count = 0; count < unitCount; count++)
                {
                    if (position + unitHeaderSize > blockEnd || raw[position + 7] != CheckByte(raw, position, unitHeaderSize))
                    {
                        throw new FDIException(FDIErrorCodes.FDIError, "FDI block " + block + " holds a corrupt unit.");
                    }
                    ushort unitKey = ReadUInt16(raw, position, order);
                    ushort seq = ReadUInt16(raw, position + 2, order);
                    int length = ReadUInt16(raw, position + 4, order);
                    if (position + unitHeaderSize + length > blockEnd || (seq != 0 && (payload == null || seq != nextSeq || unitKey != key)))
                    {
                        throw new FDIException(FDIErrorCodes.FDIError, "FDI block " + block + " holds a corrupt unit.");
                    }
                    if (seq == 0)
                    {
                        payload = new MemoryStream();
                        key = unitKey;
                        blocks.Add(new KeyValuePair<ushort, byte[]>(key, null));
                    }
                    payload.Write(raw, position + unitHeaderSize, length);
                    blocks[blocks.Count - 1] = new KeyValuePair<ushort, byte[]>(key, payload.ToArray());
                    nextSeq = (ushort)(seq + 1);
                    position += unitHeaderSize + length;
                }
            }
            return blocks;
        }

        internal static ushort ReadUInt16(byte[] data, int offset, ByteOrder order)
        {
            return order == ByteOrder.LittleEndian
                ? (ushort)(data[offset] | data[offset + 1] << 8)
                : (ushort)(data[offset] << 8 | data[offset + 1]);
        }

        internal static uint ReadUInt32(byte[] data, int offset, ByteOrder order)
        {
            uint high = ReadUInt16(data, offset, order);
            uint low = ReadUInt16(data, offset + 2, order);
            return order == ByteOrder.LittleEndian ? (low << 16) | high : (high << 16) | low;
        }

        private static void WriteUInt16(byte[] data, int offset, ushort value, ByteOrder order)
        {
            byte first = (byte)(order == ByteOrder.LittleEndian ? value : value >> 8);
            byte second = (byte)(order == ByteOrder.LittleEndian ? value >> 8 : value);
            data[offset] = first;
            data[offset + 1] = second;
        }

        private static void WriteUInt32(byte[] data, int offset, uint value, ByteOrder order)
        {
            bool little = order == ByteOrder.LittleEndian;
            WriteUInt16(data, offset, (ushort)(little ? value : value >> 16), order);
            WriteUInt16(data, offset + 2, (ushort)(little ? value >> 16 : value), order);
        }

        private static byte CheckByte(byte[] data, int offset, int unitHeaderSize)
        {
            int sum = 0;
            for (int i = 0; i < unitHeaderSize; i++)
            {
                if (i != 7)
                {
                    sum += data[offset + i];
                }
            }
            return (byte)(0xFF - (sum & 0xFF));
        }
    }
}
