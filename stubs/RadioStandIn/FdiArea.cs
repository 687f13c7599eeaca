// Part of the radio stand-in (a plain stand-in for the radio device, which cannot be had here).
using System;
using System.Collections.Generic;
using System.IO;

namespace RadioStandIn
{
    /// <summary>
    /// The radio's own reading and writing of the FDI area its codeplug lives in (little-endian, FDI
    /// version 5): each block opens with a 32-byte header (signature "FDI1", version, header size,
    /// block size, block count, block index, unit count, bytes used), then units back to back,
    /// each an 8-byte header (block ID, sequence number, length, last-unit flag, check byte) and its
    /// data. The radio reads the units, not the check bytes; it writes each codeplug block as one
    /// unit, all in the first block.
    /// </summary>
    public static class FdiArea
    {
        private const uint Signature = 0x46444931;
        private const int HeaderSize = 32;
        private const int UnitHeaderSize = 8;

        public static byte[] Pack(List<KeyValuePair<ushort, byte[]>> blocks, uint areaSize, uint blockSize)
        {
            byte[] area = new byte[areaSize];
            for (int i = 0; i < area.Length; i++)
            {
                area[i] = 0xFF;
            }
            uint blockCount = areaSize / blockSize;
            int position = HeaderSize;
            foreach (KeyValuePair<ushort, byte[]> block in blocks)
            {
                Put(area, position, block.Key, 2);
                Put(area, position + 2, 0, 2);
                Put(area, position + 4, (uint)block.Value.Length, 2);
                area[position + 6] = 1;
                int sum = 0;
                for (int i = 0; i < UnitHeaderSize; i++)
                {
                    sum += i == 7 ? 0 : area[position + i];
                }
                area[position + 7] = (byte)(0xFF - (sum & 0xFF));
                Array.Copy(block.Value, 0, area, position + UnitHeaderSize, block.Value.Length);
                position += UnitHeaderSize + block.Value.Length;
            }
            for (uint index = 0; index < blockCount; index++)
            {
                int at = (int)(index * blockSize);
                Put(area, at, Signature, 4);
                Put(area, at + 4, 5, 2);
                Put(area, at + 6, HeaderSize, 2);
                Put(area, at + 8, blockSize, 4);
                Put(area, at + 12, blockCount, 4);
                Put(area, at + 16, index, 4);
                Put(area, at + 20, index == 0 ? (uint)blocks.Count : 0, 4);
                Put(area, at + 24, index == 0 ? (uint)position : HeaderSize, 4);
            }
            return area;
        }

        /// <summary>
        /// The codeplug blocks of the area, or null when it opens with no FDI block header.
        /// </summary>
        public static Dictionary<ushort, byte[]> Unpack(byte[] area)
        {
            if (area.Length < HeaderSize || Get(area, 0, 4) != Signature)
            {
                return null;
            }
            uint headerSize = Get(area, 6, 2);
            uint blockSize = Get(area, 8, 4);
            uint blockCount = Get(area, 12, 4);
            var blocks = new Dictionary<ushort, byte[]>();
            var data = new Dictionary<ushort, MemoryStream>();
            for (uint index = 0; index < blockCount && (index + 1) * blockSize <= area.Length; index++)
            {
                int at = (int)(index * blockSize);
                if (Get(area, at, 4) != Signature)
                {
                    return null;
                }
                int position = at + (int)headerSize;
                for (uint unit = Get(area, at + 20, 4); unit > 0; unit--)
                {
                    ushort key = (ushort)Get(area, position, 2);
                    int length = (int)Get(area, position + 4, 2);
                    if (position + UnitHeaderSize + length > at + blockSize)
                    {
                        return null;
                    }
                    MemoryStream stream;
                    if (Get(area, position + 2, 2) == 0 || !data.TryGetValue(key, out stream))
                    {
                        stream = new MemoryStream();
                        data[key] = stream;
                    }
                    stream.Write(area, position + UnitHeaderSize, length);
                    position += UnitHeaderSize + length;
                }
            }
            foreach (KeyValuePair<ushort, MemoryStream> block in data)
            {
                blocks[block.Key] = block.Value.ToArray();
            }
            return blocks;
        }

        private static void Put(byte[] data, int offset, uint value, int length)
        {
            for (int i = 0; i < length; i++, value >>= 8)
            {
                data[offset + i] = (byte)value;
            }
        }

        private static uint Get(byte[] data, int offset, int length)
        {
            uint value = 0;
            for (int i = length - 1; i >= 0; i--)
            {
                value = value << 8 | data[offset + i];
            }
            return value;
        }
    }
}
