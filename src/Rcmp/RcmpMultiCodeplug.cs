using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using static Pritatro.Common.Communication.RcmpCommon;

namespace Pritatro.Common.Communication.Rcmp
{
    /// <summary>
    /// This command is used to manipulate codeplugs stored on the radio. Can be used to switch, delete, and create codeplugs, among other functions.
    /// </summary>
    public enum MultiCodeplugAction : byte
    {
        /// <summary>
        /// Switches the active codeplug to the codeplug specified with a reset to the codeplug.
        /// </summary>
        SwitchCodeplug = 0x01,
        /// <summary>
        /// Creates a new codeplug with the associated codeplug name and codeplug aliases.
        /// </summary>
        CreateCodeplug = 0x02,
        /// <summary>
        /// Deletes the codeplug specified if possible. If the active codeplug is deleted, the primary codeplug will become the new active codeplug.
        /// </summary>
        DeleteCodeplug = 0x03,
        /// <summary>
        /// Gets the currently active codeplug’s number. The first codeplug is indexed as zero. The last codeplug index is one integer below the max number of codeplugs allowed.
        /// </summary>
        GetActiveCodeplugNumber = 0x10,
        /// <summary>
        /// Gets the codeplug name of either the active codeplug or a specified codeplug index value depending on the byte contents. The first codeplug is indexed as zero. 
        /// The last codeplug index is one integer below the max number of codeplugs allowed.
        /// </summary>
        GetCodeplugName = 0x11,
        /// <summary>
        /// Returns whether deletions are allowed within the primary codeplug. Version 1.8.0 and later, not supported for ntH06 and ntH18.
        /// </summary>
        IsCodeplugDeleteEnabledInPrimary = 0x12,
        /// <summary>
        /// Gets the feature descriptor block from the currently active codeplug to indicate which features are enabled to aid in the construction of a new codeplug. 
        /// </summary>
        GetFeatureDescriptorBlock = 0x13,
        /// <summary>
        /// Gets the product compatibility identifier block from the currently active codeplug. 
        /// Contains various hardware information to indicate which device to which this codeplug applies.
        /// </summary>
        GetPciBlock = 0x14,
        /// <summary>
        /// Gets the language setting of the active codeplug. Used to assist in language selection for RM media files.
        /// </summary>
        GetLanguage = 0x15,
        /// <summary>
        /// Gets the security provisioning codeplug version within the active codeplug.
        /// </summary>
        GetSecurityCodeplugVersion = 0x16,
        /// <summary>
        /// Gets the main codeplug version within the active codeplug.
        /// </summary>
        GetMainCodeplugVersion = 0x17,
        /// <summary>
        /// Gets all the firmware compatible codeplug names (associated with the active main codeplug, security codeplug 16-bit version and firmware products) 
        /// from a list in binary form which is searchable by tag to size value.
        /// </summary>
        GetFirmwareCompatibleCodeplugNames = 0x18,
        /// <summary>
        /// Gets all the codeplug alias tags from the active codeplug’s list in binary form (searchable by tag to size value). The aliases are assigned by the vendor or dealer. 
        /// </summary>
        GetCodeplugAliases = 0x19,

        // Other spellings used by the callers
        GetActiveCodeplugSelection = GetActiveCodeplugNumber,
        SetActiveCodeplugSelection = SwitchCodeplug,
        SetCodeplug = CreateCodeplug,
        GetCodeplugNameList = GetCodeplugName,
        GetFirmwareCompatibleCodeplugList = GetFirmwareCompatibleCodeplugNames,
        GetCodeplugAliasList = GetCodeplugAliases,
        GetCodeplugLanguagePack = GetLanguage,
        GetCodeplugFeatureDescriptorBlock = GetFeatureDescriptorBlock,
    }
    /// <summary>
    /// Provides the ability to perform codeplug management from the current codeplugs stored on the radio. This allows the user to create, delete, and switch codeplugs 
    /// to/from/between on the radio.
    /// </summary>
    public class RcmpMultiCodeplug : RcmpBaseMessage
    {
        /// <summary>
        /// Special value to specify that all codeplugs are to be affected.
        /// </summary>
        public const byte AllCodeplugs = 0xFF;

        /// <summary>
        /// The raw response from the controller.
        /// </summary>
        private byte[] _rawReply;

        /// <summary>
        /// The action to perform.
        /// </summary>
        private readonly MultiCodeplugAction _action;

