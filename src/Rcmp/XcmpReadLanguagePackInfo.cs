/*
 * Queries the installed language packs: all of them, all TTS packs, or one pack given by ID. The
 * constructor requires an ID for SpecificLanguagePack. A successful reply yields the available
 * space, a pack count and one entry per pack. The operation decides between the TTS entry layout
 * and the standard one. The offset is passed by reference, so each entry decoder moves it past its
 * entry for the next one.
 */
using GeneralError;
using System.Collections.Generic;

namespace Pritatro.Common.Communication.Rcmp
{
    public class XcmpReadLanguagePackInfo : RcmpBaseMessage
    {
        private readonly ReadLanguagePackInfoOperation operation;
        private readonly string queryLanguagePackID;

        /// <summary>
        /// Both properties are set only by a successful decode, so LanguagePackInfo stays null
        /// until then.
        /// </summary>
        public uint AvailableSpace { get; private set; }
        public List<LanguagePackInfo> LanguagePackInfo { get; private set; }

        public XcmpReadLanguagePackInfo(ReadLanguagePackInfoOperation operation, string queryLanguangePackID = null)
        {
            if (operation == ReadLanguagePackInfoOperation.SpecificLanguagePack && 
                string.IsNullOrEmpty(queryLanguangePackID))
            {
                throw new GeneralException(GeneralErrorCode.InavlidPrameterDefaultTo0);
            }
            Opcode = (ushort)RcmpOpcode.XCMP_READ_LP_INFO;
            this.operation = operation;
            queryLanguagePackID = queryLanguangePackID;
        }

        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            // The ID is sent whenever one was given, whatever the operation.
            if (string.IsNullOrEmpty(queryLanguagePackID))
            {
                return RcmpCommon.ConstructBytes(buffer, offset, (ushort)Opcode, (byte)operation);
            }
            else
            {
                // The ID field is 16 bytes with no length byte before it, unlike the delete
                // command.
                byte[] lPackID = new byte[16];
                RcmpCommon.ConstructUCS2StringToBytes(this.queryLanguagePackID, lPackID, 0, false);
                return RcmpCommon.ConstructBytes(buffer, offset, (ushort)Opcode, (byte)operation, lPackID);
            }
        }

        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ushort replyOpcode = (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag);

            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, replyOpcode);
            offset += RcmpCommon.RcmpBasicReplyHeaderSize;

            if (ReplyResult == RcmpReplyResult.Success)
            {
                decodeLanguagePackInfo(replyBuffer, offset, length);
            }
           
        }

        private void decodeLanguagePackInfo(byte[] replyBuffer, int offset, int length)
        {
            // The reply starts with 4 bytes of available space and then a one-byte count, so there
            // are at most 255 entries.
            AvailableSpace = RcmpCommon.DecodeBytesToUInt32(replyBuffer, offset);
            offset += 4;
            int numOfLanguagePacks = replyBuffer[offset];
            offset++;
            LanguagePackInfo = new List<LanguagePackInfo>(numOfLanguagePacks);
            for (int j = 0; j < numOfLanguagePacks; j++)
            {
                if (operation == ReadLanguagePackInfoOperation.AllTTSLanguagePack)
                {
                    decodeTTSLanguagePackStructure(replyBuffer, ref offset, length);
                }
                else
                {
                    decodeLanguagePackStructure(replyBuffer, ref offset, length);
                }
            }
        }

        private void decodeTTSLanguagePackStructure(byte[] replyBuffer, ref int offset, int length)
        {
            LanguagePackInfo l = new LanguagePackInfo();
            // A TTS entry is: size byte, 16-byte ID, three 4-byte numbers, 12-byte language code,
            // gender, speaker name size and name, then name size and name.
            byte size = replyBuffer[offset++];

            l.PackID = RcmpCommon.DecodeBytesToUCS2String(replyBuffer, offset, 16);
            offset += 16;

            l.MajorVersion = RcmpCommon.DecodeBytesToUInt32(replyBuffer, offset);
            offset += 4;

            l.MinorVersion = RcmpCommon.DecodeBytesToUInt32(replyBuffer, offset);
            offset += 4;

            l.Size = RcmpCommon.DecodeBytesToUInt32(replyBuffer, offset);
            offset += 4;

            l.TTSLanguageCode = RcmpCommon.DecodeBytesToUCS2String(replyBuffer, offset, 12);
            offset += 12;

            l.TTSVoiceGender = replyBuffer[offset++];
            l.TTSSpeakerNameSize = replyBuffer[offset++];

            int TtsSpkNameSize = (int)l.TTSSpeakerNameSize;

            // The size is a byte count, since the offset moves by the same amount.
            l.TTSSpeakerName = RcmpCommon.DecodeBytesToUCS2String(replyBuffer, offset, TtsSpkNameSize);
            offset += TtsSpkNameSize;

            l.TTSNameSize = replyBuffer[offset++];

            int TtsNameSize = (int)l.TTSNameSize;

            l.Name = RcmpCommon.DecodeBytesToUCS2String(replyBuffer, offset, TtsNameSize);
            offset += TtsNameSize;

            this.LanguagePackInfo.Add(l);
        }

        private void decodeLanguagePackStructure(byte[] replyBuffer, ref int offset, int length)
        {
            LanguagePackInfo l = new LanguagePackInfo();
            byte size = replyBuffer[offset++];

            l.PackID = RcmpCommon.DecodeBytesToUCS2String(replyBuffer, offset, 16);
            offset += 16;

            l.MajorVersion = RcmpCommon.DecodeBytesToUInt32(replyBuffer, offset);
            offset += 4;

            l.MinorVersion = RcmpCommon.DecodeBytesToUInt32(replyBuffer, offset);
            offset += 4;

            l.Size = RcmpCommon.DecodeBytesToUInt32(replyBuffer, offset);
            offset += 4;

            // The size includes its own byte: 1 + 16 + 4 + 4 + 4 = 29. A size of 45 therefore
            // leaves a 16-byte name.
            int lptitleSize = size - 29;

            l.Name = RcmpCommon.DecodeBytesToUCS2String(replyBuffer, offset, lptitleSize);
            offset += lptitleSize;

            this.LanguagePackInfo.Add(l);
        }
    }
}
