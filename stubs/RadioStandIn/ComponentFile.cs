// Part of the radio stand-in (a plain stand-in for the radio device, which cannot be had here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RadioStandIn
{
    /// <summary>
    /// The radio's codeplug component files (.cmp). The content is a three-byte header (version
    /// 0x10, the information level, full or delta), the body and the CRC-32 of both; it is stored
    /// in fragments, each a ten-byte header (version 16, algorithm * 16 + level, the compressed and
    /// the plain size), the compressed bytes and their CRC-32. The radio writes FastLZ fragments and
    /// reads FastLZ and LZMA ones. A body lists, partition by partition (FFFF and the partition
    /// number), either type change counters (type, counter) or codeplug items (type, ID, size,
    /// data). Every number is little-endian.
    /// </summary>
    internal static class ComponentFile
    {
        public const byte TypeCounters = 0x02;
        public const byte CodeplugData = 0x04;
        private const byte Version = 0x10;
        private const byte FragmentVersion = 16;
        private const byte Lzma = 1, FastLz = 2;

        /// <summary>
        /// A file of the given level (full) from the entries: partition, then the type, ID and
        /// data of an item, or the type and counter (in the data, four bytes) of a type.
        /// </summary>
        public static byte[] Write(byte level, IEnumerable<KeyValuePair<Tuple<byte, ushort, ushort>, byte[]>> entries)
        {
            var content = new MemoryStream();
            content.Write(new byte[] { Version, level, 0 }, 0, 3);
            int partition = -1;
            foreach (var entry in entries)
            {
                if (entry.Key.Item1 != partition)
                {
                    partition = entry.Key.Item1;
                    Little(content, 0xFFFF, 2);
                    Little(content, (uint)partition, 2);
                }
                Little(content, entry.Key.Item2, 2);
                if (level == CodeplugData)
                {
                    Little(content, entry.Key.Item3, 2);
                    Little(content, (uint)entry.Value.Length, 2);
                }
                content.Write(entry.Value, 0, entry.Value.Length);
            }
            Little(content, Crc32(content.ToArray()), 4);

            byte[] plain = content.ToArray();
            byte[] packed = new byte[plain.Length + plain.Length / 16 + 64];
            uint packedLength = 0;
            Compression.CompressionWrapper.DataCompressFastLZ(plain, (uint)plain.Length, packed, ref packedLength);
            var file = new MemoryStream();
            file.WriteByte(FragmentVersion);
            file.WriteByte(FastLz * 16 + 1);
            Little(file, packedLength, 4);
            Little(file, (uint)plain.Length, 4);
            file.Write(packed, 0, (int)packedLength);
            Little(file, Crc32(file.ToArray()), 4);
            return file.ToArray();
        }

        /// <summary>
        /// The codeplug items of a file (partition, type, ID and data); null when it is no
        /// codeplug file or its CRC is wrong.
        /// </summary>
        public static List<KeyValuePair<Tuple<byte, ushort, ushort>, byte[]>> ReadItems(byte[] file)
        {
            byte[] content = Unpack(file);
            int end = content.Length - 4;
            if (end < 3 || content[0] != Version || content[1] != CodeplugData || Crc32(content.Take(end).ToArray()) != ToUInt32(content, end))
            {
                return null;
            }
            var read = new List<KeyValuePair<Tuple<byte, ushort, ushort>, byte[]>>();
            byte partition = 0;
            for (int at = 3; at < end;)
            {
                ushort type = (ushort)ToUInt32(content, at, 2);
                if (type == 0xFFFF)
                {
                    partition = content[at + 2];
                    at += 4;
                    continue;
                }
                ushort id = (ushort)ToUInt32(content, at + 2, 2);
                int size = (int)ToUInt32(content, at + 4, 2);
                read.Add(new KeyValuePair<Tuple<byte, ushort, ushort>, byte[]>(Tuple.Create(partition, type, id), content.Skip(at + 6).Take(size).ToArray()));
                at += 6 + size;
            }
            return read;
        }

        private static byte[] Unpack(byte[] file)
        {
            var content = new MemoryStream();
            for (int at = 0; at + 10 <= file.Length;)
            {
                int packedLength = (int)ToUInt32(file, at + 2), plainLength = (int)ToUInt32(file, at + 6);
                byte[] packed = file.Skip(at + 10).Take(packedLength).ToArray();
                byte[] plain = new byte[plainLength];
                if (file[at + 1] / 16 == FastLz)
                {
                    uint length = 0;
                    Compression.CompressionWrapper.DataDecompressFastLZ(packed, plain, ref length);
                }
                else if (file[at + 1] / 16 == Lzma)
                {
                    // The fragment carries no LZMA properties: those of its level, as the writer sets them.
                    int level = file[at + 1] % 16;
                    byte[] properties = level == 0 ? new byte[] { 0x5D, 0x00, 0x40, 0x00, 0x00 }
                        : new byte[] { 0x5D, 0x00, 0x00, (byte)(level == 2 ? 0x04 : 0x01), 0x00 };
                    var decoder = new SevenZip.Compression.LZMA.Decoder();
                    decoder.SetDecoderProperties(properties);
                    var output = new MemoryStream();
                    decoder.Code(new MemoryStream(packed), output, packed.Length, plainLength, null);
                    plain = output.ToArray();
                }
                content.Write(plain, 0, plain.Length);
                at += 10 + packedLength + 4;
            }
            return content.ToArray();
        }

        private static void Little(Stream stream, uint value, int count)
        {
            for (int i = 0; i < count; i++)
            {
                stream.WriteByte((byte)(value >> (8 * i)));
            }
        }

        private static uint ToUInt32(byte[] bytes, int at, int count = 4)
        {
            uint value = 0;
            for (int i = count - 1; i >= 0; i--)
            {
                value = (value << 8) | bytes[at + i];
            }
            return value;
        }

        /// <summary>
        /// The CRC-32 of zip files (reflected polynomial 0xEDB88320).
        /// </summary>
        public static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return ~crc;
        }
    }
}