        /// <summary>
        /// The codeplug number to access.
        /// </summary>
        private readonly byte _accessedCodeplugNumber = AllCodeplugs;

        /// <summary>
        /// The codeplug data.
        /// </summary>
        private readonly byte[] _codeplugData = Array.Empty<byte>();


        /// <summary>
        /// Constructor. Performs an action that doesn't rely on the codeplug number.
        /// </summary>
        /// <param name="action">The action to perform.</param>
        public RcmpMultiCodeplug(MultiCodeplugAction action)
        {
            // Every action shares opcode 0x0111; the action byte that follows the opcode picks the
            // operation.
            Opcode = 0x0111;
            _action = action;
        }

        /// <summary>
        /// Constructor. Performs an action that relies on the codeplug number.
        /// </summary>
        /// <param name="action">The action to perform.</param>
        /// <param name="codeplugId">The number of the codeplug.</param>
        public RcmpMultiCodeplug(MultiCodeplugAction action, byte codeplugId)
            : this(action)
        {
            // Leaving AllCodeplugs (0xFF) in place targets every codeplug, which changes what the
            // name and alias getters return.
            _accessedCodeplugNumber = codeplugId;
        }

        /// <summary>
        /// Constructor. For use with creating a codeplug from scratch.
        /// </summary>
        /// <param name="action">The action to perform.</param>
        /// <param name="codeplugData">The codeplug's data.</param>
        public RcmpMultiCodeplug(MultiCodeplugAction action, byte[] codeplugData)
            : this(action)
        {
            // The length is sent as a ushort, so data longer than 65535 bytes would have its
            // length truncated in the command.
            _codeplugData = codeplugData;
        }

        /// <summary>
        /// Gets the number of the codeplug that was accessed.
        /// </summary>
        public byte AccessedCodeplugNumber
        {
            get
            {
                if (_rawReply == null)
                {
                    return AllCodeplugs;
                }

                // Only these actions echo a codeplug number in the first reply byte; for name and
                // alias lookups this holds only when one codeplug was asked for.
                if ( _action == MultiCodeplugAction.GetActiveCodeplugNumber
                    || ( _action == MultiCodeplugAction.GetCodeplugName && _accessedCodeplugNumber != AllCodeplugs)
                    || ( _action == MultiCodeplugAction.GetCodeplugAliases && _accessedCodeplugNumber != AllCodeplugs))
                {
                    return _rawReply[0];
                }

                return AllCodeplugs;
            }
        }

        /// <summary>
        /// Gets the number of the codeplug that was created.
        /// </summary>
        public byte CreatedCodeplugNumber
        {
            get
            {
                if (_rawReply == null)
                {
                    return AllCodeplugs;
                }

                // For a create, the first reply byte is the number the radio gave the new
                // codeplug.
                if (_action == MultiCodeplugAction.CreateCodeplug)
                {
                    return _rawReply[0];
                }

                return AllCodeplugs;
            }
        }

        /// <summary>
        /// Get the language setting of the codeplug.
        /// </summary>
        public ASTROLanguageSelection Language
        {
            get
            {
                if (_rawReply == null || _action != MultiCodeplugAction.GetLanguage)
                {
                    return default;
                }

                // Byte 3 is read because the raw reply starts with a one-byte tag and a two-byte
                // length, so the value comes after them.
                return (ASTROLanguageSelection)_rawReply[3];
            }
        }

        /// <summary>
        /// Whether deletions are allowed within the primary codeplug.
        /// </summary>
        public bool IsDeleteEnabled
        {
            get
            {
                if (_rawReply == null || _action != MultiCodeplugAction.IsCodeplugDeleteEnabledInPrimary)
                {
                    return false;
                }

                // Like the language, the flag sits after the tag byte and the two length bytes;
                // only the value 1 counts as enabled.
                return _rawReply[3] == 1;
            }
        }

        /// <summary>
        /// Gets the feature descriptor block.
        /// </summary>
        public byte[] FeatureDescriptorBlock
        {
            get
            {
                if (_rawReply == null || _action != MultiCodeplugAction.GetFeatureDescriptorBlock)
                {
                    return new byte[0];
                }

                return ParseBytes();
            }
        }

        /// <summary>
        /// Gets the product compatibility identifier block.
        /// </summary>
        public byte[] PCI
        {
            get
            {
                if (_rawReply == null || _action != MultiCodeplugAction.GetPciBlock)
                {
                    return new byte[0];
                }

                return ParseBytes();
            }
        }

