namespace Pritatro.Common.Communication.Rcmp
{
    using Pritatro.Common.Communication;

    /// <summary>
    /// Implementation of RCMP message that gets the radio status report.
    /// </summary>
    public class RcmpRadioStatusBroadcast : RcmpRadioStatus
    {
        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="radioStatusCondition"></param>
        public RcmpRadioStatusBroadcast(RadioStatusCondition radioStatusCondition)
            : base(radioStatusCondition)
        {
        }

        /// <summary>
        /// Gets the status data carried by the broadcast message
        /// </summary>
        public byte[] BroadcastStatus
        {
            get; protected set;
        }

        /// <summary>
        /// Decode reply RCMP message.
        /// </summary>
        /// <param name="replyBuffer">Buffer with reply message.</param>
        /// <param name="offset">Zero based offset in the buffer.</param>
        /// <param name="length">Length of reply message.</param>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            // As with other broadcasts, 0xb000 is the broadcast reply flag and only the opcode is
            // skipped before the fields.
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(base.Opcode | 0xb000));
            object[] paramList = new object[2];
            paramList[0] = RcmpCommon.byteObj;
            paramList[1] = RcmpCommon.byteArrayObj;
            RcmpCommon.DecodeBytes(replyBuffer, offset + 2, length - 2, paramList);
            // The leading byte is skipped; only the trailing array is exposed.
            BroadcastStatus = (byte[])paramList[1];
        }
    }
}
