// Part of the radio stand-in (a plain stand-in for the radio device, which cannot be had here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace RadioStandIn
{
    /// <summary>
    /// The radio in RP mode, as its RP link carries it: the remote device on the second board
    /// (`rpRemoteDevice`), boot duplication, decompression, memory-stream writes (the announced
    /// size, then the data blocks as a broadcast: address, size, data, LZMA-packed while
    /// decompression is on) and the commit that makes the written files the radio's images, kept
    /// under "rp:" and the file ID.
    /// </summary>
    public partial class XcmpRadio
    {
        private const ushort RadioResetOpcode = 0x000D;
        private const ushort DiscoverRemoteDevice = 0x0023;
        private const ushort RemoteDuplicateSetup = 0x0207;
        private const ushort RpUpdateControl = 0x010C;
        private const ushort MemoryStreamWrite = 0x0441;
        private const ushort MemoryStreamWriteBroadcast = 0xB441;
        private const ushort MemoryStreamStatusBroadcast = 0xB442;
        private const byte SetDecompression = 0x0B;
        private const byte CommitUpdate = 0x10;
        private const byte StreamSuccess = 0x00, StreamOutOfRange = 0x05;

        private readonly Dictionary<string, uint> announcedWrites = new Dictionary<string, uint>();
        private readonly Dictionary<string, byte[]> writtenFiles = new Dictionary<string, byte[]>();
        private bool decompression;

        /// <summary>
        /// The bus address of the remote device on the second board.
        /// </summary>
        public ushort RemoteDevice { get; set; }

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
                    case RemoteDuplicateSetup:
                        Duplicating = frame.Byte() != 0;
                        return Reply(frame.Opcode, Success);
                    case RpUpdateControl:
                        return ControlRpUpdate(frame);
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

        private static uint Long(byte[] bytes, int start)
        {
            return ((uint)bytes[start] << 24) | ((uint)bytes[start + 1] << 16) | ((uint)bytes[start + 2] << 8) | bytes[start + 3];
        }
    }
}
