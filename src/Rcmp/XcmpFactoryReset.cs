namespace Pritatro.Common.Communication.Rcmp 
{
    using System;
    using Pritatro.Common.Communication.Utility;

    /// <summary>
    /// Implementation of RCMP message for Factory Reset from PC
    /// </summary>
    public class XcmpFactoryReset : RcmpBaseMessage
    {
        private byte _returnFunction;
        private readonly FactoryResetOperationType _operationType;

        /// <summary>
        /// Initializes a new instance of the <see cref="XcmpFactoryReset"/> class.
        /// </summary>
        /// <param name="operationType">Type of the operation we want to perform on this RCMP message.</param>
        public XcmpFactoryReset(FactoryResetOperationType operationType)
        {
            // The operation type is sent as the action byte and is used to check the function byte
            // echoed in the reply.
            Opcode = 0x3f;
            _operationType = operationType;
        }


        /// <summary>
        /// Decode Reply Message.
        /// </summary>
        /// <param name="replyBuffer">Buffer with reply message.</param>
        /// <param name="offset">Zero based offset in the buffer.</param>
        /// <param name="length">Length of reply message.</param>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpReplyOpcodeFlag));

            if ((byte)ReplyResult == (byte)0)
            {
                Object[] paramList = new Object[1];
                paramList[0] = byteObj;

                DecodeBytes(replyBuffer, offset + RcmpBasicReplyHeaderSize, length - RcmpBasicReplyHeaderSize, paramList);

                _returnFunction = (byte)paramList[0];

                // A successful reply naming another function throws rather than being taken as
                // success.
                if (_returnFunction != (byte)_operationType)
                {
                    throw new ArgumentException(System.String.Format(System.Globalization.CultureInfo.InvariantCulture, "Reply function from radio is invalid: {0}", _returnFunction));
                }
            }
        }


        /// <summary>
        /// Builds Command Message (Based on our No payload, Opcode + Action (the operation type), we are starting with message Length.
        /// </summary>
        /// <param name="buffer">Buffer to fill with command message data.</param>
        /// <param name="offset">Zero based offset in the buffer.</param>
        /// <returns>Message length</returns>
        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            // The request is the opcode plus a single action byte holding the operation type.
            return ConstructBytes(buffer, offset, Opcode, (byte)_operationType);
        }
    }
}