        /// <summary>
        /// Get the security codeplug's version.
        /// </summary>
        public string SecurityCodeplugVersion
        {
            get
            {
                if (_rawReply == null || _action != MultiCodeplugAction.GetSecurityCodeplugVersion)
                {
                    return string.Empty;
                }

                return ParseString();
            }
        }

        /// <summary>
        /// Get the main codeplug's version.
        /// </summary>
        public string MainCodeplugVersion
        {
            get
            {
                if (_rawReply == null || _action != MultiCodeplugAction.GetMainCodeplugVersion)
                {
                    return string.Empty;
                }

                return ParseString();
            }
        }

        /// <summary>
        /// Gets the codeplug name.
        /// </summary>
        public string CodeplugName
        {
            get
            {
                // A name request for AllCodeplugs returns a list of tagged entries, so it is read
                // through AllCodeplugNames instead.
                if (_rawReply == null || _action != MultiCodeplugAction.GetCodeplugName || _accessedCodeplugNumber == AllCodeplugs)
                {
                    return string.Empty;
                }

                return ParseBigEndianString();
            }
        }


        /// <summary>
        /// Gets all the codeplug names.
        /// </summary>
        public Dictionary<int, string> AllCodeplugNames
        {
            get
            {
                // Both the all-names form of GetCodeplugName and
                // GetFirmwareCompatibleCodeplugNames return the same tag, length, UTF-16BE layout.
                if (_rawReply == null || 
                    (_action != MultiCodeplugAction.GetCodeplugName && _action != MultiCodeplugAction.GetFirmwareCompatibleCodeplugNames))
                {
                    return new();
                }

                return ParseAllCodeplugNames();
            }
        }


        /// <summary>
        /// Get the codeplug alias.
        /// </summary>
        public string CodeplugAlias
        {
            get
            {
                // As with names, a request for all aliases is read through AllCodeplugAliases.
                if (_rawReply == null || _action != MultiCodeplugAction.GetCodeplugAliases || _accessedCodeplugNumber == AllCodeplugs)
                {
                    return string.Empty;
                }

                return ParseBigEndianString();
            }
        }

        /// <summary>
        /// Gets all the codeplug Aliases.
        /// </summary>
        public Dictionary<int, string> AllCodeplugAliases
        {
            get
            {
                if (_rawReply == null || _action != MultiCodeplugAction.GetCodeplugAliases)
                {
                    return new();
                }

                return ParseAllAliases();
            }
        }


        /// <summary>
        /// See Base Class Documentation.
        /// </summary>
        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            int len;

            switch (_action)
            {
                // These commands take an accessed codeplug as input.
                case MultiCodeplugAction.SwitchCodeplug:
                // Each of these sends the codeplug number after the action byte. When no number
                // was given, that byte is AllCodeplugs.
                case MultiCodeplugAction.DeleteCodeplug:
                case MultiCodeplugAction.GetCodeplugName:
                case MultiCodeplugAction.GetLanguage:
                case MultiCodeplugAction.GetSecurityCodeplugVersion:
                case MultiCodeplugAction.GetMainCodeplugVersion:
                case MultiCodeplugAction.GetFirmwareCompatibleCodeplugNames:
                case MultiCodeplugAction.GetCodeplugAliases:
                    len = ConstructBytes(buffer, offset,
                        Opcode,
                        (byte)_action,
                        _accessedCodeplugNumber);
                    break;
                // This command takes codeplug data as input.
                case MultiCodeplugAction.CreateCodeplug:
                    // The layout is action, a zero byte, a big-endian length and the data. For
                    // example, 4 data bytes give the bytes 02 00 00 04 and then the data.
                    len = ConstructBytes(buffer, offset,
                        Opcode,
                        (byte)_action,
                        (byte)0x00,
                        (ushort)_codeplugData.Length,
                        _codeplugData);
                    break;
                // The remaining actions act on the active codeplug and send only the action byte.
                default:
                    len = ConstructBytes(buffer, offset,
                        Opcode,
                        (byte)_action);
                    break;
            }



            return len;
        }

        /// <summary>
        /// See Base Class Documentation.
        /// </summary>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpReplyOpcodeFlag));

            // On an error reply _rawReply stays null, so every getter returns its empty or default
            // value.
            if (ReplyResult != RcmpReplyResult.NoError)
            {
                return;
            }

