namespace Pritatro.Common.Communication
{
    using System;
    using Pritatro.Common.Communication.Utility;

    /// <summary>
    /// Implementation of RCMP message that transfers data from non-volatile one
    /// data type to other
    /// </summary>
    public class XcmpTransferData : RcmpBaseMessage
    {
        /// <summary>
        /// List of supported Transfer Data types
        /// </summary>
        public enum DataType : byte
        {
            /// <summary>
            /// None type
            /// </summary> 
            None = 0x0,

            /// <summary>
            /// Nand.
            /// </summary>
            Nand = 0x1,

            /// <summary>
            /// FTL Description <see cref="Rcmp.XcmpFtlAccess"/>.
            /// </summary> 
            FTL = 0x2,

            /// <summary>
            /// File type
            /// </summary> 
            File = 0x3,

            /// <summary>
            /// Const Description <see cref="XcmpConstAccess"/>.
            /// </summary>
            Fxp = 0x4,

            /// <summary>
            /// File compressed in gzip format
            /// </summary> 
            CompressFile = 0x5,

            // Other spellings used by the callers
            Ftl = FTL,
            CompressedFile = CompressFile,
        };

        private byte m_dataType;
        private ushort m_SeqNum;
        private ushort m_xferDataLength;
        private byte[] m_xferData;

        /// <summary>
        /// Buffer - ref to input data
        /// (length must be > than m_xferDataLength)
        /// </summary>
        public byte[] Data
        {
            get
            {
                return m_xferData;
            }

            private set
            {
                m_xferData = value;
            }
        }

        /// <summary>
        /// Data Length
        /// </summary>
        public ushort Length
        {
            get
            {
                return m_xferDataLength;
            }

            private set
            {
                m_xferDataLength = value;
            }
        }

        /// <summary>
        /// Sequence number for correlating replies. Similar to the mailbox id
        /// used to route messages to tester clients.
        /// </summary>
        private ushort SeqNum
        {
            get
            {
                return m_SeqNum;
            }

            set
            {
                m_SeqNum = value;
            }
        }

        /// <summary>
        /// CTor
        /// </summary>
        /// <param name="Sequence"></param>
        /// <param name="Type"></param>
        /// <param name="Length"></param>
        /// <param name="Data"></param>
        public XcmpTransferData(ushort Sequence, byte Type, ushort Length, byte [] Data)
        {
            Opcode = 0x0446;
            m_SeqNum = Sequence;
            m_dataType = Type;
            m_xferDataLength = Length;
            m_xferData = Data;
        }

        /// <summary>
        /// Gets request header length
        /// </summary> 
        public static int RequestHeaderLength
        {
            get
            {
                // Request header is 7 bytes: 2 opcode, 1 type, 2 sequence, 2 length.
                return 2 /*opcode*/ + 1 /*Data type*/
                    + 2 /*seq num*/ + 2 /*Data length*/;
            }
        }

        /// <summary>
        /// Gets reply header length
        /// </summary> 
        public static int ReplyHeaderLength
        {
            get
            {
                // Reply header is 8 bytes, one more than the request for the result byte.
                return 2 /*opcode*/ + 1 /*result*/ + 1 /*Data type*/
                    + 2 /*seq num*/ + 2 /*Data length*/;
            }
        }

        /// <summary>
        /// Builds Command Message
        /// </summary>
        /// <param name="buffer">Buffer to fill with command message data.</param>
        /// <param name="offset">Zero based offset in the buffer.</param>
        /// <returns>Message length</returns>
        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            // With no data buffer only the header is sent, which serves as a read request naming
            // the length wanted.
            if (m_xferData == null)
            {
                return ConstructBytes(buffer, offset,
                    Opcode, m_dataType,
                    m_SeqNum, m_xferDataLength);
            }
            else
            {
                return ConstructBytes(buffer, offset,
                    Opcode, m_dataType,
                    m_SeqNum, m_xferDataLength,
                    m_xferData);
            }
        }


        /// <summary>
        /// Decode Reply Message.
        /// </summary>
        /// <param name="replyBuffer">Buffer with reply message.</param>
        /// <param name="offset">Zero based offset in the buffer.</param>
        /// <param name="length">Length of reply message.</param>
        public override void DecodeReplyMessage(
            byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = CheckReplyHeader(
                replyBuffer, offset, (ushort)(Opcode | RcmpReplyOpcodeFlag));

            // TransferComplete is accepted as well as success, so the last chunk is still decoded.
            if (((byte)ReplyResult == (byte)0) ||
                (ReplyResult == RcmpReplyResult.TransferComplete))
            {
                // Header fields are read straight from fixed offsets, big-endian, rather than
                // through DecodeBytes.
                if (length >= (RcmpBasicReplyHeaderSize + 4))
                {
                    m_dataType = replyBuffer[offset + 3];
                    m_SeqNum = (ushort)((replyBuffer[offset + 4] << 8) |
                        replyBuffer[offset + 5]);
                    m_xferDataLength = (ushort)((replyBuffer[offset + 6] << 8) |
                        replyBuffer[offset + 7]);

                    if (m_xferData == null)
                    {
                        m_xferData = new byte[m_xferDataLength];
                    }

                    // Data is copied only when the reply holds the whole announced length; a short
                    // reply leaves the buffer untouched.
                    if (length - ReplyHeaderLength  >= m_xferDataLength)
                    {
                        // A buffer reused from a previous call is replaced when smaller than the
                        // reply payload.
                        if (m_xferData.Length < (length - ReplyHeaderLength))
                        {
                            m_xferData = new byte[m_xferDataLength];
                        }

                        // Clearing first leaves no stale bytes past the copied length in a larger
                        // reused buffer.
                        Array.Clear(m_xferData, 0, m_xferData.Length);
                        Array.Copy(replyBuffer, offset + ReplyHeaderLength,
                                   m_xferData, 0, m_xferDataLength);
                    }
                }
            }
        }
    }
}
