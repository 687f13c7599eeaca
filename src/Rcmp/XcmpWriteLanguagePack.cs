namespace Pritatro.Common.Communication.Rcmp
{
    using System;
    using CommonCommunicationError;
    using GeneralError;

    /// <summary>
    /// The language pack control operations 
    /// used in the Write Language Pack Request header
    /// </summary>
    [FlagsAttribute]
    public enum LanguagePackControlOperation : byte
    {
        /// <summary>
        /// Add Language Pack Start
        /// </summary>
        AddLanguagePackStart = 0x00, /* b00000000 ,Add Language Pack Start */
        
        /// <summary>
        /// Add Language Pack Unit
        /// </summary>
        AddLanguagePackUnit = 0x01, /* b00000001 , Add Language Pack Unit */

        /// <summary>
        /// Add Language Pack End
        /// </summary>
        AddLanguagePackEnd = 0x02, /* b00000010 , Add Language Pack End */
        
        /// <summary>
        /// Set Default Language Pack
        /// </summary>
        SetDefaultLanguagePack = 0x03, /* b00000011 , Set Default Language Pack */
        
        /// <summary>
        /// Delete Language Pack
        /// </summary>
        DeleteLanguagePack = 0x10,  /* b00010000 , Delete Language Pack */

        // Other spellings used by the callers
        START_ADD_LANGUAGE_PACK = AddLanguagePackStart,
        ADD_LANGUAGE_PACK_PAYLOAD_UNIT = AddLanguagePackUnit,
        END_OF_LANGUAGE_PACK = AddLanguagePackEnd,
    }
    
    /// <summary>
    /// Write Language Pack Message class that implements the RcmpBaseMessage class
    /// Related to ProductionMsg_cs.doc/3.4.12
    /// </summary>
    public class XcmpWriteLanguagePack : RcmpBaseMessage
    {
        /// <summary>
        /// Fields are readonly, so each instance carries one operation. Start, Unit and End are
        /// separate messages.
        /// </summary>
        private readonly LanguagePackControlOperation operation;

        private readonly string languagePackID;

        private readonly byte[] languagePackPayloadUnit;

        private readonly bool bigEndianForPackID;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="XcmpWriteLanguagePack"/> class
        /// </summary>
        /// <param name="operation">Language Pack Control Operation</param>
        /// <param name="languagePackID">
        /// Language Pack ID, required when <paramref name="operation"/> is
        /// <see cref="LanguagePackControlOperation.AddLanguagePackStart"/>
        /// </param>
        /// <param name="languagePackPayloadUnit">
        /// Language Pack Payload, required when <paramref name="operation"/> is
        /// <see cref="LanguagePackControlOperation.AddLanguagePackUnit"/>
        /// </param>
        /// <param name="bigEndianForPackID">
        /// Whether bytes in ID should be in reverse order or not, default value is false
        /// </param>
        public XcmpWriteLanguagePack(LanguagePackControlOperation operation, string languagePackID, byte[] languagePackPayloadUnit, bool bigEndianForPackID = false)
        {
            // paremeters validation
            if ((LanguagePackControlOperation.AddLanguagePackStart == operation) &&
                String.IsNullOrEmpty(languagePackID))
            {
                // The ID is the only content of a Start message, so it must not be null or empty.
                throw new GeneralException(GeneralErrorCode.InvalidArgument);
            }
            if ((LanguagePackControlOperation.AddLanguagePackUnit == operation) &&
                (null == languagePackPayloadUnit))
            {
                // Any operation other than Start and End is built from the payload's Length.
                // SetDefaultLanguagePack and DeleteLanguagePack therefore need a non-null payload
                // as well.
                throw new GeneralException(GeneralErrorCode.InvalidArgument);
            }

            // The TTS pack message shares 0x002B. The operation byte keeps the two apart:
            // 0x00–0x10 here, 0x20–0x30 there.
            this.Opcode = 0x002B;
            this.operation = operation;
            this.languagePackID = languagePackID;
            this.languagePackPayloadUnit = languagePackPayloadUnit;
            this.bigEndianForPackID = bigEndianForPackID;

            // increase timeout since loading language pack may take a long time
            this.ReadTimeout = 50000;
        }
        
         /// <summary>
        /// Build the Write Language Pack Message
        /// Related to ProductionMsg_cs.doc/3.4.12
        /// </summary>
        /// <param name="buffer">contents of command </param>
        /// <param name="offset">offset into buffer to start building message</param>
        /// <returns>size of the built message</returns>
        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            if (LanguagePackControlOperation.AddLanguagePackStart == this.operation)
            {
                // The ID field is a fixed 16 bytes and starts zeroed, so any unused tail is sent
                // as zeros. At two bytes per UCS-2 character, a 3-character ID fills 6 bytes and
                // leaves 10 zeros.
                byte[] bufId = new byte[16];
                Array.Clear(bufId, 0, bufId.Length);
                // bigEndianForPackID chooses the byte order of each UCS-2 character.
                RcmpCommon.ConstructUCS2StringToBytes(this.languagePackID, bufId, 0, this.bigEndianForPackID);

                // Start layout: opcode, operation, 16-byte ID, then a zero two-byte length.
                return RcmpCommon.ConstructBytes(buffer, offset, this.Opcode, (byte)this.operation, bufId, (ushort)0);
            }
            else
            {
                if (LanguagePackControlOperation.AddLanguagePackEnd == this.operation)
                {
                    // End sends only a zero two-byte length, with no payload.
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
        /// Decode the Write Language Pack response
        /// Related to ProductionMsg_cs.doc/3.4.13
        /// </summary>
        /// <param name="replyBuffer">container to store the response</param>
        /// <param name="offset">offset into buffer where the actual response begins</param>
        /// <param name="length">length of the response</param>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            // 0x8000 marks the reply, so 0x802B is expected. Only the result is read.
            this.ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(this.Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
        }
    }
}
