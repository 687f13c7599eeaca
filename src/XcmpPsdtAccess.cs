namespace Pritatro.Common.Communication
{
    using System;
    using Pritatro.Common.Communication.Utility;
    using System.Text;

    /// <summary>
    /// Implementation of RCMP message to request PSDT sections.
    /// </summary>
    public class XcmpPsdtAccess : RcmpBaseMessage
    {
        private PsdtAccessAction m_Action;
        private readonly byte [] m_psdtSrcSectionId;
        private readonly byte[] m_psdtTgtSectionId;
        private uint m_psdtAddress;
        private const uint getStartAddr = 0x01;
        private const uint getEndAddr = 0x02;
        private const int MaxPSDTIDLength = 4;

        /// <summary>
        /// CTor.
        /// </summary>
        /// <param name="action"></param>
        public XcmpPsdtAccess(PsdtAccessAction action)
        {
            Opcode = 0x010b;
            m_Action = action;
        }

        /// <summary>
        /// CTor.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="psdtSrcSectionId"></param>
        /// <param name="psdtTgtSectionId"></param>
        public XcmpPsdtAccess(PsdtAccessAction action, string psdtSrcSectionId, string psdtTgtSectionId)
            : this(action)
        {
            // Section ids are ASCII-encoded and may not exceed four bytes each; longer ids throw
            // below.
            m_psdtSrcSectionId = Encoding.ASCII.GetBytes(psdtSrcSectionId);
            m_psdtTgtSectionId = Encoding.ASCII.GetBytes(psdtTgtSectionId);

            if (m_psdtSrcSectionId.Length > MaxPSDTIDLength || m_psdtTgtSectionId.Length > MaxPSDTIDLength)
            {
                throw new ArgumentException("PSDT is longer than " + MaxPSDTIDLength + " bytes");
            }
        }

        /// <summary>
        /// Gets psdt address.
        /// </summary>
        public uint PsdtAddress
        {
            get { return m_psdtAddress; }
        }

        /// <summary>
        /// Builds Command Message
        /// </summary>
        /// <param name="buffer">Buffer to fill with command message data.</param>
        /// <param name="offset">Zero based offset in the buffer.</param>
        /// <returns>Message length</returns>
        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            // Source and target ids are written as given, so an id shorter than four bytes yields
            // a shorter request.
            return ConstructBytes(buffer, offset, Opcode, (byte)m_Action,
                                  m_psdtSrcSectionId, m_psdtTgtSectionId);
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

            // The payload is read only on a zero result; on any other result the address keeps its
            // previous value.
            if ((byte)ReplyResult == (byte)0)
            {
                Object[] paramList = new Object[9];
                paramList[0] = byteObj;
                paramList[1] = byteObj;
                paramList[2] = byteObj;
                paramList[3] = byteObj;
                paramList[4] = byteObj;
                paramList[5] = byteObj;
                paramList[6] = byteObj;
                paramList[7] = byteObj;
                paramList[8] = byteObj;

                DecodeBytes(replyBuffer, offset + RcmpBasicReplyHeaderSize, length - RcmpBasicReplyHeaderSize, paramList);

                // The reply echoes the action followed by the four-byte source id and four-byte
                // target id, one byte per field.
                m_Action = (PsdtAccessAction)(byte)paramList[0];
                for (int i = 0; m_psdtSrcSectionId != null && i < m_psdtSrcSectionId.Length && i < MaxPSDTIDLength; i++)
                {
                    // Writes into the arrays built from the constructor strings, only as far as
                    // they reach; the action-only constructor leaves them null.
                    m_psdtSrcSectionId[i] = (byte)paramList[1 + i];
                }
                for (int i = 0; m_psdtTgtSectionId != null && i < m_psdtTgtSectionId.Length && i < MaxPSDTIDLength; i++)
                {
                    m_psdtTgtSectionId[i] = (byte)paramList[1 + MaxPSDTIDLength + i];
                }

                if (m_Action == PsdtAccessAction.GetStartAddress || m_Action == PsdtAccessAction.GetEndAddress)
                {
                    // The address follows the header, the action byte and the two four-byte ids.
                    int DataFieldSize = RcmpBasicReplyHeaderSize + 1 + 4 + 4;

                    paramList = new Object[1];
                    paramList[0] = uintObj;

                    DecodeBytes(replyBuffer, offset + DataFieldSize, length - DataFieldSize, paramList);
                    m_psdtAddress = (uint)paramList[0];
                }
            }
        }
     }
}