            // The header and one more byte are skipped. A reply with nothing after them leaves
            // _rawReply null.
            if (length <= RcmpBasicReplyHeaderSize + 1)
            {
                return;
            }

            // _rawReply starts right after the header and that one skipped byte, so index 0 is the
            // first payload byte.
            _rawReply = new byte[length - (RcmpBasicReplyHeaderSize + 1)];
            Buffer.BlockCopy(replyBuffer, offset + RcmpBasicReplyHeaderSize + 1, _rawReply, 0, _rawReply.Length);
        }

        /// <summary>
        /// Helper to parse all codeplug names.
        /// </summary>
        private Dictionary<int, string> ParseAllCodeplugNames()
        {
            Dictionary<int, string> result = new();
            using (BinaryReader reader = new(new MemoryStream(_rawReply)))
            {
                int end = _rawReply.Length;
                // Each entry is a one-byte tag, a two-byte big-endian length, then that many bytes
                // of UTF-16BE text.
                while (reader.BaseStream.Position < end)
                {
                    try
                    {
                        ushort tag = reader.ReadByte();
                        ushort len = ReadMessageLength(reader);
                        // An odd length cannot be whole UTF-16 characters, and a length that runs
                        // past the end means a truncated entry. Either one stops parsing and keeps
                        // the entries read so far.
                        if (len % 2 != 0 ||
                            reader.BaseStream.Position + len > end)
                        {
                            break;
                        }

                        byte[] nameData = reader.ReadBytes(len);
                        string name = Encoding.BigEndianUnicode.GetString(nameData);
                        // A repeated tag overwrites the earlier entry.
                        result[tag] = name;
                    }
                    catch (EndOfStreamException)
                    {
                        // A tag or length cut off at the end of the buffer ends the list without
                        // throwing.
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Helper to parse all codeplug aliases.
        /// </summary>
        private Dictionary<int, string> ParseAllAliases()
        {
            Dictionary<int, string> result = new();
            using (BinaryReader reader = new(new MemoryStream(_rawReply)))
            {
                int end = _rawReply.Length;
                while (reader.BaseStream.Position < end)
                {
                    try
                    {
                        ushort tag = reader.ReadByte();
                        ushort len = ReadMessageLength(reader);
                        if (len % 2 != 0 ||
                            reader.BaseStream.Position + len > end)
                        {
                            break;
                        }

                        byte[] aliasData = reader.ReadBytes(len);
                        string alias = Encoding.BigEndianUnicode.GetString(aliasData);
                        result[tag] = alias;
                    }
                    catch (EndOfStreamException)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Helper to parse the string data of this response.
        /// </summary>
        private string ParseString()
        {
            using (BinaryReader reader = new(new MemoryStream(_rawReply)))
            {
                // The first byte is the tag, which is skipped. A declared length longer than the
                // data just yields fewer bytes.
                reader.ReadByte();
                ushort length = ReadMessageLength(reader);
                byte[] stringData = reader.ReadBytes(length);
                // Trailing NUL padding from the fixed-size field is removed.
                return Encoding.ASCII.GetString(stringData).Trim('\0');
            }
        }

        /// <summary>
        /// Helper to parse the string data of this response.
        /// </summary>
        private string ParseBigEndianString()
        {
            using (BinaryReader reader = new(new MemoryStream(_rawReply)))
            {
                reader.ReadByte();
                ushort length = ReadMessageLength(reader);
                byte[] stringData = reader.ReadBytes(length);
                return Encoding.BigEndianUnicode.GetString(stringData).Trim('\0');
            }
        }

        /// <summary>
        /// Helper to parse the raw bytes of this response.
        /// </summary>
        private byte[] ParseBytes()
        {
            using (BinaryReader reader = new(new MemoryStream(_rawReply)))
            {
                reader.ReadByte();
                ushort length = ReadMessageLength(reader);
                return reader.ReadBytes(length);
            }
        }

        /// <summary>
        /// Helper to read message length
        /// </summary>
        private ushort ReadMessageLength(BinaryReader reader)
        {
            // The high byte comes first (big-endian). For example, 0x01 0x02 gives 258.
            // BinaryReader.ReadUInt16 would read it little-endian, which is why it is not used.
            return (ushort)((reader.ReadByte() << 8) | reader.ReadByte());
        }
    }
}
