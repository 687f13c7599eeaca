namespace Pritatro.Common.Communication.Rcmp
{
    using System;
    using CommonCommunicationError;
    using GeneralError;

    /// <summary>
    /// The language pack control operations 
    /// used in the Write TTS Language Pack Request header
    /// </summary>
    [FlagsAttribute]
    public enum TTSLanguagePackControlOperation : byte
    {
        /// <summary>
        /// Add TTS Language Pack Start
        /// </summary>
        AddTTSLanguagePackStart = 0x20, /* b00100000 ,Add Language Pack Start */
        
        /// <summary>
        /// Add TTS Language Pack Unit
        /// </summary>
        AddTTSLanguagePackUnit = 0x21,/* b00100001 , Add Language Pack Unit */
        
        /// <summary>
        /// Add TTS Language Pack End
        /// </summary>
        AddTTSLanguagePackEnd = 0x22, /* b00100010, Add Language Pack End */
        
        /// <summary>
        /// Set Default TTS Language Pack
        /// </summary>
        SetDefaultTTSLanguagePack = 0x23,/* b00100011 , Set Default Language Pack */
        
        /// <summary>
        /// Delete TTS Language Pack
        /// </summary>
        DeleteTTSLanguagePack = 0x30, /* b00110000, Delete Language Pack */

        // Other spellings used by the callers
        StartAddTTSLPRequest = AddTTSLanguagePackStart,
        AddTTSLPPayloadUnitRequest = AddTTSLanguagePackUnit,
        EndOfAddTTSLPRequest = AddTTSLanguagePackEnd,
    }

    /// <summary>
    /// Write TTS Language Pack Message class that implements the RcmpBaseMessage class
    /// Related to ProductionMsg_cs.doc/3.4.24
    /// </summary>
    public class XcmpWriteTTSLanguagePack : RcmpBaseMessage
    {
        /// <summary>
        /// Fields are readonly, so each instance carries one operation. Start, Unit and End are
        /// separate messages.
        /// </summary>
        private readonly TTSLanguagePackControlOperation operation;

        private readonly string languagePackID;

        private readonly byte[] languagePackPayloadUnit;

        private readonly bool bigEndianForPackID;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="XcmpWriteTTSLanguagePack"/> class
        /// </summary>
        /// <param name="operation">TTS Language Pack Control Operation</param>
        /// <param name="languagePackID">
        /// Language Pack ID, required when <paramref name="operation"/> is
        /// <see cref="TTSLanguagePackControlOperation.AddTTSLanguagePackStart"/>
        /// </param>
        /// <param name="languagePackPayloadUnit">
        /// Language Pack Payload, required when <paramref name="operation"/> is
        /// <see cref="TTSLanguagePackControlOperation.AddTTSLanguagePackUnit"/>
        /// </param>
        /// <param name="bigEndianForPackID">
        /// Whether bytes in ID should be in reverse order or not, default value is false
        /// </param>
        public XcmpWriteTTSLanguagePack(TTSLanguagePackControlOperation operation, string languagePackID, byte[] languagePackPayloadUnit, bool bigEndianForPackID = false)
        {
            // paremeters validation
            if ((TTSLanguagePackControlOperation.AddTTSLanguagePackStart == operation) &&
                String.IsNullOrEmpty(languagePackID))
            {
                // The ID is the only content of a Start message, so it must not be null or empty.
                throw new GeneralException(GeneralErrorCode.InvalidArgument);
            }
            if ((TTSLanguagePackControlOperation.AddTTSLanguagePackUnit == operation) &&
                (null == languagePackPayloadUnit))
            {
                // Any operation other than Start and End is built from the payload's Length.
                // SetDefault and Delete therefore need a non-null payload too.
                throw new GeneralException(GeneralErrorCode.InvalidArgument);
            }

            // Same opcode as XcmpWriteLanguagePack. The 0x20–0x30 operation values keep the two
            // apart on the wire.
            this.Opcode = 0x002B;
            this.operation = operation;
            this.languagePackID = languagePackID;
            this.languagePackPayloadUnit = languagePackPayloadUnit;
            // ReadTimeout is not raised here, unlike the display pack message, so the base value
            // applies.
            this.bigEndianForPackID = bigEndianForPackID;
        }
        
         /// <summary>
        /// Build the Write TTS Language Pack Message
        /// Related to ProductionMsg_cs.doc/3.4.24
        /// </summary>
        /// <param name="buffer">contents of command </param>
        /// <param name="offset">offset into buffer to start building message</param>
        /// <returns>size of the built message</returns>
        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            if (TTSLanguagePackControlOperation.AddTTSLanguagePackStart == this.operation)
            {
                // The ID field is a fixed 16 bytes and starts zeroed. At two bytes per UCS-2
                // character, a 3-character ID leaves 10 zero bytes.
                byte[] bufId = new byte[16];
                Array.Clear(bufId, 0, bufId.Length);
                // bigEndianForPackID chooses the byte order of each UCS-2 character.
                RcmpCommon.ConstructUCS2StringToBytes(this.languagePackID, bufId, 0, this.bigEndianForPackID);

                // Start layout: opcode, operation, 16-byte ID, then a zero two-byte length.
                return RcmpCommon.ConstructBytes(buffer, offset, this.Opcode, (byte)this.operation, bufId, (ushort)0);
            }
            else
            {
                if (TTSLanguagePackControlOperation.AddTTSLanguagePackEnd == this.operation)
                {
                    // End sends only a zero two-byte length.
                    return RcmpCommon.ConstructBytes(buffer, offset, this.Opcode, (byte)this.operation, (ushort)0);
                }
                else
                {
                    // The payload length is cast to two bytes, so one unit holds at most 65535
                    // bytes.
                    return RcmpCommon.ConstructBytes(
                        buffer,
                        offset,
                        this.Opcode,
                        (byte)this.operation,
                        (ushort)this.languagePackPayloadUnit.Length,
                        this.languagePackPayloadUnit);
                }
            }
        }
        
        /// <summary>
        /// Decode the Write TTS Language Pack response
        /// Related to ProductionMsg_cs.doc/3.4.25
        /// </summary>
        /// <param name="replyBuffer">container to store the response</param>
        /// <param name="offset">offset into buffer where the actual response begins</param>
        /// <param name="length">length of the response</param>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            // 0x8000 marks the reply. Only the result is read.
            this.ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(this.Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
        }
    }
}
