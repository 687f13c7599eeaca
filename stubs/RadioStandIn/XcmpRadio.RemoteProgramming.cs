// Part of the radio stand-in (a plain stand-in for the radio device, which cannot be had here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace RadioStandIn
{
    /// <summary>
    /// The radio in RP mode, as its RP link carries it: the remote device on the second board
    /// (`rpRemoteDevice`), boot duplication, decompression, memory-stream writes (the announced
    /// size, then the data blocks as a broadcast: address, size, data, LZMA-packed while
    /// decompression is on) and the commit that makes the written files the radio's images, kept
    /// under "rp:" and the file ID; memory-stream reads of a partition by its file ID, answered
    /// with a broadcast of the partition LZMA-packed (see <see cref="MemoryPartition"/>).
    /// </summary>
    public partial class XcmpRadio
    {
        private const ushort RadioResetOpcode = 0x000D;
        private const ushort DiscoverRemoteDevice = 0x0023;
        private const ushort RemoteConnect = 0x0024;
        private const ushort RemoteDisconnect = 0x0025;
        private const ushort RemoteDuplicateSetup = 0x0207;
        private const ushort RpUpdateControl = 0x010C;
        private const ushort MemoryStreamRead = 0x0440;
        private const ushort MemoryStreamReadBroadcast = 0xB440;
        private const ushort MemoryStreamWrite = 0x0441;
        private const ushort MemoryStreamWriteBroadcast = 0xB441;
        private const ushort MemoryStreamStatusBroadcast = 0xB442;
        private const byte SetDecompression = 0x0B;
        private const byte CommitUpdate = 0x10;
        private const byte StreamSuccess = 0x00, StreamOutOfRange = 0x05;

        private readonly Dictionary<string, uint> announcedWrites = new Dictionary<string, uint>();
        private readonly Dictionary<string, byte[]> writtenFiles = new Dictionary<string, byte[]>();
        private readonly List<byte[]> pendingBroadcasts = new List<byte[]>();
        private bool decompression;

        /// <summary>
        /// The bus address of the remote device on the second board.
        /// </summary>
        public ushort RemoteDevice { get; set; }

        /// <summary>
        /// Whether the requests go on to the remote device (which boot duplication keeps a copy
        /// of this board, so it answers from the same memory).
        /// </summary>
        public bool RemoteConnected { get; private set; }

        /// <summary>
        /// Whether boot duplication to the remote device is on.
        /// </summary>
        public bool Duplicating { get; private set; }

        /// <summary>
        /// Answers a request over the RP link: the RP commands here, the rest as over XNL.
        /// </summary>
        public byte[] AnswerOverRp(byte[] request)
        {
            if (request.Length < 2)
            {
                return null;
            }
            var frame = new Frame(request);
            lock (sync)
            {
                switch (frame.Opcode)
                {
                    case DiscoverRemoteDevice:
                        return Reply(frame.Opcode, Success, Fields(RemoteDevice));
                    case RemoteConnect:
                        RemoteConnected = frame.Word() == RemoteDevice;
                        return Reply(frame.Opcode, RemoteConnected ? Success : UnrecognizedValue);
                    case RemoteDisconnect:
                        RemoteConnected = false;
                        return Reply(frame.Opcode, Success);
                    case RemoteDuplicateSetup:
                        Duplicating = frame.Byte() != 0;
                        return Reply(frame.Opcode, Success);
                    case RpUpdateControl:
                        return ControlRpUpdate(frame);
                    case MemoryStreamRead:
                        return ReadMemoryStream(frame);
                    case MemoryStreamWrite:
                        announcedWrites[Encoding.ASCII.GetString(frame.Bytes(4))] = frame.Long();
                        return Reply(frame.Opcode, Success);
                    case RadioResetOpcode:
                        Duplicating = false;
                        break;
                }
            }
            return Answer(request);
        }

        /// <summary>
        /// Takes a broadcast over the RP link and gives the broadcasts the radio sends back.
        /// </summary>
        public IEnumerable<byte[]> Broadcast(byte[] message)
        {
            var frame = new Frame(message);
            if (frame.Opcode != MemoryStreamWriteBroadcast)
            {
                return new byte[0][];
            }

            lock (sync)
            {
                byte[] fileId = frame.Bytes(4);
                string name = Encoding.ASCII.GetString(fileId);
                uint blocks = frame.Long();
                byte[] data = frame.Rest();
                uint announced;
                if (!announcedWrites.TryGetValue(name, out announced) || announced != data.Length)
                {
                    return new[] { StreamStatus(StreamOutOfRange, fileId, 0) };
                }
                announcedWrites.Remove(name);

                byte[] blockData = decompression ? Decompress(data) : data;
                var file = new MemoryStream();
                int position = 0;
                for (uint i = 0; i < blocks; i++)
                {
                    int size = (int)Long(blockData, position + 4);
                    file.Write(blockData, position + 8, size);
                    position += 8 + size;
                }
                writtenFiles[name] = file.ToArray();
                return new[] { StreamStatus(StreamSuccess, fileId, 100) };
            }
        }

        /// <summary>
        /// The broadcasts the radio sends after its last reply over the RP link.
        /// </summary>
        public IEnumerable<byte[]> TakeBroadcasts()
        {
            lock (sync)
            {
                byte[][] broadcasts = pendingBroadcasts.ToArray();
                pendingBroadcasts.Clear();
                return broadcasts;
            }
        }

        private byte[] ReadMemoryStream(Frame frame)
        {
            byte[] fileId = frame.Bytes(4);
            byte[] data = MemoryPartition(Encoding.ASCII.GetString(fileId));
            if (data == null)
            {
                return Reply(frame.Opcode, UnrecognizedValue);
            }
            byte[] packed = Compress(data);
            var broadcast = new MemoryStream();
            broadcast.WriteByte((byte)(MemoryStreamReadBroadcast >> 8));
            broadcast.WriteByte((byte)(MemoryStreamReadBroadcast & 0xFF));
            broadcast.WriteByte(Success);
            broadcast.Write(fileId, 0, 4);
            broadcast.Write(Fields((uint)packed.Length), 0, 4);
            broadcast.Write(packed, 0, packed.Length);
            pendingBroadcasts.Add(broadcast.ToArray());
            return Reply(frame.Opcode, Success, fileId, Fields((uint)packed.Length));
        }

        /// <summary>
        /// A partition of the radio's memory by its file ID: the partition table PSDX (8 KiB at
        /// offset 0xE000: "PHDR", the active flag at 0x1B, the entry count at 0x1C, then 16-byte
        /// entries of name, start and end offset from 0x20), listing itself and the codeplug
        /// (CPGX), security (SECX) and tuning (TUNX) partitions that follow it; each of these
        /// holds its ISH items (type, ID, length, data) up to type 0xFFFF.
        /// </summary>
        private byte[] MemoryPartition(string fileId)
        {
            var partitions = new List<KeyValuePair<string, byte[]>>
            {
                new KeyValuePair<string, byte[]>("CPGX", IshDump(0x80)),
                new KeyValuePair<string, byte[]>("SECX", IshDump(0x81)),
                new KeyValuePair<string, byte[]>("TUNX", IshDump(0x82)),
            };
            byte[] table = new byte[0x2000];
            Encoding.ASCII.GetBytes("PHDR").CopyTo(table, 0);
            table[0x1B] = 0x02;
            Fields((uint)(partitions.Count + 1)).CopyTo(table, 0x1C);
            Encoding.ASCII.GetBytes("PSDX").CopyTo(table, 0x20);
            Fields(0xE000u, 0xFFFFu).CopyTo(table, 0x24);
            uint offset = 0x10000;
            for (int i = 0; i < partitions.Count; i++)
            {
                Encoding.ASCII.GetBytes(partitions[i].Key).CopyTo(table, 0x30 + i * 16);
                Fields(offset, offset + (uint)partitions[i].Value.Length - 1).CopyTo(table, 0x34 + i * 16);
                offset += (uint)partitions[i].Value.Length;
            }
            partitions.Add(new KeyValuePair<string, byte[]>("PSDX", table));
            return partitions.Where(partition => partition.Key == fileId).Select(partition => partition.Value).FirstOrDefault();
        }

        private byte[] IshDump(byte partition)
        {
            var dump = new MemoryStream();
            foreach (KeyValuePair<Tuple<byte, ushort, ushort>, byte[]> item in items.Where(item => item.Key.Item1 == partition))
            {
                dump.Write(Fields(item.Key.Item2, item.Key.Item3, (ushort)item.Value.Length), 0, 6);
                dump.Write(item.Value, 0, item.Value.Length);
            }
            dump.Write(Fields((ushort)0xFFFF, (ushort)0, (ushort)0), 0, 6);
            return dump.ToArray();
        }

        private byte[] ControlRpUpdate(Frame frame)
        {
            byte action = frame.Byte();
            if (action == SetDecompression)
            {
                decompression = frame.Byte() != 0;
            }
            else if (action == CommitUpdate)
            {
                foreach (KeyValuePair<string, byte[]> file in writtenFiles)
                {
                    images["rp:" + file.Key] = file.Value;
                }
                writtenFiles.Clear();
            }
            else
            {
                return Reply(frame.Opcode, UnrecognizedValue);
            }
            return Reply(frame.Opcode, Success);
        }

        private static byte[] StreamStatus(byte status, byte[] fileId, byte progress)
        {
            byte[] message = new byte[8];
            message[0] = (byte)(MemoryStreamStatusBroadcast >> 8);
            message[1] = (byte)(MemoryStreamStatusBroadcast & 0xFF);
            message[2] = status;
            Buffer.BlockCopy(fileId, 0, message, 3, 4);
            message[7] = progress;
            return message;
        }

        /// <summary>
        /// LZMA: five property bytes, the unpacked size (eight bytes, little-endian), the packed data.
        /// </summary>
        private static byte[] Decompress(byte[] data)
        {
            byte[] properties = new byte[5];
            Buffer.BlockCopy(data, 0, properties, 0, 5);
            long size = BitConverter.ToInt64(data, 5);
            var decoder = new SevenZip.Compression.LZMA.Decoder();
            decoder.SetDecoderProperties(properties);
            using (var source = new MemoryStream(data, 13, data.Length - 13))
            using (var target = new MemoryStream())
            {
                decoder.Code(source, target, source.Length, size, null);
                return target.ToArray();
            }
        }

        /// <summary>
        /// LZMA in the form <see cref="Decompress"/> reads.
        /// </summary>
        private static byte[] Compress(byte[] data)
        {
            var encoder = new SevenZip.Compression.LZMA.Encoder();
            using (var target = new MemoryStream())
            {
                encoder.WriteCoderProperties(target);
                target.Write(BitConverter.GetBytes((long)data.Length), 0, 8);
                using (var source = new MemoryStream(data))
                {
                    encoder.Code(source, target, data.Length, -1, null);
                }
                return target.ToArray();
            }
        }

        private static uint Long(byte[] bytes, int start)
        {
            return ((uint)bytes[start] << 24) | ((uint)bytes[start + 1] << 16) | ((uint)bytes[start + 2] << 8) | bytes[start + 3];
        }
    }
}
