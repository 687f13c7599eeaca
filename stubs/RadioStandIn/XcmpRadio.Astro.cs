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
    /// The Astro and AMP side of the radio's XCMP: partition unlock, component sessions and reads,
    /// the radio's UUID, the radio update control and memory writes of a firmware flash into its
    /// two firmware partitions, PSDT copies, multiple codeplugs and the USB route. Program mode,
    /// reset and radio status are answered by the PCR side.
    /// </summary>
    public partial class XcmpRadio
    {
        private const ushort RadioStatus = 0x000E;
        private const ushort RadioReset = 0x000D;
        private const ushort ReadUuid = 0x0013;
        private const ushort ProgramMode = 0x0106;
        private const ushort UnlockPartition = 0x0108;
        private const ushort PsdtAccess = 0x010B;
        private const ushort UpdateControl = 0x010C;
        private const ushort ComponentRead = 0x010E;
        private const ushort ComponentSession = 0x010F;
        private const ushort UsbRoute = 0x0110;
        private const ushort MultiCodeplug = 0x0111;
        private const ushort WriteMemory = 0x0202;

        // Update control actions
        private const byte FirmwareActive = 0x01, ValidateFirmware = 0x05, UpdateStatus = 0x0A,
            StartImageTransfer = 0x11, ImageWriteComplete = 0x13, ResetDspPassword = 0x18;

        // Multi-codeplug actions
        private const byte SwitchCodeplug = 0x01, CreateCodeplug = 0x02, DeleteCodeplug = 0x03, ActiveCodeplugNumber = 0x10,
            CodeplugName = 0x11, FeatureDescriptor = 0x13, Language = 0x15, CompatibleNames = 0x18, Aliases = 0x19;

        private const byte PsdtCopy = 0x06;
        private const byte DefaultGatewayAttachment = 0x4E;
        private const ushort ArchiveFlag = 0x0400;

        private byte[] uuid;
        private bool archiveSessions;
        private byte activePartition;
        private bool imageStarted;
        private int imagesWritten;
        private readonly Dictionary<string, SortedDictionary<uint, byte[]>> partitions = new Dictionary<string, SortedDictionary<uint, byte[]>>();
        private readonly List<KeyValuePair<string, byte[]>> codeplugs = new List<KeyValuePair<string, byte[]>>();
        private byte activeCodeplug;
        private byte language;
        private byte[] featureBlock;

        /// <summary>
        /// Component session actions taken, in order.
        /// </summary>
        public List<ushort> SessionActions { get; } = new List<ushort>();

        /// <summary>
        /// Whether the image last flashed asked to affect the EEPROM.
        /// </summary>
        public bool ImageAffectsEeprom { get; private set; }

        /// <summary>
        /// Reset bytes of the last DSP password reset.
        /// </summary>
        public byte[] DspPasswordReset { get; private set; }

        /// <summary>
        /// The USB route function last set.
        /// </summary>
        public byte UsbRouteFunction { get; private set; }

        /// <summary>
        /// Astro identity and state from settings: `hostVersion`, `dspVersion`, `tuneVersion`,
        /// `bootBuild`, `maceFlashVersion`, `psdtVersion`, `esn` (hex), `uuid` (a GUID; hex for a PCR
        /// radio, whose default is a Tahiti's), `networkAttachment`,
        /// `archiveSessions` (false: a radio without differential write, which refuses the archive
        /// session actions), `activePartition` (0 for PDTA), `codeplugs` (names, comma separated;
        /// aliases are the names in capitals), `language`, `featureBlock` (hex) and
        /// `optionBoardFlashImageType` (none unless set).
        /// </summary>
        private void InitAstro(StandInSettings settings)
        {
            versions[0x00] = settings.Get("hostVersion", "R20.10.00");
            versions[0x02] = settings.Get("dspVersion", "D01.02.03");
            versions[0x03] = settings.Get("tuneVersion", "T01.00.00");
            versions[0x05] = settings.Get("maceFlashVersion", "M01.00.00");
            versions[0x06] = versions[0x50] = settings.Get("psdtVersion", "R06.71.00");
            versions[0x31] = settings.Get("bootBuild", "B01.00.00");
            versions[0x42] = versions[0x43];
            if (settings.Get("optionBoardFlashImageType", null) != null)
            {
                versions[0x24] = settings.Get("optionBoardFlashImageType", null);
            }
            serials[0x02] = Hex(settings.Get("esn", "0123456789ABCDEF"));
            uuid = pcr ? Hex(settings.Get("uuid", "C4FC39D8DEF24B779D1CB719AF26A269"))
                : new Guid(settings.Get("uuid", "6f9619ff-8b86-d011-b42d-00c04fc964ff")).ToByteArray();
            statuses[DefaultGatewayAttachment] = new[] { (byte)settings.GetInt("networkAttachment", 6) };
            archiveSessions = bool.Parse(settings.Get("archiveSessions", "true"));
            activePartition = (byte)settings.GetInt("activePartition", 0);
            foreach (string name in settings.Get("codeplugs", "Primary").Split(','))
            {
                codeplugs.Add(new KeyValuePair<string, byte[]>(name, new byte[0]));
            }
            language = (byte)settings.GetInt("language", 1);
            featureBlock = Hex(settings.Get("featureBlock", "0F0001A5"));
        }

        /// <summary>
        /// The memory held by a firmware partition (PDTA or PDTB), by address.
        /// </summary>
        public SortedDictionary<uint, byte[]> Partition(string name)
        {
            lock (sync)
            {
                SortedDictionary<uint, byte[]> memory;
                if (!partitions.TryGetValue(name, out memory))
                {
                    memory = new SortedDictionary<uint, byte[]>();
                    partitions[name] = memory;
                }
                return memory;
            }
        }

        /// <summary>
        /// The codeplugs held, by index: name and the data a create sent.
        /// </summary>
        public List<KeyValuePair<string, byte[]>> Codeplugs
        {
            get { return codeplugs; }
        }

        public byte ActiveCodeplug
        {
            get { return activeCodeplug; }
        }

        /// <summary>
        /// The content of a file the radio holds in its first partition, or null.
        /// </summary>
        public byte[] File(string path)
        {
            lock (sync)
            {
                byte[] content;
                return files.TryGetValue("0:" + path, out content) ? content : null;
            }
        }

        private byte[] AnswerAstro(Frame request)
        {
            switch (request.Opcode)
            {
                case UnlockPartition:
                    return Reply(request.Opcode, Success);
                case ReadUuid:
                    return Reply(request.Opcode, Success, uuid);
                case ComponentSession:
                    return Session(request);
                case ComponentRead:
                    return ReadComponent(request);
                case UpdateControl:
                    return ControlUpdate(request);
                case WriteMemory:
                    return WriteFirmware(request);
                case PsdtAccess:
                    return AccessPsdt(request);
                case MultiCodeplug:
                    return ManageCodeplugs(request);
                case UsbRoute:
                    UsbRouteFunction = request.Byte();
                    return Reply(request.Opcode, Success, new[] { UsbRouteFunction });
                default:
                    return null;
            }
        }

        /// <summary>
        /// Takes the session actions; a radio without archive sessions refuses those that create
        /// an archive or take a snapshot (the archive open) with UnrecognizedValue. A deploy
        /// applies the delta codeplug written for the session.
        /// </summary>
        private byte[] Session(Frame request)
        {
            ushort actions = request.Word(), sessionId = request.Word();
            if (!archiveSessions && ((actions & ArchiveFlag) != 0 || actions == 0x0007))
            {
                return Reply(request.Opcode, UnrecognizedValue, Fields(actions, sessionId));
            }
            if ((actions & DeployAction) != 0 && !DeployDelta())
            {
                return Reply(request.Opcode, ParameterError, Fields(actions, sessionId));
            }
            SessionActions.Add(actions);
            return Reply(request.Opcode, Success, Fields(actions, sessionId));
        }

        /// <summary>
        /// The codeplug component (type 1) of an instance is the file 1_instance_1.cmp: one file
        /// and its path when it is held, none otherwise; a read that names items is answered by
        /// the over-the-air side.
        /// </summary>
        private byte[] ReadComponent(Frame request)
        {
            ushort type = request.Word(), instance = request.Word();
            if (type != 1)
            {
                return Reply(request.Opcode, UnrecognizedValue);
            }
            byte[] listed = ReadCodeplugComponent(request, instance);
            if (listed != null)
            {
                return listed;
            }
            string path = "/1_" + instance.ToString(CultureInfo.InvariantCulture) + "_1.cmp";
            bool held = files.ContainsKey("0:" + path);
            return Reply(request.Opcode, Success, Fields((ushort)(held ? 1 : 0)), Encoding.UTF8.GetBytes(held ? path : string.Empty));
        }

        /// <summary>
        /// Answers an update control action with the action and its value: the active partition,
        /// the background eraser (done), an image transfer's start and end, the validation of what
        /// was flashed, and a DSP password reset; other actions are taken with the value 0. A PCR
        /// radio, which writes its images by NAND, FTL and file access, takes an image's end
        /// without its start.
        /// </summary>
        private byte[] ControlUpdate(Frame request)
        {
            byte action = request.Byte();
            byte value = 0;
            switch (action)
            {
                case FirmwareActive:
                    value = activePartition;
                    break;
                case UpdateStatus:
                    value = 100;
                    break;
                case StartImageTransfer:
                    ImageAffectsEeprom = request.Rest().Any(b => b != 0);
                    imageStarted = true;
                    break;
                case ImageWriteComplete:
                    if (!imageStarted && !pcr)
                    {
                        return Reply(request.Opcode, ParameterError);
                    }
                    imageStarted = false;
                    imagesWritten++;
                    break;
                case ValidateFirmware:
                    if (imagesWritten == 0 || imageStarted)
                    {
                        return Reply(request.Opcode, ParameterError);
                    }
                    break;
                case ResetDspPassword:
                    DspPasswordReset = request.Rest();
                    break;
            }
            return Reply(request.Opcode, Success, new[] { action, value });
        }

        /// <summary>
        /// Memory of an image transfer goes to the active firmware partition.
        /// </summary>
        private byte[] WriteFirmware(Frame request)
        {
            uint address = request.Long();
            ushort count = request.Word();
            byte[] data = request.Bytes(count);
            if (!imageStarted)
            {
                return Reply(request.Opcode, ParameterError);
            }
            Partition(activePartition == 0 ? "PDTA" : "PDTB")[address] = data;
            return Reply(request.Opcode, Success, Fields(address, count));
        }

        private byte[] AccessPsdt(Frame request)
        {
            byte action = request.Byte();
            byte[] source = request.Bytes(4), target = request.Bytes(4);
            if (action != PsdtCopy)
            {
                return Reply(request.Opcode, UnrecognizedValue);
            }
            partitions[Encoding.ASCII.GetString(target)] = new SortedDictionary<uint, byte[]>(Partition(Encoding.ASCII.GetString(source)));
            return Reply(request.Opcode, Success, new[] { action }, source, target);
        }

        /// <summary>
        /// The codeplugs by index: the active one, names, firmware-compatible names and aliases
        /// (one tag, a length and UTF-16BE text each), the language and feature block of the active
        /// one, switch, create and delete. The primary codeplug (0) cannot be deleted.
        /// </summary>
        private byte[] ManageCodeplugs(Frame request)
        {
            byte action = request.Byte();
            byte index;
            var body = new MemoryStream();
            body.WriteByte(action);
            switch (action)
            {
                case ActiveCodeplugNumber:
                    body.WriteByte(activeCodeplug);
                    break;
                case CodeplugName:
                case CompatibleNames:
                case Aliases:
                    index = request.Byte();
                    for (int i = 0; i < codeplugs.Count; i++)
                    {
                        if (index == 0xFF || index == i)
                        {
                            string text = action == Aliases ? codeplugs[i].Key.ToUpperInvariant() : codeplugs[i].Key;
                            Tagged(body, (byte)i, Encoding.BigEndianUnicode.GetBytes(text));
                        }
                    }
                    break;
                case Language:
                    request.Byte();
                    Tagged(body, 0, new[] { language });
                    break;
                case FeatureDescriptor:
                    Tagged(body, 0, featureBlock);
                    break;
                case SwitchCodeplug:
                case DeleteCodeplug:
                    index = request.Byte();
                    if (index >= codeplugs.Count || (action == DeleteCodeplug && index == 0))
                    {
                        return Reply(request.Opcode, UnrecognizedValue);
                    }
                    if (action == SwitchCodeplug)
                    {
                        activeCodeplug = index;
                    }
                    else
                    {
                        codeplugs.RemoveAt(index);
                        activeCodeplug = activeCodeplug == index ? (byte)0 : (byte)(activeCodeplug > index ? activeCodeplug - 1 : activeCodeplug);
                    }
                    break;
                case CreateCodeplug:
                    request.Byte();
                    byte[] data = request.Bytes(request.Word());
                    codeplugs.Add(new KeyValuePair<string, byte[]>("Codeplug " + codeplugs.Count, data));
                    body.WriteByte((byte)(codeplugs.Count - 1));
                    break;
                default:
                    return Reply(request.Opcode, UnrecognizedValue);
            }
            return Reply(request.Opcode, Success, body.ToArray());
        }

        private static void Tagged(MemoryStream body, byte tag, byte[] value)
        {
            body.WriteByte(tag);
            body.WriteByte((byte)(value.Length >> 8));
            body.WriteByte((byte)value.Length);
            body.Write(value, 0, value.Length);
        }

        private static byte[] Hex(string text)
        {
            return Enumerable.Range(0, text.Length / 2).Select(i => Convert.ToByte(text.Substring(i * 2, 2), 16)).ToArray();
        }
    }
}
