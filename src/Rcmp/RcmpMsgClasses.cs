/*
 * Defines the request and reply message classes for RCMP and XCMP commands: component sessions,
 * component reads, memory-stream file reads and writes, memory reads, remote connect, disconnect
 * and discovery, FPGA operations, boot write commits, radio status, reset, test mode and ISH
 * partition maintenance. Each message class derives from RcmpBaseMessage and sets its Opcode in
 * the constructor. BuildCommandMessage hands the opcode and the command fields, in wire order, to
 * RcmpCommon.ConstructBytes and returns its result. DecodeReplyMessage first checks the reply
 * header against the opcode with RcmpReplyOpcodeFlag set and stores ReplyResult; most classes read
 * payload fields only when that result is Success. Use one instance for one exchange: construct,
 * build, then decode the reply, then read the properties. Several decoders overwrite the request
 * fields with the values the reply echoes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Pritatro.Common.Communication.Rcmp
{
    #region XCMP Component Session - File Transfer/XFLASH related

    /// <summary>
    /// Builds the component session command, which opens a session, deploys it or reports progress,
    /// and decodes the completed-actions word and session ID from the reply.
    /// </summary>
    public class XcmpComponentSession : RcmpBaseMessage
    {
        public const ushort CommandOpcode = (ushort)0x010f;
        /// <summary>
        /// Setting the top bit turns the command opcode into its reply opcode: 0x010f becomes
        /// 0x810f.
        /// </summary>
        public const ushort ReplyOpcode = (ushort)(CommandOpcode | 0x8000);

        /// <summary>
        /// Action sets of the generic sessions: open one that builds from the original codeplug
        /// or one that also creates an archive, and load (deploy) the pending one at the close.
        /// The archive forms are actions IOController.ComponentSession lets a radio refuse with
        /// UnrecognizedValue (no differential write), so the caller can fall back to the others.
        /// </summary>
        public const ushort GENERIC_SCOPE_BUILDING_FROM_ORIGINAL = (ushort)Actions.StartSession;
        /// <summary>
        /// Reset | StartSession | Snapshot = 0x0001 | 0x0002 | 0x0004 = 0x0007.
        /// </summary>
        public const ushort GENERIC_SCOPE_ARCHIVE_SESSION = (ushort)(Actions.Reset | Actions.StartSession | Actions.Snapshot);
        /// <summary>
        /// Reset | Deploy = 0x0021. Deploy is set without DelayTOD, so BuildCommandMessage sends
        /// the data as a 16-bit value.
        /// </summary>
        public const ushort LOAD_PENDING_SESSION = (ushort)(Actions.Reset | Actions.Deploy);
        /// <summary>
        /// Deploy | CreateArchive = 0x0420.
        /// </summary>
        public const ushort LOAD_PENDING_ARCHIVE_SESSION = (ushort)(Actions.Deploy | Actions.CreateArchive);

        /// <summary>
        /// These bits are ORed together into one action word. BuildCommandMessage tests only
        /// ProgrammingIndicator, Deploy and DelayTOD to decide how wide the trailing data field is
        /// and whether to send it.
        /// </summary>
        [Flags]
        public enum Actions : ushort
        {
            None = 0x0000,
            Reset = 0x0001,
            StartSession = 0x0002,
            Snapshot = 0x0004,
            ValidateCRC = 0x0008,
            UnpackFiles = 0x0010,
            Deploy = 0x0020,
            DelayTOD = 0x0040,
            SuppressPN = 0x0080,
            /// <summary>
            /// NOT part of official protocol.
            /// </summary>
            Status = 0x0100,
            ReadWrite = 0x0200,
            CreateArchive = 0x0400,
            ProgrammingIndicator = 0x0800
        }

        [Flags]
        public enum SessionReplyResult : ushort
        {
            Success = 0x0000,
            Failure = 0x0001,
            InvalidParameter = 0x0004,
            InvalidSessionID = 0x0010,
            InvalidArchive = 0x0011,
            Busy = 0x0012,
        }

        // fields for command
        private readonly ushort m_actions;
        /// <summary>
        /// Command fields are fixed at construction. m_data is 32 bits wide, but most branches of
        /// BuildCommandMessage send only its low 16 bits.
        /// </summary>
        private readonly ushort m_sessionID;
        private readonly uint m_data;

        // fields for reply
        private ushort completedActions;
        /// <summary>
        /// Reply fields stay 0 until DecodeReplyMessage finds a reply long enough to hold them.
        /// </summary>
        private ushort replySessionId;
        
        /// <summary>
        /// Use this constructor when the action needs a data word, for example a programming
        /// indicator value or a delayed time-of-day for Deploy.
        /// </summary>
        public XcmpComponentSession(ushort action, ushort sessionID, uint data)
        {
            this.Opcode = CommandOpcode;
            this.m_actions = action;
            this.m_sessionID = sessionID;
            this.m_data = data;
        }

        /// <summary>
        /// With data 0, an action without Deploy or ProgrammingIndicator builds a command with no
        /// data field at all.
        /// </summary>
        public XcmpComponentSession(ushort action, ushort sessionID)
        {
            this.Opcode = CommandOpcode;
            this.m_actions = action;
            this.m_sessionID = sessionID;
            this.m_data = 0;
        }

        public ushort Action
        {
            get { return m_actions; }
        }

        public ushort SessionID
        {
            get { return m_sessionID; }
        }

        public ushort ReplySessionId
        {
            get { return this.replySessionId; }
        }

        public ushort CompletedActions
        {
            get { return this.completedActions; }
        }

        /// <summary>
        /// Picks the width of the data field from the action bits, checked in this order:
        /// ProgrammingIndicator first, then whether Deploy is absent, then DelayTOD. Example:
        /// LOAD_PENDING_SESSION (0x0021) with data 0x00012345 has Deploy but not DelayTOD, so it
        /// takes the last branch and sends 0x2345. Adding DelayTOD (0x0061) sends the full
        /// 0x00012345.
        /// </summary>
        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            // ProgrammingIndicator takes priority over every other bit, so even with Deploy |
            // DelayTOD set the data is cut to 16 bits.
            if ((this.m_actions & (ushort)XcmpComponentSession.Actions.ProgrammingIndicator) ==
                                 (ushort)XcmpComponentSession.Actions.ProgrammingIndicator)
            {
                return RcmpCommon.ConstructBytes(buffer, offset, this.Opcode, this.m_actions, 
                                                 this.m_sessionID, (ushort)this.m_data);
            }
            else if ((this.m_actions & (ushort)XcmpComponentSession.Actions.Deploy) !=
                                      (ushort)XcmpComponentSession.Actions.Deploy)
            {
                // Without Deploy, a zero data word is left out entirely. A nonzero one is sent as
                // 16 bits, so the message length depends on the value.
                if (this.m_data == 0)
                {
                    return RcmpCommon.ConstructBytes(buffer, offset, this.Opcode, this.m_actions, 
                                                     this.m_sessionID);
                }
                else
                {
                    return RcmpCommon.ConstructBytes(buffer, offset, this.Opcode, this.m_actions, 
                                                     this.m_sessionID, (ushort)this.m_data);
                }
            }
            else if ((this.m_actions & (ushort)XcmpComponentSession.Actions.DelayTOD) ==
                                      (ushort)XcmpComponentSession.Actions.DelayTOD)
            {
                // Only Deploy combined with DelayTOD (and no ProgrammingIndicator) sends all 32
                // bits of m_data.
                return RcmpCommon.ConstructBytes(buffer, offset, this.Opcode, this.m_actions, 
                                                 this.m_sessionID, this.m_data);
            }
            else
            {
                // Deploy without DelayTOD keeps only the low 16 bits of m_data.
                return RcmpCommon.ConstructBytes(buffer, offset, this.Opcode, this.m_actions, 
                                                 this.m_sessionID, (ushort)this.m_data);
            }
        }

        /// <summary>
        /// Stores the header result but decodes the action and session words whatever that result
        /// is. Both words are big-endian. For the sample bytes in the comment below at offset 0,
        /// completedActions = 0x02 | 0x01 &lt;&lt; 8 = 0x0102 and replySessionId = 0x04 | 0x00
        /// &lt;&lt; 8 = 0x0004.
        /// </summary>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));

            // session reply message contain 4th opcode byte equal to 0x00
            // this 0x00 value can be ignored
            // For example: 0x8f, 0x10, 0x00, 0x01, 0x02, 0x00, 0x04, 0x00, 0x03, 0x00, 0x12
            //              4th byte is 0x00, and following bytes are session ID related information

            if (offset + 6 < replyBuffer.Length)
            {
                // The guard checks the whole buffer length rather than the length argument, so
                // index offset + 6 must exist. Otherwise both reply fields keep their previous
                // values.
                this.completedActions = (ushort)(replyBuffer[offset + 3 + 1]
                            | replyBuffer[offset + 3] << 8);

                this.replySessionId = (ushort)(replyBuffer[offset + 5 + 1]
                            | replyBuffer[offset + 5] << 8);
            }
        }

        /// <summary>
        /// Parses a received session command made of three big-endian words: opcode, action and
        /// session ID. A command decoded here never has a data word, so m_data is 0.
        /// </summary>
        public static XcmpComponentSession DecodeCommandMessage(byte[] buffer, int start, int length)
        {
            object[] opcodes = new object[] { RcmpCommon.ushortObj, // for opcode
                                              RcmpCommon.ushortObj, // Action
                                              RcmpCommon.ushortObj }; // SessionID
            // Three 16-bit values make 6 bytes. A length argument larger than 6 throws
            // MessageLongerExpected before anything is decoded.
            int count = opcodes.Length * 2;
            if (count < length)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.MessageLongerExpected);
            }
            RcmpCommon.DecodeBytes(buffer, start, count, opcodes);

            // The instance is built first so that its fixed Opcode can be compared with the
            // decoded one. A mismatch throws UnexpectedMessage instead of returning the message.
            XcmpComponentSession ret = new XcmpComponentSession((ushort)opcodes[1], (ushort)opcodes[2]);
            if (ret.Opcode != (ushort)opcodes[0])
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.UnexpectedMessage);
            }
            return ret;
        }

        /// <summary>
        /// Lays out a 7-byte reply: the reply opcode (2 bytes), a zero byte, the actions (2) and
        /// the session ID (2). When the two-byte values are written in order, this puts the actions
        /// at offsets 3–4 and the session ID at 5–6, which are the offsets DecodeReplyMessage
        /// reads.
        /// </summary>
        private byte[] BuildReplyMessage()
        {
            byte[] ret = new byte[7];
            ushort opcode = ReplyOpcode;
            RcmpCommon.ConstructBytes(ret, 0, opcode, default(byte), this.m_actions, this.m_sessionID);
            return ret;
        }
    }
    #endregion

    #region XCMP Component Read

    /// <summary>
    /// Builds the component read command (opcode 0x010e), which asks for a component's version,
    /// change counters or data, optionally limited by a typed list. The reply is decoded into a
    /// file count and a raw block of transfer information.
    /// </summary>
    public class XcmpComponentRead : RcmpBaseMessage
    {
        /// <summary>
        /// Component type for XCMP component read command
        /// </summary>
        [Flags]
        public enum ComponentType : ushort
        {
            None = 0x0000,

            /// <summary>
            /// Intelligent Storage and Handling
            /// </summary>
            IshCodeplug = 0x0001,
            /// <summary>
            /// The Astro codeplug file read from the hyperflash (its file name starts "1_").
            /// </summary>
            XCCP_COMPTYPE_HYPERFLASH = IshCodeplug,
            NonIshCodeplug = 0x0002,
            Arm = 0x0003,
            Dsp = 0x0004,
            Mace = 0x0005,
            CouP = 0x0006, /* only in P25 */
            LanguagePack = 0x0007,
            LocalLangPack = 0x0008,
            LangSetupInfo = 0x0009,
            ToneFile = 0x000A,
            RoamingLog = 0x000B, 
            ErrorLog = 0x000C,
            ControlHeadFW = 0x000E,
            ControlHeadCplg = 0x000F,
            EncryptionKey = 0x0010,
            CurrentConfig = 0x0011,
            PossibleConfig = 0x0012,
            Pictures = 0x0013,

            // Other spellings used by the callers
            Codeplug = IshCodeplug,
        };

        /// <summary>
        /// Component version and level of information requested
        /// </summary>
        public enum Level : byte
        {
            /// <summary>
            /// Get Component configuration version
            /// </summary>
            GetVersion = 0x00,

            /// <summary>
            /// Get Global change counter
            /// </summary>
            GetGlobalChange = 0x01,

            /// <summary>
            /// Get change counter for each storage entry type
            /// </summary>
            GetTypeChanges = 0x02,

            /// <summary>
            /// Get change counter for each storage entry
            /// </summary>
            GetItemChanges = 0x03,

            /// <summary>
            /// Read out component current configuration data 
            /// </summary>
            ReadComponentData = 0x04,

            /// <summary>
            /// Read out component difference configuration data since last read
            /// </summary>
            ReadDifferentialData = 0x05,

            // Other spellings used by the callers
            Item = ReadComponentData,
            TypeDiscovery = GetTypeChanges,
            IdDiscovery = GetItemChanges,
            DifferentialItem = ReadDifferentialData,
            ComponentLevelVersion = GetVersion,
        }
        /// <summary>
        /// Listing mode indicator
        /// </summary>
        [Flags]
        public enum ListMode : byte
        {
            /// <summary>
            /// The list modes use only the top two bits of the byte: 0x00, 0x40, 0x80 and 0xC0.
            /// </summary>
            CompleteList = 0x00,
            NewList = 0x40,
            ListContinue = 0x80,
            ListEnds = 0xc0
        }

        /// <summary>
        /// Component read list structure type
        /// </summary>
        public enum ListStructure : byte
        {
            /// <summary>
            /// List is not continue, all components has been listed
            /// </summary>
            NoList = 0x00,

            /// <summary>
            /// List of IshType
            /// </summary>
            ListofIshTypes = 0x01,

            /// <summary>
            /// List of Ish start id and end id pairs
            /// </summary>
            ListofIshStartEndPairs = 0x02,
            
            /// <summary>
            /// List of type id pairs
            /// </summary>
            ListofIshTypeIds = 0x03, 

            /// <summary>
            /// List of ISH partition
            /// </summary>
            ListofIshPartitions = 0x04,

            // Other spellings used by the callers
            Partition = ListofIshPartitions,
            TypeType = ListofIshTypes,
            TypeIdPair = ListofIshTypeIds,
        }

        public const int InactiveComponentInstance = 2; 

        private readonly ushort m_componentType;
        private readonly ushort m_componentInstance;
        private readonly byte m_level;
        private readonly byte m_listType;
        private readonly byte[] m_list;
        private readonly ushort m_list_length;
        private byte[] m_xferInformation = null;

        /// <summary>
        /// Number of files in reading
        /// </summary>
        public ushort NumberOfFiles { get;  private set; }

        /// <summary>
        /// Reading information
        /// </summary>
        public byte[] Information
        {
            get { return m_xferInformation; }

            private set { m_xferInformation = value; }
        }

        #region constructors
        /// <summary>
        /// The list is stored as given, not copied, so changes the caller makes to it before
        /// BuildCommandMessage show up in the command. Its length is cast to ushort, so a list over
        /// 65535 bytes wraps modulo 65536.
        /// </summary>
        public XcmpComponentRead(ushort componentType,
                                 ushort componentInstance,
                                 XcmpComponentRead.Level level,
                                 byte listType,
                                 byte[] list)
        {
            this.Opcode = 0x010e;
            m_componentType = componentType;
            m_componentInstance = componentInstance;
            m_level = (byte)level;
            m_listType = listType;

            // A null list gives a length field of 0, and BuildCommandMessage then sends no list
            // bytes.
            if (list == null)
            {
                m_list_length = 0;
            }
            else
            {
                m_list_length = (ushort)list.Length;
            }
            m_list = list;
        }

        /// <summary>
        /// Leaves m_list null, so the command always ends with a zero list length.
        /// </summary>
        public XcmpComponentRead(ushort componentType,
                                 ushort componentInstance,
                                 XcmpComponentRead.Level level,
                                 byte listType)
        {
            this.Opcode = 0x010e;
            m_componentType = componentType;
            m_componentInstance = componentInstance;
            m_level = (byte)level;
            m_listType = listType;
            m_list_length = 0;
        }

        /// <summary>
        /// 10 bytes = opcode (2) + component type (2) + instance (2) + level (1) + list type (1) +
        /// list length (2), the fields BuildCommandMessage writes before any list bytes.
        /// </summary>
        public static int RequestHeaderLength
        {
            get { return 10; }
        }

        #endregion

        #region Read list convenience methods

        /// <summary>
        /// Returns the bytes each list entry takes on the wire: 2 for type or partition lists, 4
        /// for pair lists, and 0 for NoList or any unknown value. Example: three type/ID pairs need
        /// 3 × 4 = 12 list bytes.
        /// </summary>
        public static uint GetListItemLength(ListStructure listStruct)
        {
            uint listItemSize = 0;

            switch (listStruct)
            {
                case ListStructure.ListofIshTypes:
                case ListStructure.ListofIshPartitions:
                    listItemSize = sizeof(System.UInt16);
                    break;

                case ListStructure.ListofIshStartEndPairs:
                case ListStructure.ListofIshTypeIds:
                    listItemSize = sizeof(System.UInt16) + sizeof(System.UInt16);
                    break;

                default:
                    listItemSize = 0;
                    break;
            }

            return listItemSize;
        }

        /// <summary>
        /// Flattens the list items into one big-endian byte array that can be passed as the
        /// constructor's list. Each item must already be of the type its structure expects. A list
        /// structure that writes nothing gives an empty array, not null.
        /// </summary>
        public static byte[] ConvertListItemToBytes(ListStructure listStruct, System.Collections.IEnumerable listItems)
        {
            List<byte> byteList = new List<byte>();
            byte[] convertedItemArray = null;

            try
            {
                foreach (object item in listItems)
                {
                    switch (listStruct)
                    {
                        case ListStructure.ListofIshTypes:
                        case ListStructure.ListofIshPartitions:
                            // Unboxing needs a boxed UInt16 exactly; a boxed int throws
                            // InvalidCastException. On little-endian hosts the bytes are reversed,
                            // so 0x0102 becomes 01 02.
                            convertedItemArray = BitConverter.GetBytes((System.UInt16)item);
                            if (BitConverter.IsLittleEndian == true)
                            {
                                Array.Reverse(convertedItemArray);
                            }
                            byteList.AddRange(convertedItemArray);
                            break;

                        case ListStructure.ListofIshStartEndPairs:
                            convertedItemArray = null;
                           
                            break;
                        case ListStructure.ListofIshTypeIds:
                            // Writes Type then ID, two big-endian bytes each. An item of any other
                            // type throws InvalidCastException here.
                            XcmpComponentTypeIdPair typeIdPair = (XcmpComponentTypeIdPair)item;
                            convertedItemArray = BitConverter.GetBytes(typeIdPair.Type);
                            if (BitConverter.IsLittleEndian == true)
                            {
                                Array.Reverse(convertedItemArray);
                            }
                            byteList.AddRange(convertedItemArray);

                            convertedItemArray = BitConverter.GetBytes(typeIdPair.ID);
                            if (BitConverter.IsLittleEndian == true)
                            {
                                Array.Reverse(convertedItemArray);
                            }
                            byteList.AddRange(convertedItemArray);
                            break;

                        default:
                            convertedItemArray = null;
                            break;

                    }
                }
            }
            catch (InvalidCastException icEx)
            {
                // Cast failures leave the loop early and are rethrown as NotMatchedData with the
                // original exception attached, so no partial array is returned.
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.NotMatchedData, icEx);
            }

            return byteList.ToArray();
        }



        #endregion

        #region Override functions

        /// <summary>
        /// Both branches send the same header. The list bytes follow only when a list was supplied.
        /// </summary>
        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            if (m_list == null)
            {
                return RcmpCommon.ConstructBytes(buffer, offset, Opcode,
                                                 m_componentType, m_componentInstance,
                                                 m_level, m_listType, m_list_length);
            }
            else
            {
                return RcmpCommon.ConstructBytes(buffer, offset, Opcode,
                                                 m_componentType, m_componentInstance,
                                                 m_level, m_listType, m_list_length,
                                                 m_list);
            }
        }

        /// <summary>
        /// On Success the reply carries a big-endian file count at offsets 3–4 and the transfer
        /// information from offset 5 to the end of length. Other results leave NumberOfFiles and
        /// Information unchanged.
        /// </summary>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
            if (ReplyResult == RcmpReplyResult.Success)
            {
                // Big-endian: the high byte comes first, so bytes 0x00 0x03 give 3 files.
                NumberOfFiles = (ushort)(replyBuffer[offset + 4] | replyBuffer[offset + 3] << 8);
                // Everything after the 5 bytes of header and file count is information. Example:
                // length 12 gives 7 information bytes.
                int xferInfoLen = length - 5;

                // The information buffer is reused across decodes and resized only when the size
                // changes. Information returns this same array rather than a copy.
                if (m_xferInformation == null)
                {
                    m_xferInformation = new byte[xferInfoLen];
                }
                else if (xferInfoLen != m_xferInformation.Length)
                {
                    Array.Resize(ref m_xferInformation, xferInfoLen);
                }
                Array.Copy(replyBuffer, offset + 5, m_xferInformation, 0, xferInfoLen);
            }
        }
        #endregion
    }

    /// <summary>
    /// Holds one type/ID pair for ListofIshTypeIds lists. Its values can be read only inside the
    /// assembly, and they are written in the order Type, then ID.
    /// </summary>
    public class XcmpComponentTypeIdPair
    {
        #region Constructors
        public XcmpComponentTypeIdPair(ushort type, ushort id)
        {
            Type = type;
            ID = id;
        }
        #endregion

        #region Properties

        internal ushort Type { get; private set;}
        internal ushort ID {get; private set;}
        #endregion
    }

    #endregion

    #region Common reply
    /// <summary>
    /// Requests a memory stream read (opcode 0x0440) for a file ID of up to four ASCII bytes. On
    /// success the reply gives the size of the data block.
    /// </summary>
    public class RcmpMemoryStreamRead : RcmpBaseMessage
    {
        /// <summary>
        /// The file ID field holds at most 4 bytes, and the same 4-byte width is skipped when the
        /// reply is decoded.
        /// </summary>
        private const int MaxFileIDLength = 4;

        private readonly byte[] fileID;
        private uint sizeOfDataBlock;

        private uint SizeOfDataBlock
        {
            get { return this.sizeOfDataBlock; }
        }

        public RcmpMemoryStreamRead(string fileID)
        {
            this.Opcode = 0x0440;
            // Longer IDs throw ArgumentException. Shorter IDs are passed on as they are, with no
            // padding done here.
            this.fileID = Encoding.ASCII.GetBytes(fileID);
            if (this.fileID.Length > MaxFileIDLength)
            {
                throw new ArgumentException(string.Format(
                                            CultureInfo.InvariantCulture,
                                            "File ID is longer than MaxFileIDLength, {0} > {1}",
                                            fileID.Length,
                                            MaxFileIDLength));
            }
        }

        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            return RcmpCommon.ConstructBytes(buffer, offset, Opcode, this.fileID);
        }

        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
            if (ReplyResult == RcmpReplyResult.Success)
            {
                object[] recvsizeOfDataBlock = new object[] { new byte[MaxFileIDLength], 
                                                              RcmpCommon.uintObj };

                // The reply payload is a 4-byte file ID followed by a 32-bit size. Only the size
                // is kept; the echoed ID is decoded and then discarded.
                RcmpCommon.DecodeBytes(replyBuffer, offset + RcmpCommon.RcmpBasicReplyHeaderSize,
                                       length - RcmpCommon.RcmpBasicReplyHeaderSize, recvsizeOfDataBlock);

                this.sizeOfDataBlock = (uint)recvsizeOfDataBlock[1];
            }
        }
    }
    #endregion

    #region File Open Close
    /// <summary>
    /// Announces a memory stream write (opcode 0x0441) of sizeOfDataBlock bytes for a file ID of up
    /// to four ASCII bytes. The reply carries only the result.
    /// </summary>
    public class RcmpMemoryStreamWrite : RcmpBaseMessage
    {
        private const int MaxFileIDLength = 4;

        private readonly byte[] fileID;
        private readonly uint sizeOfDataBlock;

        public RcmpMemoryStreamWrite(string fileID, uint sizeOfDataBlock)
        {
            this.Opcode = 0x0441;
            this.fileID = Encoding.ASCII.GetBytes(fileID);
            if (this.fileID.Length > MaxFileIDLength)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                                                          "File ID is longer than MaxFileIDLength, {0} > {1}",
                                                          fileID.Length,
                                                          MaxFileIDLength));
            }
            this.sizeOfDataBlock = sizeOfDataBlock;
        }

        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            // Sends the file ID bytes followed by the 32-bit block size.
            return RcmpCommon.ConstructBytes(buffer, offset, this.Opcode, this.fileID, this.sizeOfDataBlock);
        }

        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, 
                                                     (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
        }
    }
    #endregion

    #region memory read (5.5)
    /// <summary>
    /// Reads byteCount bytes of radio memory starting at address (opcode 0x0201). The reply echoes
    /// the address and count, followed by the data.
    /// </summary>
    public class RcmpReadMemory : RcmpBaseMessage
    {
        #region Properties
        private uint address;
        private ushort byteCount;
        private byte[] byteData;

        private uint Address
        {
            get { return this.address; }
        }

        public byte[] ByteData
        {
            get { return this.byteData; }
        }

        #endregion

        public RcmpReadMemory(uint address, ushort byteCount)
        {
            this.Opcode = 0x0201;
            this.address = address;
            this.byteCount = byteCount;
        }

        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            // Sends the 32-bit address followed by the 16-bit count.
            return RcmpCommon.ConstructBytes(buffer, offset, this.Opcode, this.address, this.byteCount);
        }

        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, 
                                                     (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
            if (ReplyResult == RcmpReplyResult.Success)
            {
                // Decodes the echoed address, the echoed count and the remaining bytes as data.
                // These values overwrite the request fields.
                object[] recvDatum = new object[] {RcmpCommon.uintObj, RcmpCommon.ushortObj, RcmpCommon.byteArrayObj};

                RcmpCommon.DecodeBytes(replyBuffer, offset + RcmpCommon.RcmpBasicReplyHeaderSize,
                                      length - RcmpCommon.RcmpBasicReplyHeaderSize, recvDatum);

                this.address = (uint)recvDatum[0];
                this.byteCount = (ushort)recvDatum[1];
                this.byteData = (byte[])recvDatum[2];
                // If the data length differs from the echoed count, ArgumentOutOfRangeException is
                // thrown and ByteData keeps the partly decoded array.
                if (this.byteData.Length != this.byteCount)
                {
                    throw new ArgumentOutOfRangeException("byteCount", "data size is not equal to byteCount");
                }
            }
        }
    }
    #endregion

    #region Remote connect (5.9)
    /// <summary>
    /// Connects to a remote device by 16-bit device ID (opcode 0x0024). Only the reply result is
    /// checked.
    /// </summary>
    public class RcmpRemoteConnect : RcmpBaseMessage
    {
        private readonly ushort deviceID;

        public RcmpRemoteConnect(ushort deviceID)
        {
            this.Opcode = 0x0024;
            this.deviceID = deviceID;
        }

        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            return RcmpCommon.ConstructBytes(buffer, offset, this.Opcode, this.deviceID);
        }

        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, 
                                                      (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
        }
    }
    #endregion

    #region Remote Disconnect (5.10)
    /// <summary>
    /// Disconnects the remote device (opcode 0x0025). The command is just the opcode.
    /// </summary>
    public class RcmpRemoteDisconnect : RcmpBaseMessage
    {
        public RcmpRemoteDisconnect()
        {
            Opcode = 0x0025;
        }

        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            return RcmpCommon.ConstructBytes(buffer, offset, Opcode);
        }

        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, 
                                                     (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
        }
    }
    #endregion

    #region Remote Device Discovery
    /// <summary>
    /// Discovers a remote device (opcode 0x0023). On success the reply's first payload word is kept
    /// as BusID, which otherwise stays 0.
    /// </summary>
    public class RcmpDiscoverRemoteDevice : RcmpBaseMessage
    {
        private ushort busID;

        public RcmpDiscoverRemoteDevice() : base()
        {
            this.Opcode = 0x0023;
        }

        public ushort BusID
        {
            get { return busID; }
        }

        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            return RcmpCommon.ConstructBytes(buffer, offset, Opcode);
        }

        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, 
                                                      (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
            if (ReplyResult == RcmpReplyResult.Success)
            {
                // Only one 16-bit value is decoded from the payload; any further bytes are
                // ignored.
                object[] recvBusID = new object[] { RcmpCommon.ushortObj };
                RcmpCommon.DecodeBytes(replyBuffer, offset + RcmpCommon.RcmpBasicReplyHeaderSize, 
                                       length - RcmpCommon.RcmpBasicReplyHeaderSize, recvBusID);
                this.busID = (ushort)recvBusID[0];
            }
        }
    }
    #endregion

    #region IFRD commands
    /// <summary>
    /// Sends one FPGA operation byte (opcode 0x0208) and checks that the reply echoes the same
    /// byte.
    /// </summary>
    public class FpgaOperation : RcmpBaseMessage
    {
        private readonly byte operation;

        public FpgaOperation(FPGAOperationType operation, FpgaOperationID fpgaID)
        {
            this.Opcode = 0x0208;
            // The operation type and the FPGA ID are ORed into a single byte, so their bit values
            // must not overlap.
            this.operation = (byte)((byte)operation | (byte)fpgaID);
        }

        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            return RcmpCommon.ConstructBytes(buffer, offset, this.Opcode, this.operation);
        }

        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {

            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, 
                                                      (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
            // After this line, offset points at the first payload byte, which is where the echoed
            // operation byte sits.
            offset += RcmpCommon.RcmpBasicReplyHeaderSize;
            // The echo is checked on Success, and also on LockSequenceFailure when the combined
            // byte is 0x40. Any other result returns without checking and without throwing.
            if ((ReplyResult == RcmpReplyResult.Success) ||
                (ReplyResult == RcmpReplyResult.LockSequenceFailure && this.operation == 0x40))
            {
                byte fpgaOpt = replyBuffer[offset];
                if (fpgaOpt != this.operation)
                {
                    throw new GeneralError.GeneralException(
                                GeneralError.GeneralErrorCode.NotMatchedData,
                                string.Format(CultureInfo.InvariantCulture,
                                              "{0}({1}) != {2}({3})", "fpgaOpt", fpgaOpt,
                                              "operation", this.operation));
                }
            }
        }
    }
    #endregion

    #region Boot loader write commit (5.3.4)
    /// <summary>
    /// Commits boot loader writes (opcode 0x0206). A commit sends a list of RAM-address,
    /// flash-address and size triples; a status query sends only the function byte. On success the
    /// reply yields a status byte.
    /// </summary>
    public class RcmpBootWriteCommit : RcmpBaseMessage
    {
        private readonly byte function;
        private readonly byte numOfDataBlocks;
        private readonly byte[] dataBlocks;
        private byte status;

        #region Properties
        public byte Status
        {
            get { return this.status; }
        }
        #endregion

        public RcmpBootWriteCommit(BootCommitFunctionType function, uint[] ramAddress, uint[] flashAddress,
                      uint[] payloadSize)
        {
            this.Opcode = 0x0206;
            this.function = (byte)function;

            // For QueryStatus the three arrays are never read, so they may be null, and dataBlocks
            // stays null.
            if (function != BootCommitFunctionType.QueryStatus)
            {
                if ((ramAddress.Length != flashAddress.Length) &&
                    (ramAddress.Length != payloadSize.Length))
                {
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                                                              "{0} {1} != {2} and {3}",
                                                              "Incorrect Size",
                                                              ramAddress.Length,
                                                              flashAddress.Length,
                                                              payloadSize.Length));
                }

                // Each block takes 12 bytes: three 32-bit values. Example: two blocks give 24
                // bytes and numOfDataBlocks = 2.
                int dataBlocksCount = ramAddress.Length * 4 /* Size of uint */
                                        * 3; /* RAM, Flash and PayloadSize */
                this.dataBlocks = new byte[dataBlocksCount];
                this.numOfDataBlocks = (byte)ramAddress.Length;

                int currIndex = 0;
                for (int index = 0; index < ramAddress.Length; index++)
                {
                    // Each value is written big-endian. A RAM address of 0x12345678 becomes 12 34
                    // 56 78, followed by the flash address and then the size.
                    this.dataBlocks[currIndex++] = (byte)((ramAddress[index] >> 24) & 0xff);
                    this.dataBlocks[currIndex++] = (byte)((ramAddress[index] >> 16) & 0xff);
                    this.dataBlocks[currIndex++] = (byte)((ramAddress[index] >> 8) & 0xff);
                    this.dataBlocks[currIndex++] = (byte)((ramAddress[index]) & 0xff);

                    this.dataBlocks[currIndex++] = (byte)((flashAddress[index] >> 24) & 0xff);
                    this.dataBlocks[currIndex++] = (byte)((flashAddress[index] >> 16) & 0xff);
                    this.dataBlocks[currIndex++] = (byte)((flashAddress[index] >> 8) & 0xff);
                    this.dataBlocks[currIndex++] = (byte)((flashAddress[index]) & 0xff);

                    this.dataBlocks[currIndex++] = (byte)((payloadSize[index] >> 24) & 0xff);
                    this.dataBlocks[currIndex++] = (byte)((payloadSize[index] >> 16) & 0xff);
                    this.dataBlocks[currIndex++] = (byte)((payloadSize[index] >> 8) & 0xff);
                    this.dataBlocks[currIndex++] = (byte)((payloadSize[index]) & 0xff);
                }
            }
        }

        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            // This must match the constructor: for QueryStatus, dataBlocks is null, so this is the
            // only branch that can build it.
            if (this.function == (byte)BootCommitFunctionType.QueryStatus)
            {
                return RcmpCommon.ConstructBytes(buffer, offset, this.Opcode, this.function);
            }
            else
            {
                return RcmpCommon.ConstructBytes(buffer, offset, this.Opcode, this.function,
                                                 this.numOfDataBlocks, this.dataBlocks);
            }
        }

        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, 
                                                      (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
            if (ReplyResult == RcmpReplyResult.Success)
            {
                // The reply payload has two bytes. Only the second is stored as Status.
                object[] statusArray = new object[] { RcmpCommon.byteObj, RcmpCommon.byteObj };
                RcmpCommon.DecodeBytes(replyBuffer, 
                                        offset + RcmpCommon.RcmpBasicReplyHeaderSize,
                                       length - RcmpCommon.RcmpBasicReplyHeaderSize, 
                                       statusArray);
                this.status = (byte)statusArray[1];
            }
        }
    }
    
    #endregion

    #region Remote duplicate setup (5.8)
    /// <summary>
    /// Sends a remote duplicate setup function byte (opcode 0x0207). Only the reply result is
    /// checked.
    /// </summary>
    public class RcmpRemoteDuplicateSetup : RcmpBaseMessage
    {
        private readonly byte function;

        public RcmpRemoteDuplicateSetup(RemoteDuplicateFunctionType function)
        {
            this.Opcode = 0x0207;
            this.function = (byte)function;
        }

        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            return RcmpCommon.ConstructBytes(buffer, offset, this.Opcode, this.function);
        }

        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {

            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, 
                                                      (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));

        }
    }
    #endregion

    #region RadioStatus (4.1.14) messages
    /// <summary>
    /// Requests the radio status for one condition byte (opcode 0x000E). On success the reply's
    /// condition byte and the status bytes after it are stored.
    /// </summary>
    public class RcmpRadioStatus : RcmpBaseMessage
    {
        private byte[] m_Status = null;

        public RcmpRadioStatus(RadioStatusCondition condition)
        {
            Opcode = 0x00E;
            Condition = condition;
        }

        private Pritatro.Common.Communication.Rcmp.RadioStatusCondition Condition { get; set;}

        #region Properties
        public byte[] Status
        {
            get
            {
                // Returns null until a successful decode. After that it returns a fresh copy, so
                // callers cannot change the stored status.
                if(m_Status == null)
                {
                    return null;
                }
                else
                {
                    byte[] value = new byte[m_Status.Length];
                    Array.Copy(m_Status, value, value.Length);
                    return value;
                }
            }
        }
        #endregion

        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            return RcmpCommon.ConstructBytes(buffer, offset, this.Opcode, (byte)Condition);
        }

        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset,
                                                      (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
            if (ReplyResult == RcmpReplyResult.Success)
            {
                // The first payload byte is the echoed condition and the rest is status data. The
                // echoed condition replaces the requested one.
                object[] objects = new object[]{RcmpCommon.byteObj, RcmpCommon.byteArrayObj};

                RcmpCommon.DecodeBytes(replyBuffer, offset + RcmpCommon.RcmpBasicReplyHeaderSize,
                                       length - RcmpCommon.RcmpBasicReplyHeaderSize, objects);
                Condition = 
                    (Pritatro.Common.Communication.Rcmp.RadioStatusCondition)objects[0];
                m_Status = (byte[])objects[1];
            }
        }
    }
    #endregion

    #region XCMP Component Read

    /// <summary>
    /// Language Pack Info get from XCMP read with complete list mode
    /// </summary>
    public class LanguagePackInfo
    {
        /// <summary>
        /// A data holder for one language pack entry. Its setters are internal, so only code in the
        /// same assembly fills it.
        /// </summary>
        public string PackID { get; internal set; }

        public uint MajorVersion { get; internal set; }

        public uint MinorVersion { get; internal set; }

        public uint Size { get; internal set; }

        public string Name { get; internal set; }

        public string TTSLanguageCode { get; internal set; }

        public byte TTSVoiceGender { get; internal set; }

        public uint TTSSpeakerNameSize { get; internal set; }

        public string TTSSpeakerName { get; internal set; }

        public uint TTSNameSize { get; internal set; }
    }

    #endregion

    #region Preemphasis De-emphasis (7)
    /// <summary>
    /// Sends one pre-emphasis/de-emphasis control byte (opcode 0x0007). Only the reply result is
    /// checked.
    /// </summary>
    public class RcmpPreemphasisDeemphasis : RcmpBaseMessage
    {
        private readonly byte m_Control;

        public RcmpPreemphasisDeemphasis(byte control)
        {
            Opcode = 0x0007;
            m_Control = control;
        }

        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            return RcmpCommon.ConstructBytes(buffer, offset, Opcode, m_Control);
        }

        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset,
                                                      (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
        }
    }
    #endregion

    #region RadioReset (0x000d) Message
    /// <summary>
    /// Resets the radio (opcode 0x000d). The command is just the opcode.
    /// </summary>
    public class RcmpRadioReset : RcmpBaseMessage
    {
        public RcmpRadioReset()
        {
            Opcode = 0x000d;
        }

        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            return RcmpCommon.ConstructBytes(buffer, offset, Opcode);
        }

        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
        }
    }
    #endregion

    #region EnterTestMode (0x000C) message
    /// <summary>
    /// Puts the radio into test mode (opcode 0x000c). The command is just the opcode.
    /// </summary>
    public class RcmpEnterTestMode : RcmpBaseMessage
    {
        public RcmpEnterTestMode()
        {
            Opcode = 0x000c;
        }

        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            return RcmpCommon.ConstructBytes(buffer, offset, Opcode);
        }

        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
        }
    }
    #endregion

    #region IshReorgControl (4.1.9)
    /// <summary>
    /// Requests an ISH reorganization of one logical partition (opcode 0x0107). The command is the
    /// partition byte followed by the action byte.
    /// </summary>
    public class RcmpIshReorgControl : RcmpBaseMessage
    {
        private byte m_Action;

        /// <summary>
        /// Deep = 0 and Normal = 1 by implicit numbering. The constructor takes a raw byte, so a
        /// caller must cast one of these values.
        /// </summary>
        public enum Actions
        {
            Deep,
            Normal
        };

        private byte Action
        {
            get { return m_Action; }
        }

        private byte m_Partition;
        private byte LogicalPartition
        {
            get { return m_Partition; }
        }

        public RcmpIshReorgControl(byte partition, byte action)
        {
            Opcode = 0x0107;
            m_Partition = partition;
            m_Action = action;
        }

        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            return RcmpCommon.ConstructBytes(buffer, offset, Opcode, m_Partition, m_Action);
        }

        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset,
                                                      (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
            // Whenever the reply is longer than the basic header, whatever its result, the next
            // two bytes overwrite the stored partition and action with the radio's echo.
            if (length > RcmpCommon.RcmpBasicReplyHeaderSize)
            {
                m_Partition = replyBuffer[offset + RcmpCommon.RcmpBasicReplyHeaderSize];
                m_Action = replyBuffer[offset + RcmpCommon.RcmpBasicReplyHeaderSize + 1];
            }
        }
    }
    #endregion

    #region IshUnlockPartition (4.1.10)
    /// <summary>
    /// Unlocks one ISH logical partition (opcode 0x0108). Only the reply result is checked.
    /// </summary>
    public class RcmpIshUnlockPartition : RcmpBaseMessage
    {
        private readonly byte m_Partition;

        public RcmpIshUnlockPartition(byte partition)
        {
            Opcode = 0x0108;
            m_Partition = partition;
        }

        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            return RcmpCommon.ConstructBytes(buffer, offset, Opcode, m_Partition);
        }

        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset,
                                                      (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));

        }
    }
    #endregion

    #region Delete IshId
    /// <summary>
    /// Deletes the ISH IDs from startID to endID of one type in a logical partition (opcode
    /// 0x0102). A reply with a payload echoes the four fields back into this instance.
    /// </summary>
    public class RcmpDeleteIshIDs : RcmpBaseMessage, ISuperBundlerMessage
    {
        private byte m_LogicalPartition;
        private ushort m_Type;
        private ushort m_StartID;
        private ushort m_EndID;

        private byte LogicalPartition
        {
            get { return m_LogicalPartition; }
        }

        public ushort IshType
        {
            get { return m_Type; }
        }

        private ushort StartID
        {
            get { return m_StartID; }
        }

        /// <summary>
        /// EndID can be changed after construction. BuildCommandMessage reads it at build time, so
        /// the new value is the one sent.
        /// </summary>
        public ushort EndID
        {
            get { return m_EndID; }
            set { m_EndID = value; }
        }

        public RcmpDeleteIshIDs(byte partition, ushort type, ushort startID, ushort endID)
        {
            Opcode = 0x0102;
            m_LogicalPartition = partition;
            m_Type = type;
            m_StartID = startID;
            m_EndID = endID;
        }

        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            // Field order on the wire: partition (1 byte), type (2), start ID (2), end ID (2).
            return RcmpCommon.ConstructBytes(buffer, offset, Opcode, m_LogicalPartition, m_Type, m_StartID, m_EndID);
        }

        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset,
                                                      (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
            // Whenever the reply is longer than the basic header, whatever its result, the
            // partition, type, start and end are replaced with the echoed values.
            if (length > RcmpCommon.RcmpBasicReplyHeaderSize)
            {
                object[] objects = new object[] { RcmpCommon.byteObj, RcmpCommon.ushortObj, RcmpCommon.ushortObj, RcmpCommon.ushortObj };
                RcmpCommon.DecodeBytes(replyBuffer, offset + RcmpCommon.RcmpBasicReplyHeaderSize,
                                       length - RcmpCommon.RcmpBasicReplyHeaderSize,
                                       objects);
                m_LogicalPartition = (byte)objects[0];
                m_Type = (ushort)objects[1];
                m_StartID = (ushort)objects[2];
                m_EndID = (ushort)objects[3];
            }
        }

        /// <summary>
        /// Reports the fixed size of the built command, 9 bytes, as this message's maximum size,
        /// since it never varies.
        /// </summary>
        public int MaxMessageSize
        {
            get { return RcmpDeleteIshIDsHeaderSize; }
        }

        /// <summary>
        /// 2 + 1 + 2 + 2 + 2 = 9 bytes, the same fields BuildCommandMessage writes.
        /// </summary>
        private static int RcmpDeleteIshIDsHeaderSize
        {
            get
            {
                // opcode (2), Partition (1), Type(2), Start (2), End(2)
                return 2 + 1 + 2 + 2 + 2;
            }
        }
    }
    #endregion
}
