namespace Pritatro.Common.Communication.Rcmp
{
    using System;
    using Pritatro.Common.Communication.Utility;

    /// <summary>
    /// Implementation of RCMP message that supports Nand MTU data transfer
    /// between the Client PC and the Radio
    /// </summary>
    public class XcmpNandAccess : RcmpBaseMessage
    {
        /// <summary>
        /// Flag that indicates the type of file data transfer
        /// </summary>
        public enum TransferType : byte
        {
            /// <summary>
            /// Read data from Nand
            /// </summary>
            Read = 0,

            /// <summary>
            /// Write data to Nand
            /// </summary>
            Write = 1,

            /// <summary>
            /// Erase Nand
            /// </summary>
            Erase = 2,

            /// <summary>
            /// format Nand
            /// </summary>
            Format = 3
        }

        private ushort m_partID = 0;
        private uint m_optflg = 0;
        private uint m_startID = 0;
        private uint m_endID = 0;
        private byte m_xferType = 0;

        /// <summary>
        /// CTor
        /// </summary>
        /// <param name="TransferType">TransferType: DATA_NAND_READ = 0x00, DATA_NAND_WRITE = 0x01, DATA_NAND_ERASE = 0x02, </param>
        /// <param name="PartitionID">Nand Partition ID</param>
        /// <param name="OptionFlag">Option Flag on what data to transfer</param>
        /// <param name="StartID">Start ID</param>
        /// <param name="EndID">End ID</param>
        public XcmpNandAccess(byte TransferType, ushort PartitionID, uint OptionFlag,
                                    uint StartID, uint EndID)
        {
            Opcode = 0x0443;
            m_xferType = TransferType;
            m_partID = PartitionID;
            m_optflg = OptionFlag;
            m_startID = StartID;
            m_endID = EndID;
        }

        /// <summary>
        /// Builds Command Message
        /// </summary>
        /// <param name="buffer">Buffer to fill with command message data.</param>
        /// <param name="offset">Zero based offset in the buffer.</param>
        /// <returns>Message length</returns>
        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            // Same layout as FTL access but with its own opcode; Format adds transfer type 3.
            return ConstructBytes(buffer, offset, Opcode, m_xferType, m_partID,
                                    m_optflg, m_startID, m_endID);
        }


        /// <summary>
        /// Decode reply RCMP message.
        /// </summary>
        /// <param name="replyBuffer">Buffer with reply message.</param>
        /// <param name="offset">Zero based offset in the buffer.</param>
        /// <param name="length">Length of reply message.</param>
        public override void DecodeReplyMessage(
            byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = CheckReplyHeader(replyBuffer, offset,
                (ushort)(Opcode | RcmpReplyOpcodeFlag));

            // Fixed big-endian offsets 3 to 17 need at least 15 payload bytes; otherwise the
            // request values remain.
            if (((byte)ReplyResult == (byte)0) &&
                (length >= (RcmpBasicReplyHeaderSize + 15)))
            {
                m_xferType = replyBuffer[offset + 3];
                m_partID = (ushort)((replyBuffer[offset + 4] << 8) |
                    replyBuffer[offset + 5]);
                m_optflg = (uint)((replyBuffer[offset + 6] << 24) |
                    (replyBuffer[offset + 7] << 16) |
                    (replyBuffer[offset + 8] << 8) |
                    replyBuffer[offset + 9]);
                m_startID = (uint)((replyBuffer[offset + 10] << 24) |
                    (replyBuffer[offset + 11] << 16) |
                    (replyBuffer[offset + 12] << 8) |
                    replyBuffer[offset + 13]);
                m_endID = (uint)((replyBuffer[offset + 14] << 24) |
                    (replyBuffer[offset + 15] << 16) |
                    (replyBuffer[offset + 16] << 8) |
                    replyBuffer[offset + 17]);
            }
        }
    }
}
