using System;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// RCMP ConnectivityTest class
    /// </summary>
    public class XcmpConnectivityTest : RcmpBaseMessage
    {
        private byte m_connectFunction;

        private ushort m_functionDataLength;

        private byte[] m_functionData;

        /// <summary>
        /// RCMP ConnectivityTest class.
        /// </summary>
        /// <param name="function">the function code</param>
        /// <param name="length">the length</param>
        /// <param name="data">the data</param>
        public XcmpConnectivityTest(ConnectFunction function, ushort length, byte[] data)
            : this((byte)function, length, data)
       {
       }

        /// <summary>
        /// RCMP ConnectivityTest class.
        /// </summary>
        /// <param name="function">the function code</param>
        /// <param name="length">the length</param>
        /// <param name="data">the data</param>
        private XcmpConnectivityTest(byte function, ushort length, byte[] data)
        {
            // The public constructor casts the enum to a byte and forwards the arguments here.
            this.Opcode = 0x0030;
            m_connectFunction = function;
            m_functionDataLength = length;
            m_functionData = data;
        }

        /// <summary>
        /// Connectivity function
        /// </summary>
        public byte ConnectFunction
        {
            get { return m_connectFunction; }
        }

        /// <summary>
        /// Length of the function message
        /// </summary>
        public ushort FunctionDataLength
        {
            get { return m_functionDataLength; }
        }

        /// <summary>
        /// Content of message
        /// </summary>
        public byte[] FunctionData
        {
            get { return m_functionData; }
        }

        /// <summary>
        /// Encode connectivity information into bytes.
        /// </summary>
        /// <param name="buffer">byte array data</param>
        /// <param name="offset">offset</param>
        /// <returns>offset</returns>
        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
           // Without data, the command is 5 bytes: the opcode, the function and the length. The
           // length is sent as given even when it does not match the data.
           if (m_functionData == null)
           {
               return RcmpCommon.ConstructBytes(buffer, offset, Opcode, m_connectFunction, m_functionDataLength);
           }
           else
           {
               return RcmpCommon.ConstructBytes(buffer, offset, Opcode, m_connectFunction, m_functionDataLength, m_functionData);
           }
        }

        /// <summary>
        /// Decode RCMP response message into Function and Function Data
        /// </summary>
        /// <param name="replyBuffer">reply buffer</param>
        /// <param name="offset">offset</param>
        /// <param name="length">length</param>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
             ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));

            // The check needs at least 6 bytes: the 3-byte header, the function byte and the
            // 2-byte data length.
            if ((ReplyResult == RcmpReplyResult.Success) && (length >= RcmpCommon.RcmpBasicReplyHeaderSize + 3))
            {
                m_connectFunction = replyBuffer[offset + 3];
                // The data length is read big-endian from bytes 4 and 5.
                m_functionDataLength = (ushort)((replyBuffer[offset + 5]) | (replyBuffer[offset + 4] << 8));

                if (m_functionData == null)
                {
                    m_functionData = new byte[m_functionDataLength];
                }

                // Data is copied only when the reply holds the full declared length after the 6
                // header bytes. Otherwise the previous contents are kept.
                if (m_functionData != null && (length - 6) >= m_functionDataLength)
                {
                    // The array is reallocated when the declared length differs, so its Length
                    // always matches m_functionDataLength after a copy.
                    if (m_functionData.Length != m_functionDataLength)
                    {
                        m_functionData = new byte[m_functionDataLength];
                    }
                    Array.Clear(m_functionData, 0, m_functionData.Length);
                    Array.Copy(replyBuffer, offset + 6, m_functionData, 0, m_functionDataLength);
                }
            }
        }
    }
}
