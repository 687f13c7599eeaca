// Part of the radio stand-in (a plain stand-in for the radio device, which cannot be had here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace RadioStandIn
{
    /// <summary>
    /// The radio's XCMP side: answers the payload of each XNL data message. It holds the radio's
    /// identity (versions, serial numbers, model), its codeplug ISH items, its files and its
    /// language and TTS packs, keeps what is written and answers reads from what it holds.
    /// Every frame is a two-byte big-endian opcode and big-endian fields; a reply carries the
    /// opcode with 0x8000 set, a result byte (0 = success) and its fields.
    /// </summary>
    public partial class XcmpRadio
    {
        private const ushort ReplyFlag = 0x8000;
        private const ushort Version = 0x000F;
        private const ushort SerialNumber = 0x0011;
        private const ushort ModelNumber = 0x0012;
        private const ushort SuperBundle = 0x002E;
        private const ushort LanguagePackInfo = 0x002A;
        private const ushort LanguagePackControl = 0x002B;
        private const ushort ReadIshItem = 0x0101;
        private const ushort DeleteIshIds = 0x0102;
        private const ushort WriteIshItem = 0x0103;
        private const ushort ReadIshTypeSet = 0x0104;
        private const ushort ReadIshIdSet = 0x0105;
        private const ushort IshReorg = 0x0107;
        private const ushort FileAccess = 0x0445;
        private const ushort TransferData = 0x0446;

        private const byte Success = 0x00;
        private const byte OpcodeNotSupported = 0x02;
        private const byte ParameterError = 0x03;
        private const byte UnrecognizedValue = 0x05;

        // File access types
        private const byte FileRead = 0, FileWrite = 1, FileErase = 2, FileList = 3, FileLength = 4, FileCreate = 5, FreeSpace = 7;

        // Language pack operations; a TTS pack's operation has 0x20 added
        private const byte PackStart = 0x00, PackUnit = 0x01, PackEnd = 0x02, PackDelete = 0x10, TtsPack = 0x20;
        private const byte AllPacks = 0x01, AllTtsPacks = 0x03, SinglePack = 0x00;

        private readonly object sync = new object();
        private readonly Dictionary<byte, string> versions = new Dictionary<byte, string>();
        private readonly Dictionary<byte, byte[]> serials = new Dictionary<byte, byte[]>();
        private readonly SortedDictionary<Tuple<byte, ushort, ushort>, byte[]> items = new SortedDictionary<Tuple<byte, ushort, ushort>, byte[]>();
        private readonly SortedDictionary<string, byte[]> files = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
        private readonly List<KeyValuePair<byte[], byte[]>>[] packs = { new List<KeyValuePair<byte[], byte[]>>(), new List<KeyValuePair<byte[], byte[]>>() };
        private readonly uint fileSpace;
        private readonly uint packSpace;
        private readonly bool pcr;
        private string model;

        // The transfer a file access opened: its file key, the data and, for a write, the size
        private string transferKey;
        private MemoryStream transferData;
        private uint transferSize;
        private bool transferIsWrite;

        // The pack being added: its kind (0 language, 1 TTS), its ID and its data
        private int packKind = -1;
        private byte[] packId;
        private MemoryStream packData;

        /// <summary>
        /// Identity and room from settings: `family` (PCR, or any other for an Astro or AMP radio),
        /// `serial`, `productSerial`, `model`, `softwareVersion`, `fileSpace` and `packSpace` (bytes).
        /// </summary>
        public XcmpRadio(StandInSettings settings)
        {
            pcr = string.Equals(settings.Get("family", "ASTRO"), "PCR", StringComparison.OrdinalIgnoreCase);
            versions[0x0B] = settings.Get("softwareVersion", "R01.02.03");
            versions[0x30] = settings.Get("bootloaderVersion", "R01.00.01");
            versions[0x43] = settings.Get("codeplugVersion", "R02.00.00");
            serials[0x00] = Encoding.ASCII.GetBytes(settings.Get("serial", "867TSA0001"));
            serials[0x06] = Encoding.ASCII.GetBytes(settings.Get("productSerial", "PRD0000001"));
            model = settings.Get("model", "H98QDH9PW7AN");
            fileSpace = (uint)settings.GetInt("fileSpace", 4 << 20);
            packSpace = (uint)settings.GetInt("packSpace", 1 << 20);
            InitAstro(settings);
            InitPcr(settings);
        }

        /// <summary>
        /// Answers one XCMP request; unknown opcodes get OpcodeNotSupported.
        /// </summary>
        public byte[] Answer(byte[] request)
        {
            if (request.Length < 2)
            {
                return null;
            }
            lock (sync)
            {
                try
                {
                    return Dispatch(new Frame(request));
                }
                catch (IndexOutOfRangeException)
                {
                    return Reply(Word(request, 0), ParameterError);
                }
            }
        }

        private byte[] Dispatch(Frame request)
        {
            byte[] pcrReply = DispatchPcr(request);
            if (pcrReply != null)
            {
                return pcrReply;
            }
            switch (request.Opcode)
            {
                case Version:
                    return ReadVersion(request);
                case SerialNumber:
                    return ReadWriteSerial(request);
                case ModelNumber:
                    return ReadWriteModel(request);
                case SuperBundle:
                    return Bundle(request);
                case ReadIshItem:
                    return ReadItem(request);
                case WriteIshItem:
                    return WriteItem(request);
                case DeleteIshIds:
                    return DeleteItems(request);
                case ReadIshTypeSet:
                    return ReadTypes(request);
                case ReadIshIdSet:
                    return ReadIds(request);
                case IshReorg:
                    return Reply(request.Opcode, Success, request.Rest());
                case FileAccess:
                    return AccessFile(request);
                case TransferData:
                    return Transfer(request);
                case LanguagePackInfo:
                    return ReadPackInfo(request);
                case LanguagePackControl:
                    return ControlPack(request);
                default:
                    return AnswerAstro(request) ?? Reply(request.Opcode, OpcodeNotSupported);
            }
        }

        #region Identity

        private byte[] ReadVersion(Frame request)
        {
            string version;
            if (!versions.TryGetValue(request.Byte(), out version))
            {
                return Reply(request.Opcode, UnrecognizedValue);
            }
            return Reply(request.Opcode, Success, Encoding.ASCII.GetBytes(version));
        }

        /// <summary>
        /// Even operations read, the next odd one writes.
        /// </summary>
        private byte[] ReadWriteSerial(Frame request)
        {
            byte operation = request.Byte();
            byte readOperation = (byte)(operation & 0xFE);
            if (operation != readOperation)
            {
                serials[readOperation] = request.Rest();
                return Reply(request.Opcode, Success);
            }
            byte[] serial;
            if (!serials.TryGetValue(readOperation, out serial))
            {
                return Reply(request.Opcode, UnrecognizedValue);
            }
            return Reply(request.Opcode, Success, serial);
        }

        private byte[] ReadWriteModel(Frame request)
        {
            if (request.Byte() == 1)
            {
                model = request.String();
                return Reply(request.Opcode, Success);
            }
            return Reply(request.Opcode, Success, Encoding.ASCII.GetBytes(model + "\0"));
        }

        #endregion

        #region ISH items

        /// <summary>
        /// Answers each child in turn (stopping at a failed one unless asked to go on); the
        /// bundle's own result is success, each child reply carries its own.
        /// </summary>
        private byte[] Bundle(Frame request)
        {
            int count = request.Byte();
            bool continueIfFail = request.Byte() != 0;
            var replies = new List<byte[]>();
            for (int i = 0; i < count; i++)
            {
                byte[] child = request.Bytes(request.Word());
                byte[] reply = child.Length < 2 ? Reply(0, ParameterError) : Dispatch(new Frame(child));
                replies.Add(reply);
                if (reply[2] != Success && !continueIfFail)
                {
                    break;
                }
            }

            var body = new MemoryStream();
            body.WriteByte((byte)replies.Count);
            foreach (byte[] reply in replies)
            {
                body.WriteByte((byte)(reply.Length >> 8));
                body.WriteByte((byte)reply.Length);
                body.Write(reply, 0, reply.Length);
            }
            return Reply(request.Opcode, Success, body.ToArray());
        }

        private byte[] ReadItem(Frame request)
        {
            byte partition = request.Byte();
            ushort type = request.Word(), id = request.Word(), count = request.Word(), offset = request.Word();
            byte[] item;
            if (!items.TryGetValue(Tuple.Create(partition, type, id), out item) || offset > item.Length)
            {
                return Reply(request.Opcode, UnrecognizedValue);
            }
            count = (ushort)Math.Min(count, item.Length - offset);
            byte[] data = new byte[count];
            Buffer.BlockCopy(item, offset, data, 0, count);
            return Reply(request.Opcode, Success, Fields(partition, type, id, count, offset, (ushort)item.Length), data);
        }

        /// <summary>
        /// A chunk of an item: an item of another size is made anew at the size the chunk names.
        /// </summary>
        private byte[] WriteItem(Frame request)
        {
            byte partition = request.Byte();
            ushort type = request.Word(), id = request.Word(), count = request.Word(), offset = request.Word(), size = request.Word();
            byte[] data = request.Bytes(count);
            if (offset + count > size)
            {
                return Reply(request.Opcode, ParameterError);
            }
            var key = Tuple.Create(partition, type, id);
            byte[] item;
            if (!items.TryGetValue(key, out item) || item.Length != size)
            {
                item = new byte[size];
                items[key] = item;
            }
            Buffer.BlockCopy(data, 0, item, offset, count);
            return Reply(request.Opcode, Success, Fields(partition, type, id, count, offset, size));
        }

        private byte[] DeleteItems(Frame request)
        {
            byte partition = request.Byte();
            ushort type = request.Word(), start = request.Word(), end = request.Word();
            foreach (var key in items.Keys.Where(k => k.Item1 == partition && k.Item2 == type && k.Item3 >= start && k.Item3 <= end).ToList())
            {
                items.Remove(key);
            }
            return Reply(request.Opcode, Success, Fields(partition, type, start, end));
        }

        private byte[] ReadTypes(Frame request)
        {
            byte partition = request.Byte();
            ushort count = request.Word(), offset = request.Word();
            ushort[] types = items.Keys.Where(k => k.Item1 == partition).Select(k => k.Item2).Distinct().ToArray();
            ushort[] page = types.Skip(offset).Take(count).ToArray();
            return Reply(request.Opcode, Success, Fields(partition, (ushort)page.Length, offset, (ushort)types.Length), Fields(page));
        }

        private byte[] ReadIds(Frame request)
        {
            byte partition = request.Byte();
            ushort type = request.Word(), count = request.Word(), offset = request.Word();
            ushort[] ids = items.Keys.Where(k => k.Item1 == partition && k.Item2 == type).Select(k => k.Item3).ToArray();
            ushort[] page = ids.Skip(offset).Take(count).ToArray();
            return Reply(request.Opcode, Success, Fields(partition, type, (ushort)page.Length, offset, (ushort)ids.Length), Fields(page));
        }

        #endregion

        #region Files

        /// <summary>
        /// Opens a read or write transfer, or creates, erases, lists or sizes a file or directory.
        /// Files are kept by partition and path; a directory is every path under it.
        /// </summary>
        private byte[] AccessFile(Frame request)
        {
            byte type = request.Byte();
            ushort partition = request.Word();
            uint option = request.Long(), size = request.Long(), offset = request.Long();
            byte[] pathBytes = request.Bytes(request.Word());
            string path = Encoding.UTF8.GetString(pathBytes).TrimEnd('\0');
            // A path without its leading slash names the same file from the root.
            string key = partition + ":" + (path.StartsWith("/", StringComparison.Ordinal) ? path : "/" + path);
            string directory = key.EndsWith("/", StringComparison.Ordinal) ? key : key + "/";
            var inDirectory = files.Where(f => f.Key.StartsWith(directory, StringComparison.Ordinal)).ToList();
            byte[] content;
            bool exists = files.TryGetValue(key, out content);

            switch (type)
            {
                case FileRead:
                    if (!exists)
                    {
                        return Reply(request.Opcode, UnrecognizedValue);
                    }
                    StartTransfer(key, content, false, (uint)content.Length);
                    size = (uint)content.Length;
                    break;
                case FileWrite:
                    if (size > FreeFileSpace() + (exists ? (uint)content.Length : 0))
                    {
                        return Reply(request.Opcode, ParameterError);
                    }
                    StartTransfer(key, new byte[0], true, size);
                    break;
                case FileCreate:
                    files[key] = new byte[0];
                    break;
                case FileErase:
                    if (!exists && inDirectory.Count == 0)
                    {
                        return Reply(request.Opcode, UnrecognizedValue);
                    }
                    files.Remove(key);
                    inDirectory.ForEach(f => files.Remove(f.Key));
                    break;
                case FileLength:
                    if (!exists && inDirectory.Count == 0)
                    {
                        return Reply(request.Opcode, UnrecognizedValue);
                    }
                    size = exists ? (uint)content.Length : (uint)inDirectory.Sum(f => f.Value.Length);
                    break;
                case FileList:
                    byte[] listing = List(directory, inDirectory);
                    StartTransfer(key, listing, false, (uint)listing.Length);
                    size = (uint)listing.Length;
                    break;
                case FreeSpace:
                    size = FreeFileSpace();
                    break;
                default:
                    return Reply(request.Opcode, UnrecognizedValue);
            }
            return Reply(request.Opcode, Success, new[] { type }, Fields(partition), Fields(option, size, offset), Fields((ushort)pathBytes.Length), pathBytes);
        }

        /// <summary>
        /// The entries right under a directory, each a type byte (1 file, 0 directory), the size
        /// as four bytes and the name ending with a zero byte.
        /// </summary>
        private static byte[] List(string directory, List<KeyValuePair<string, byte[]>> inDirectory)
        {
            var listing = new MemoryStream();
            var directories = new HashSet<string>();
            foreach (var file in inDirectory)
            {
                string name = file.Key.Substring(directory.Length);
                int slash = name.IndexOf('/');
                bool isFile = slash < 0;
                if (!isFile)
                {
                    name = name.Substring(0, slash);
                    if (!directories.Add(name))
                    {
                        continue;
                    }
                }
                byte[] entry = Fields((uint)(isFile ? file.Value.Length : 0));
                listing.WriteByte(isFile ? (byte)1 : (byte)0);
                listing.Write(entry, 0, entry.Length);
                byte[] nameBytes = Encoding.UTF8.GetBytes(name + "\0");
                listing.Write(nameBytes, 0, nameBytes.Length);
            }
            return listing.ToArray();
        }

        private uint FreeFileSpace()
        {
            long used = files.Sum(f => (long)f.Value.Length);
            return used >= fileSpace ? 0 : (uint)(fileSpace - used);
        }

        private void StartTransfer(string key, byte[] data, bool isWrite, uint size)
        {
            transferKey = key;
            transferData = new MemoryStream();
            transferData.Write(data, 0, data.Length);
            transferData.Position = 0;
            transferIsWrite = isWrite;
            transferSize = size;
        }

        /// <summary>
        /// One packet of the open transfer: a write appends the data and keeps the file once all
        /// of it has come; a read answers with the next bytes.
        /// </summary>
        private byte[] Transfer(Frame request)
        {
            byte type = request.Byte();
            ushort sequence = request.Word(), length = request.Word();
            if (transferData == null)
            {
                return Reply(request.Opcode, ParameterError);
            }

            byte[] data = new byte[0];
            if (transferIsWrite)
            {
                byte[] received = request.Bytes(length);
                transferData.Write(received, 0, received.Length);
                if (transferData.Length >= transferSize)
                {
                    files[transferKey] = transferData.ToArray();
                    transferData = null;
                }
            }
            else
            {
                data = new byte[Math.Min(length, transferData.Length - transferData.Position)];
                transferData.Read(data, 0, data.Length);
                length = (ushort)data.Length;
                if (transferData.Position >= transferData.Length)
                {
                    transferData = null;
                }
            }
            return Reply(request.Opcode, Success, new[] { type }, Fields(sequence, length), data);
        }

        #endregion

        #region Language packs

        private byte[] ReadPackInfo(Frame request)
        {
            byte operation = request.Byte();
            int kind = operation == AllTtsPacks ? 1 : 0;
            var listed = packs[kind];
            if (operation == SinglePack)
            {
                byte[] id = request.Bytes(16);
                listed = listed.Where(p => p.Key.SequenceEqual(id)).ToList();
            }
            else if (operation != AllPacks && operation != AllTtsPacks)
            {
                return Reply(request.Opcode, UnrecognizedValue);
            }

            var body = new MemoryStream();
            body.Write(Fields(FreePackSpace(kind)), 0, 4);
            body.WriteByte((byte)listed.Count);
            foreach (var pack in listed)
            {
                // The name is the pack ID, without its zero fill.
                int nameLength = pack.Key.Length;
                while (nameLength >= 2 && pack.Key[nameLength - 1] == 0 && pack.Key[nameLength - 2] == 0)
                {
                    nameLength -= 2;
                }
                byte[] fixedFields = Fields(0u, 0u, (uint)pack.Value.Length);
                body.WriteByte((byte)(kind == 0 ? 29 + nameLength : 44 + nameLength));
                body.Write(pack.Key, 0, 16);
                body.Write(fixedFields, 0, fixedFields.Length);
                if (kind == 1)
                {
                    // Language code (12 bytes), voice gender and an empty speaker name.
                    body.Write(new byte[14], 0, 14);
                    body.WriteByte((byte)nameLength);
                }
                body.Write(pack.Key, 0, nameLength);
            }
            return Reply(request.Opcode, Success, body.ToArray());
        }

        /// <summary>
        /// Start, payload units and end of a pack, or its deletion; a pack written again under
        /// the same ID replaces the old one.
        /// </summary>
        private byte[] ControlPack(Frame request)
        {
            byte operation = request.Byte();
            int kind = (operation & TtsPack) != 0 ? 1 : 0;
            var held = packs[kind];
            switch ((byte)(operation & ~TtsPack))
            {
                case PackStart:
                    packKind = kind;
                    packId = request.Bytes(16);
                    packData = new MemoryStream();
                    break;
                case PackUnit:
                    byte[] unit = request.Bytes(request.Word());
                    if (packKind != kind || packData.Length + unit.Length > FreePackSpace(kind))
                    {
                        return Reply(request.Opcode, ParameterError);
                    }
                    packData.Write(unit, 0, unit.Length);
                    break;
                case PackEnd:
                    if (packKind != kind)
                    {
                        return Reply(request.Opcode, ParameterError);
                    }
                    held.RemoveAll(p => p.Key.SequenceEqual(packId));
                    held.Add(new KeyValuePair<byte[], byte[]>(packId, packData.ToArray()));
                    packKind = -1;
                    break;
                case PackDelete:
                    byte[] id = request.Bytes(16);
                    if (held.RemoveAll(p => p.Key.SequenceEqual(id)) == 0)
                    {
                        return Reply(request.Opcode, UnrecognizedValue);
                    }
                    break;
                default:
                    return Reply(request.Opcode, UnrecognizedValue);
            }
            return Reply(request.Opcode, Success);
        }

        private uint FreePackSpace(int kind)
        {
            long used = packs[kind].Sum(p => (long)p.Value.Length);
            return used >= packSpace ? 0 : (uint)(packSpace - used);
        }

        #endregion

        #region Frames

        private static byte[] Reply(ushort opcode, byte result, params byte[][] fields)
        {
            var reply = new MemoryStream();
            reply.WriteByte((byte)((opcode | ReplyFlag) >> 8));
            reply.WriteByte((byte)(opcode | ReplyFlag));
            reply.WriteByte(result);
            foreach (byte[] field in fields)
            {
                reply.Write(field, 0, field.Length);
            }
            return reply.ToArray();
        }

        /// <summary>
        /// Big-endian bytes of the values: a byte, two bytes for a ushort, four for a uint.
        /// </summary>
        private static byte[] Fields(params object[] values)
        {
            var bytes = new List<byte>();
            foreach (object value in values)
            {
                if (value is byte)
                {
                    bytes.Add((byte)value);
                }
                else if (value is ushort)
                {
                    bytes.Add((byte)((ushort)value >> 8));
                    bytes.Add((byte)(ushort)value);
                }
                else if (value is uint)
                {
                    uint word = (uint)value;
                    bytes.AddRange(new[] { (byte)(word >> 24), (byte)(word >> 16), (byte)(word >> 8), (byte)word });
                }
                else if (value is ushort[])
                {
                    foreach (ushort item in (ushort[])value)
                    {
                        bytes.AddRange(Fields(item));
                    }
                }
            }
            return bytes.ToArray();
        }

        private static ushort Word(byte[] bytes, int start)
        {
            return (ushort)((bytes[start] << 8) | bytes[start + 1]);
        }

        /// <summary>
        /// A request read field by field, big-endian, after its opcode.
        /// </summary>
        private class Frame
        {
            private readonly byte[] bytes;
            private int position = 2;

            public Frame(byte[] bytes)
            {
                this.bytes = bytes;
                Opcode = XcmpRadio.Word(bytes, 0);
            }

            public ushort Opcode { get; private set; }

            public byte Byte()
            {
                return bytes[position++];
            }

            public ushort Word()
            {
                position += 2;
                return XcmpRadio.Word(bytes, position - 2);
            }

            public uint Long()
            {
                return ((uint)Word() << 16) | Word();
            }

            public byte[] Bytes(int count)
            {
                if (position + count > bytes.Length)
                {
                    throw new IndexOutOfRangeException();
                }
                byte[] result = new byte[count];
                Buffer.BlockCopy(bytes, position, result, 0, count);
                position += count;
                return result;
            }

            public byte[] Rest()
            {
                return Bytes(bytes.Length - position);
            }

            /// <summary>
            /// ASCII up to its zero byte.
            /// </summary>
            public string String()
            {
                int end = Array.IndexOf(bytes, (byte)0, position);
                string text = Encoding.ASCII.GetString(bytes, position, (end < 0 ? bytes.Length : end) - position);
                position = end < 0 ? bytes.Length : end + 1;
                return text;
            }
        }

        #endregion
    }
}
