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
    /// The PCR side of the radio's XCMP answers: more version types, codeplug attributes
    /// (memory, region, security capability), radio status (battery, physical serial, dates, and
    /// the Astro side's network attachment), program mode (refused while the radio is busy), reset,
    /// boot mode, the codeplug password and NAND/FTL image writes, which it keeps by partition and
    /// ID range. It starts with the codeplug a radio is shipped with.
    /// </summary>
    public partial class XcmpRadio
    {
        private const ushort CodeplugAttribute = 0x0026;
        private const ushort EnterBootMode = 0x0200;
        private const ushort NandAccess = 0x0443;
        private const ushort FtlAccess = 0x0444;
        private const ushort PasswordLock = 0x0467;

        private const byte RequestedModeInvalid = 0x04;
        private const byte OperationNotAllowed = 0x06;
        private const byte SessionMismatch = 0x09;
        private const byte AttributeWrite = 0x02;
        private const byte ImageWrite = 1, ImageErase = 2;
        private const byte PasswordStatus = 0x00, PasswordVerify = 0x01;

        private readonly Dictionary<byte, byte[]> attributes = new Dictionary<byte, byte[]>();
        private readonly Dictionary<byte, byte[]> statuses = new Dictionary<byte, byte[]>();
        private readonly SortedDictionary<string, byte[]> images = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
        private byte[] passwordHash;
        private byte remainingAttempts = 5;
        private string imageKey;
        private MemoryStream imageData;

        /// <summary>
        /// A busy radio refuses to enter program mode.
        /// </summary>
        public bool Busy { get; set; }

        public bool InProgramMode { get; private set; }

        /// <summary>
        /// The NAND and FTL images written, by "nand:" or "ftl:" partition:start-end.
        /// </summary>
        public IDictionary<string, byte[]> Images
        {
            get { lock (sync) { return new Dictionary<string, byte[]>(images); } }
        }

        /// <summary>
        /// Settings: `securityVersion` (the codeplug version),
        /// `l3BootloaderVersion`, `configurationVersion`, `kernelVersion` (none unless set), `availableMemory`,
        /// `region`, `securityCapability`, `lowBattery` (1 = low), `physicalSerial`, `smaDate`,
        /// `warrantyDate`, `password` (hex of its hash; none = no password) and `busy` (1 = busy).
        /// </summary>
        private void InitPcr(StandInSettings settings)
        {
            versions[0x0A] = settings.Get("securityVersion", "170000");
            versions[0x35] = settings.Get("l3BootloaderVersion", "R01.00.00");
            versions[0x51] = settings.Get("configurationVersion", "R01.00.00");
            if (settings.Get("kernelVersion", null) != null)
            {
                versions[0x52] = settings.Get("kernelVersion", null);
            }
            attributes[0x01] = Fields((uint)settings.GetInt("availableMemory", 8 << 20));
            attributes[0x03] = new[] { (byte)settings.GetInt("region", 1) };
            attributes[0x09] = new[] { (byte)settings.GetInt("securityCapability", 0) };
            statuses[0x04] = new[] { (byte)settings.GetInt("lowBattery", 0) };
            statuses[0x4B] = Encoding.ASCII.GetBytes(settings.Get("physicalSerial", "PSN0000001"));
            statuses[0x50] = new[] { (byte)settings.GetInt("smaDate", 1) };
            statuses[0x51] = new[] { (byte)settings.GetInt("warrantyDate", 2) };
            statuses[0x2D] = new byte[] { 0 };
            string password = settings.Get("password", null);
            passwordHash = password == null ? null : Hex(password);
            Busy = settings.GetInt("busy", 0) == 1;

            // The codeplug a radio is shipped with: an item in each of its application (0x80),
            // security (0x81), tuning (0x82) and configuration file set (0x87) partitions.
            items[Tuple.Create((byte)0x80, (ushort)0x0001, (ushort)0)] = new byte[] { 0, 0, 0, 1 };
            items[Tuple.Create((byte)0x81, (ushort)0x1010, (ushort)0)] = new byte[0x50];
            items[Tuple.Create((byte)0x82, (ushort)0x2001, (ushort)0)] = new byte[] { 0x12, 0x34 };
            items[Tuple.Create((byte)0x87, (ushort)0x1130, (ushort)0)] = new byte[] { 1 };
        }

        /// <summary>
        /// Answers the PCR requests; null for the requests the rest of the radio answers.
        /// </summary>
        private byte[] DispatchPcr(Frame request)
        {
            switch (request.Opcode)
            {
                case RadioReset:
                    InProgramMode = false;
                    return Reply(request.Opcode, Success);
                case EnterBootMode:
                    return Reply(request.Opcode, Success);
                case RadioStatus:
                    byte condition = request.Byte();
                    byte[] status;
                    return statuses.TryGetValue(condition, out status)
                        ? Reply(request.Opcode, Success, new[] { condition }, status)
                        : Reply(request.Opcode, UnrecognizedValue);
                case CodeplugAttribute:
                    return Attribute(request);
                case ProgramMode:
                    byte action = request.Byte();
                    if (action == 0 && Busy)
                    {
                        return Reply(request.Opcode, OperationNotAllowed);
                    }
                    InProgramMode = action == 0;
                    return Reply(request.Opcode, Success, new[] { action });
                case PasswordLock:
                    return Password(request);
                case NandAccess:
                case FtlAccess:
                    return ImageAccess(request);
                case FileAccess:
                    imageKey = null;
                    return null;
                case TransferData:
                    return imageKey == null ? null : ImageTransfer(request);
                default:
                    return null;
            }
        }

        private byte[] Attribute(Frame request)
        {
            byte operation = request.Byte(), attribute = request.Byte();
            byte[] data = request.Bytes(request.Byte());
            if (operation == AttributeWrite)
            {
                attributes[attribute] = data;
            }
            else if (!attributes.TryGetValue(attribute, out data))
            {
                return Reply(request.Opcode, UnrecognizedValue);
            }
            return Reply(request.Opcode, Success, new[] { operation, attribute, (byte)data.Length }, data);
        }

        /// <summary>
        /// The password's status, or a check of a password hash; a wrong one costs an attempt.
        /// </summary>
        private byte[] Password(Frame request)
        {
            byte function = request.Byte();
            byte result = passwordHash == null ? RequestedModeInvalid : Success;
            if (function == PasswordStatus)
            {
                // Policy, algorithm, no salt, configuration not locked, remaining attempts.
                return Reply(request.Opcode, result, new[] { function, (byte)1 }, Fields(1u), new byte[] { 0, 0, remainingAttempts });
            }
            if (passwordHash == null)
            {
                return Reply(request.Opcode, result, new[] { function });
            }
            if (function != PasswordVerify)
            {
                return Reply(request.Opcode, UnrecognizedValue, new[] { function });
            }
            byte[] hash = request.Bytes(request.Byte());
            if (!hash.SequenceEqual(passwordHash))
            {
                remainingAttempts = (byte)Math.Max(0, remainingAttempts - 1);
                return Reply(request.Opcode, SessionMismatch, new[] { function, remainingAttempts });
            }
            remainingAttempts = 5;
            return Reply(request.Opcode, Success, new[] { function, remainingAttempts });
        }

        private byte[] ImageAccess(Frame request)
        {
            byte type = request.Byte();
            ushort partition = request.Word();
            uint option = request.Long(), start = request.Long(), end = request.Long();
            string key = string.Format(CultureInfo.InvariantCulture, "{0}:{1:X}:{2:X}-{3:X}",
                request.Opcode == NandAccess ? "nand" : "ftl", partition, start, end);
            switch (type)
            {
                case ImageWrite:
                    imageKey = key;
                    imageData = new MemoryStream();
                    images[key] = new byte[0];
                    break;
                case ImageErase:
                    images.Remove(key);
                    break;
                default:
                    return Reply(request.Opcode, UnrecognizedValue);
            }
            return Reply(request.Opcode, Success);
        }

        /// <summary>
        /// One packet of an image write; the image holds what has come so far.
        /// </summary>
        private byte[] ImageTransfer(Frame request)
        {
            byte type = request.Byte();
            ushort sequence = request.Word(), length = request.Word();
            byte[] data = request.Bytes(length);
            imageData.Write(data, 0, data.Length);
            images[imageKey] = imageData.ToArray();
            return Reply(request.Opcode, Success, new[] { type }, Fields(sequence, length));
        }
    }
}
