namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Early PSDT Information Broadcast Notification message
    /// </summary>
    public class XcmpPsdtAccessBroadcast : RcmpBaseMessage
    {
        private const int MaxPSDTIDLength = 4;

        /// <summary>
        /// Gets or sets the completion percent.
        /// </summary>
        public byte CompletionPrecentage { get; set; }
        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        public PsdtAccessBroadcastStatus Status { get; set; }

        /// <summary>
        /// CTor.
        /// </summary>
        public XcmpPsdtAccessBroadcast()
        {
            // Broadcast opcode is set directly in decimal, unlike the hex opcodes of the request
            // messages.
            Opcode = 45323;
        }

        /// <summary>
        /// Decode reply message.
        /// Fill the structure with the data from the reply message.
        /// </summary>
        /// <param name="replyBuffer">Buffer with reply message.</param>
        /// <param name="offset">Zero based offset in the buffer.</param>
        /// <param name="length">Length of reply message.</param>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpReplyOpcodeFlag));
            object[] paramList = new object[1];
            paramList[0] = byteObj;
            DecodeBytes(replyBuffer, offset + RcmpBasicReplyHeaderSize, length - RcmpBasicReplyHeaderSize, paramList);
            // The status is taken from the header result byte, so it reads as Success on 0x00 and
            // Transfer_in_progress on 0x02.
            Status = (PsdtAccessBroadcastStatus)ReplyResult;
            // The single byte after the header is the completion percentage.
            CompletionPrecentage = (byte) paramList[0];
        }

        /// <summary>
        /// PSDT ACCESS Broadcast Status
        /// </summary>
        public enum PsdtAccessBroadcastStatus : byte
        {
            /// <summary>
            /// PSDT Sections exists and successfully updated
            /// </summary>
            Success = 0x00,

            /// <summary>
            /// Broadcast request that the Modern Installer download continue
            /// </summary>
            Transfer_in_progress = 0x02,

            // Other spellings used by the callers
            SUCCESS = Success,
            IN_PROGRESS = Transfer_in_progress,
        };
    }
}
