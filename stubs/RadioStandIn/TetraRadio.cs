// Part of the radio stand-in (a plain stand-in for the radio device, which cannot be had here).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace RadioStandIn
{
    /// <summary>
    /// A Tetra radio as the library's Tetra messages see it: a flash device (64 MB, erased to 0xFF;
    /// a write clears bits, an erase sets them again), the codeplug in the flash as an FDI area, the
    /// flash descriptor table, its identity (hardware ID, CPU ID, TEI, flash IDs) and its mode. It
    /// answers SBEP requests, AT commands, RP messages and, in boot mode, the kernel download, in
    /// the frames the library's TetraMessage classes use, from what it holds. Settings (all
    /// optional): hwId (1316), cpAddress (0xF00000), cpSize (0x40000), cpBlockSize (0x20000), model
    /// (M25), serial, issi, mcc, mnc, softwareVersion, tei (16 hex digits), uid (hex), mode (cps).
    /// </summary>
    public class TetraRadio
    {
        public const uint FlashSize = 0x4000000;
        private const uint PageSize = 0x10000;
        private const byte FlashVendor = 137;
        private const ushort FlashDevice = 8830;
        private const int FdtRecordSize = 64;

        // SBEP reply status
        private const byte Success = 0, Refused = 1, UnknownOpcode = 2, BadRequest = 3;

        private readonly object sync = new object();
        private readonly Dictionary<uint, byte[]> pages = new Dictionary<uint, byte[]>();
        private readonly List<byte[]> fdtRecords = new List<byte[]>();
        private readonly List<Tuple<uint, uint>> lockedRanges = new List<Tuple<uint, uint>>();

        private byte memoryType = 255;
        private ushort readSize = 0x400;
        private uint eraseStart, eraseEnd;
        private ushort cpBlockKey;
        private uint cpOffset;
        private string dmsAccessCode = "00000000";
        private string dmsData = "DMS-EMPTY";

        public TetraRadio(StandInSettings settings)
        {
            HwId = (ushort)settings.GetInt("hwId", 1316);
            CpAddress = ParseUInt(settings.Get("cpAddress", "0xF00000"));
            CpSize = ParseUInt(settings.Get("cpSize", "0x40000"));
            CpBlockSize = ParseUInt(settings.Get("cpBlockSize", "0x20000"));
            Uid = HexBytes(settings.Get("uid", "0123456789ABCDEF"));
            Tei = HexBytes(settings.Get("tei", "8262010000012345"));
            SoftwareVersion = settings.Get("softwareVersion", "T14.001.0106");
            Mode = settings.Get("mode", "cps");

            byte[] root = new byte[1024];
            BitConverter.GetBytes((ushort)0x0001).CopyTo(root, 0);
            BitConverter.GetBytes((ushort)0x0006).CopyTo(root, 2);
            Encoding.ASCII.GetBytes(settings.Get("model", "M25")).CopyTo(root, 8);
            Encoding.ASCII.GetBytes(settings.Get("serial", "SN00000001")).CopyTo(root, 25);
            BitConverter.GetBytes((uint)settings.GetInt("issi", 1001)).CopyTo(root, 44);
            BitConverter.GetBytes((ushort)settings.GetInt("mcc", 65100)).CopyTo(root, 48);
            BitConverter.GetBytes((ushort)settings.GetInt("mnc", 0x0002)).CopyTo(root, 50);
            Encoding.ASCII.GetBytes(SoftwareVersion).CopyTo(root, 52);
            var codeplug = new List<KeyValuePair<ushort, byte[]>>
            {
                new KeyValuePair<ushort, byte[]>(BlockKey("RT"), root),
                new KeyValuePair<ushort, byte[]>(BlockKey("CH"), Encoding.ASCII.GetBytes("channel 1: 380.0125 MHz"))
            };
            Write(CpAddress, FdiArea.Pack(codeplug, CpSize, CpBlockSize));

            // The firmware's release ID, found through the pointer at ReleaseIdPointer, names the
            // flash pack area and the packs it takes; the area holds an English language pack (L1)
            // and its font (F17).
            Write(ReleaseIdPointer, BitConverter.GetBytes(ReleaseIdAddress));
            Write(ReleaseIdAddress, ReleaseId(SoftwareVersion));
            byte[] english = FlashPack(1, 1, 7);
            Write(FlashPackStart, english);
            Write(FlashPackStart + (uint)english.Length, FlashPack(2, 17, 7));
        }

        public const uint ReleaseIdPointer = 1024;
        public const uint ReleaseIdAddress = 0x1000;
        public const uint FlashPackStart = 0x01000000;
        public const uint FlashPackEnd = 0x01100000;

        /// <summary>
        /// A release ID with flash pack info (little-endian, 336 bytes): copyright, software
        /// version, build date, the pack area and the packs it takes (a language and a font pack of
        /// platform 0x22, release 1, revision 2).
        /// </summary>
        public static byte[] ReleaseId(string softwareVersion)
        {
            byte[] data = new byte[336];
            Encoding.ASCII.GetBytes("Copyright (C) 1996,97,98,99,2002 Pritatro Inc. All rights reserved.").CopyTo(data, 0);
            Encoding.ASCII.GetBytes(softwareVersion).CopyTo(data, 69);
            Encoding.ASCII.GetBytes("Sun Jul 13 18:00:44 EST 2003").CopyTo(data, 91);
            BitConverter.GetBytes(FlashPackStart).CopyTo(data, 128);
            BitConverter.GetBytes(FlashPackEnd).CopyTo(data, 132);
            data[136] = 2;
            new byte[] { 1, 0x22, 1, 2, 0, 2, 0x22, 1, 2, 0 }.CopyTo(data, 137);
            return data;
        }

        /// <summary>
        /// A 64-byte flash pack of platform 0x22, release 1, revision 2: checksum (the byte sum of
        /// the rest), size, type, version, the pack's ID and the ID of the font it goes with.
        /// </summary>
        public static byte[] FlashPack(byte type, byte id, uint fontId)
        {
            byte[] data = new byte[64];
            BitConverter.GetBytes((uint)data.Length).CopyTo(data, 4);
            data[8] = type;
            data[9] = 0x22;
            data[10] = 1;
            data[11] = 2;
            if (type == 1)
            {
                data[16] = id;
                BitConverter.GetBytes(fontId).CopyTo(data, 36);
            }
            else
            {
                BitConverter.GetBytes((uint)id).CopyTo(data, 16);
                BitConverter.GetBytes(fontId).CopyTo(data, 32);
            }
            BitConverter.GetBytes((uint)data.Sum(b => b)).CopyTo(data, 0);
            return data;
        }

        public ushort HwId { get; private set; }

        public ushort BaseHwId { get; private set; }

        public uint CpAddress { get; private set; }

        public uint CpSize { get; private set; }

        public uint CpBlockSize { get; private set; }

        public byte[] Uid { get; private set; }

        public byte[] Tei { get; private set; }

        public string SoftwareVersion { get; private set; }

        /// <summary>
        /// The radio's mode: "cps" (programming), "cpwd" (programming with watchdog), "cp", "normal",
        /// "programming" and "massstorage" (after the AT resets), "boot" (waits for a kernel) or
        /// "off".
        /// </summary>
        public string Mode { get; set; }

        public bool CorruptFlag { get; private set; }

        /// <summary>
        /// Makes the radio refuse any erase that touches start..end (end exclusive).
        /// </summary>
        public void LockRange(uint start, uint end)
        {
            lock (sync)
            {
                lockedRanges.Add(Tuple.Create(start, end));
            }
        }

        /// <summary>
        /// The codeplug blocks the FDI area in the flash holds, by their two-letter IDs; empty when
        /// the area holds no readable FDI.
        /// </summary>
        public Dictionary<ushort, byte[]> CodeplugBlocks()
        {
            lock (sync)
            {
                return FdiArea.Unpack(Read(CpAddress, CpSize)) ?? new Dictionary<ushort, byte[]>();
            }
        }

        public static ushort BlockKey(string id)
        {
            return (ushort)(id[0] | id[1] << 8);
        }

        public byte[] Read(uint address, uint length)
        {
            lock (sync)
            {
                byte[] data = new byte[length];
                for (uint i = 0; i < length; i++)
                {
                    byte[] page;
                    uint at = address + i;
                    data[i] = pages.TryGetValue(at / PageSize, out page) ? page[at % PageSize] : (byte)0xFF;
                }
                return data;
            }
        }

        /// <summary>
        /// Programs bytes into the flash: a bit that is clear stays clear until an erase.
        /// </summary>
        public void Write(uint address, byte[] data)
        {
            lock (sync)
            {
                for (uint i = 0; i < data.Length; i++)
                {
                    Page(address + i)[(address + i) % PageSize] &= data[i];
                }
            }
        }

        private byte[] Page(uint address)
        {
            byte[] page;
            if (!pages.TryGetValue(address / PageSize, out page))
            {
                page = Enumerable.Repeat((byte)0xFF, (int)PageSize).ToArray();
                pages[address / PageSize] = page;
            }
            return page;
        }

        private void Erase(uint start, uint end)
        {
            for (uint page = start / PageSize; page <= (end - 1) / PageSize && end > start; page++)
            {
                byte[] data;
                if (!pages.TryGetValue(page, out data))
                {
                    continue;
                }
                uint from = Math.Max(start, page * PageSize) - page * PageSize;
                uint to = Math.Min(end, (page + 1) * PageSize) - page * PageSize;
                for (uint i = from; i < to; i++)
                {
                    data[i] = 0xFF;
                }
            }
        }

        /// <summary>
        /// Answers one SBEP request: the reply status and payload.
        /// </summary>
        public byte AnswerSbep(byte opcode, byte[] request, out byte[] reply)
        {
            reply = new byte[0];
            lock (sync)
            {
                switch (opcode)
                {
                    case 0x01: // status: ready, application running
                        reply = new byte[] { 0x80 };
                        return Success;
                    case 0x02: // hardware ID
                        reply = BigEndian(HwId, 2);
                        return Success;
                    case 0x03: // base hardware ID
                        BaseHwId = (ushort)Number(request, 0, 2);
                        return Success;
                    case 0x04:
                        reply = Uid;
                        return Success;
                    case 0x05:
                        reply = Tei;
                        return Success;
                    case 0x06: // flash vendor and device
                        reply = BigEndian(FlashVendor, 2).Concat(BigEndian(FlashDevice, 2)).ToArray();
                        return Success;
                    case 0x07: // hardware configuration: section 0, two bytes, the hardware ID
                        reply = new byte[] { 0x00, 0x02 }.Concat(BigEndian(HwId, 2)).ToArray();
                        return reply.Length <= Number(request, 0, 2) ? Success : Refused;
                    case 0x08:
                        reply = Encoding.ASCII.GetBytes("OMAP;" + HwId);
                        return Success;
                    case 0x09:
                        reply = new byte[] { 0 };
                        return Success;
                    case 0x10:
                        memoryType = request[0];
                        return Success;
                    case 0x11: // FastLZ read and write compression: this radio has none
                    case 0x12:
                        return request[0] == 0 ? Success : Refused;
                    case 0x13:
                        readSize = (ushort)Number(request, 0, 2);
                        return Success;
                    case 0x14: // read at an address the size set before
                        {
                            uint address = Number(request, 0, 4);
                            if (memoryType != 0 || (ulong)address + readSize > FlashSize)
                            {
                                return Refused;
                            }
                            reply = Read(address, readSize);
                            return Success;
                        }
                    case 0x15: // write at an address; no data marks the end of a write
                        {
                            uint address = Number(request, 0, 4);
                            if (memoryType != 0 || (ulong)address + (ulong)(request.Length - 4) > FlashSize)
                            {
                                return Refused;
                            }
                            Write(address, request.Skip(4).ToArray());
                            return Success;
                        }
                    case 0x16:
                        eraseStart = Number(request, 0, 4);
                        eraseEnd = Number(request, 4, 4);
                        return Success;
                    case 0x17:
                        if (eraseEnd > FlashSize || eraseEnd < eraseStart
                            || lockedRanges.Any(r => r.Item1 < eraseEnd && eraseStart < r.Item2))
                        {
                            return Refused;
                        }
                        Erase(eraseStart, eraseEnd);
                        return Success;
                    case 0x18: // codeplug block and offset for the next codeplug read
                        cpOffset = Number(request, 0, 4);
                        cpBlockKey = (ushort)(request[4] | request[5] << 8);
                        return Success;
                    case 0x19:
                        {
                            byte[] block;
                            uint size = Number(request, 0, 2);
                            if (!CodeplugBlocks().TryGetValue(cpBlockKey, out block) || cpOffset + size > block.Length)
                            {
                                return Refused;
                            }
                            reply = block.Skip((int)cpOffset).Take((int)size).ToArray();
                            return Success;
                        }
                    case 0x20:
                        reply = fdtRecords.SelectMany(r => r).ToArray();
                        return Success;
                    case 0x21:
                        {
                            if (request.Length != FdtRecordSize)
                            {
                                return BadRequest;
                            }
                            int index = fdtRecords.FindIndex(r => r.Take(4).SequenceEqual(request.Take(4)));
                            if (index < 0)
                            {
                                fdtRecords.Add(request);
                            }
                            else
                            {
                                fdtRecords[index] = request;
                            }
                            return Success;
                        }
                    case 0x22:
                        CorruptFlag = true;
                        return Success;
                    case 0x23:
                        CorruptFlag = false;
                        return Success;
                    case 0x24:
                        return Success;
                    case 0x30: // reset into normal, codeplug or codeplug-with-watchdog mode
                        if (request[0] > 2)
                        {
                            return Refused;
                        }
                        Mode = new[] { "normal", "cp", "cpwd" }[request[0]];
                        return Success;
                    case 0x31:
                        Mode = "off";
                        return Success;
                    default:
                        return UnknownOpcode;
                }
            }
        }

        /// <summary>
        /// Answers one AT command line: the reply lines, the last the final result.
        /// </summary>
        public List<string> AnswerAt(string command)
        {
            lock (sync)
            {
                string[] args = command.Contains("=") ? command.Substring(command.IndexOf('=') + 1).Split(',').Select(a => a.Trim('"')).ToArray() : new string[0];
                string name = command.Contains("=") ? command.Substring(0, command.IndexOf('=')) : command;
                switch (name.ToUpperInvariant())
                {
                    case "AT":
                        return Ok();
                    case "AT+CBC":
                        return Ok("+CBC: 1,80");
                    case "AT+MMODE?":
                        return Ok("+MMODE: " + (Mode == "programming" ? 1 : Mode == "massstorage" ? 3 : 0));
                    case "AT+MEMERG?":
                        return Ok("+MEMERG: 0");
                    case "AT+MINFO?":
                        return Ok(string.Format("+MINFO: Pritatro,M25,{0},{1},{2}", SoftwareVersion, Hex(Uid), Hex(Tei)));
                    case "AT+MRESET":
                        if (args.Length > 0 && args[0] == "1")
                        {
                            Mode = "programming";
                            return Ok();
                        }
                        if (args.Length > 0 && args[0] == "2")
                        {
                            Mode = "massstorage";
                            return Ok();
                        }
                        return new List<string> { "+CME ERROR: 50" };
                    case "AT+MRPSTATE":
                        return Ok();
                    case "AT+MDMS":
                        return args.Length == 1 && args[0] == dmsAccessCode ? Ok("+MDMS: " + dmsData) : new List<string> { "+CME ERROR: 16" };
                    case "AT+MDMSERASE":
                        if (args.Length != 1 || args[0] != dmsAccessCode)
                        {
                            return new List<string> { "+CME ERROR: 16" };
                        }
                        dmsData = string.Empty;
                        return Ok();
                    case "AT+MDMSCODE":
                        if (args.Length != 2 || args[0] != dmsAccessCode)
                        {
                            return new List<string> { "+CME ERROR: 16" };
                        }
                        dmsAccessCode = args[1];
                        return Ok();
                    default:
                        return new List<string> { "ERROR" };
                }
            }
        }

        /// <summary>
        /// Answers one RP message: the result byte (0 success) and the reply data.
        /// </summary>
        public byte AnswerRp(byte messageId, byte[] request, out byte[] reply)
        {
            reply = new byte[0];
            lock (sync)
            {
                switch (messageId)
                {
                    case 0x01: // indication: the terminal state (4 normal, 3 data) and the TEI
                        reply = new[] { (byte)(Mode == "data" ? 3 : 4) }.Concat(Encoding.ASCII.GetBytes(Hex(Tei))).ToArray();
                        return 0;
                    case 0x02: // terminal ID: type, serial number, transceiver CPU ID, die ID
                        reply = new byte[45];
                        Encoding.ASCII.GetBytes("CH000001").CopyTo(reply, 1);
                        Uid.CopyTo(reply, 13);
                        Uid.CopyTo(reply, 29);
                        return 0;
                    case 0x03: // versions: protocol 2, portable, firmware from the software version
                        reply = new byte[12];
                        reply[0] = 2;
                        BigEndian(ushort.Parse(SoftwareVersion.Substring(8, 4), CultureInfo.InvariantCulture), 2).CopyTo(reply, 3);
                        return 0;
                    case 0x04:
                        return 0;
                    case 0x05: // reset: 0 normal, 1 data
                        if (request.Length != 1 || request[0] > 1)
                        {
                            return 8;
                        }
                        Mode = request[0] == 1 ? "data" : "normal";
                        return 0;
                    default:
                        return 8;
                }
            }
        }

        /// <summary>
        /// The kernel download of a radio in boot mode: a load record is taken, a go record starts
        /// the kernel and the radio comes up in programming mode.
        /// </summary>
        public bool AnswerKernel(byte record)
        {
            lock (sync)
            {
                if (record == (byte)'G')
                {
                    Mode = "cps";
                }
                return Mode == "boot" || record == (byte)'G';
            }
        }

        private static List<string> Ok(params string[] lines)
        {
            return lines.Concat(new[] { "OK" }).ToList();
        }

        private static uint Number(byte[] data, int offset, int length)
        {
            uint value = 0;
            for (int i = 0; i < length; i++)
            {
                value = value << 8 | data[offset + i];
            }
            return value;
        }

        private static byte[] BigEndian(uint value, int length)
        {
            byte[] data = new byte[length];
            for (int i = length - 1; i >= 0; i--, value >>= 8)
            {
                data[i] = (byte)value;
            }
            return data;
        }

        private static string Hex(byte[] data)
        {
            return string.Concat(data.Select(b => b.ToString("X2")));
        }

        private static byte[] HexBytes(string hex)
        {
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }

        private static uint ParseUInt(string text)
        {
            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? Convert.ToUInt32(text.Substring(2), 16) : uint.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
