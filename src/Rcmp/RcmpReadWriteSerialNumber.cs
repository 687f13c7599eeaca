using System;
using System.Text;

namespace Pritatro.Common.Communication.Rcmp
{
    /// <summary>
    /// Reads or writes the serial number as raw bytes. The string constructor stores it as ASCII
    /// with a terminating zero.
    /// </summary>
    public class RcmpReadWriteSerialNumber : RcmpBaseMessage, ISuperBundlerMessage
    {
        private byte[] m_SerialNumberBuffer;
        private readonly SerialNumberOperationType m_Operation;

        /// <summary>
        /// This is the limit for the string constructor, including the terminator. For example,
        /// "ABCDEFGHIJ" becomes 11 bytes and passes, while 11 characters become 12 bytes and throw.
        /// </summary>
        private const int MaxSerialNumberLength = 11; // 10 bytes + NULL character.

        public RcmpReadWriteSerialNumber(
            SerialNumberOperationType operation,
            string serialNumber
        )
        {
            Opcode = (ushort)RcmpOpcode.OP_READ_WRITE_SERIAL_NO;

            m_Operation = operation;

            if (serialNumber != null)
            {
                // Characters outside ASCII become '?' under Encoding.ASCII, so the byte count
                // always equals the character count plus one.
                m_SerialNumberBuffer = Encoding.ASCII.GetBytes(serialNumber + '\0');

                if (m_SerialNumberBuffer.Length > MaxSerialNumberLength)
                {
                    throw new ArgumentException("serialNumber is longer than " + MaxSerialNumberLength + " bytes");
                }
            }
        }

        /// <summary>
        /// The raw constructor copies the caller's array, so later changes to it do not reach the
        /// command. No length limit is applied on this path.
        /// </summary>
        public RcmpReadWriteSerialNumber(
            SerialNumberOperationType operation,
            byte[] rawSerialNumber
        )
        {
            Opcode = (ushort)RcmpOpcode.OP_READ_WRITE_SERIAL_NO;
            m_Operation = operation;

            if (rawSerialNumber != null)
            {
                m_SerialNumberBuffer = new byte[rawSerialNumber.Length];
                rawSerialNumber.CopyTo (m_SerialNumberBuffer, 0);
            }
        }
        /// <summary>
        /// This gets the serial number.
        /// </summary>
        /// <remarks>
        /// This is only valid if a result message has been returned and is successful.
        /// </remarks>
        public string SerialNumber
        {
            get
            {
                if (m_SerialNumberBuffer != null)
                {
                    // Only the first 10 bytes are encoded, which leaves out the terminator byte,
                    // and they are returned as Base64 text, not ASCII.
                    int count = MaxSerialNumberLength - 1;
                    int index = 0;
                    return Convert.ToBase64String(m_SerialNumberBuffer, index, count);
                }
                return null;
            }
        }

        /// <summary>
        /// This gets the raw serial number.
        /// </summary>
        /// <remarks>
        /// This is only valid if a result message has been returned and is successful.
        /// </remarks>
        public byte[] SerialRawBytes
        {
            get
            {
                if (m_SerialNumberBuffer == null)
                    return null;

                // A copy is returned, so callers cannot change the stored buffer.
                byte[] serialNumber = new byte[m_SerialNumberBuffer.Length];
                m_SerialNumberBuffer.CopyTo(serialNumber, 0);
                return serialNumber;
            }

        }

        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            // The operation parity decides the rule: even values count as reads and must have no
            // serial buffer, and odd values count as writes and must have one.
            if ((byte) m_Operation % 2 == 0)
            {
                if (m_SerialNumberBuffer != null) throw new ArgumentException("Argument for serial number is not null for Read Operations");
            }
            else if (m_SerialNumberBuffer == null) throw new ArgumentException("Argument for serial number is null for Write Operations");

            if (m_SerialNumberBuffer == null)
                return RcmpCommon.ConstructBytes(buffer, offset, Opcode, (byte)m_Operation);
            else
                return RcmpCommon.ConstructBytes(buffer, offset, Opcode, (byte)m_Operation, m_SerialNumberBuffer);
        }

        /// <summary>
        /// Decodes the reply message that is read from the radio into its corresponding components as defined in the 
        /// R2000 specification. After successfully decoding the reply, you should be able to set the ReplyResult to
        /// indicate if the RCMP reply from the R2000 Radio is correct or if the radio has rejected the Reply for some 
        /// reason. Please refer to the RcmpReplyResult enumeration for valid replies
        /// </summary>
        /// <param name="replyBuffer">A buffer that contains the reply received from a Radio</param>
        /// <param name="offset">An offset from which the Reply should be decoded</param>
        /// <param name="length">The length of the bytes to be decoded in the Reply Buffer./param>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            this.ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
            if (this.ReplyResult == RcmpReplyResult.Success)
            {
                object[] results = new object[] { RcmpCommon.byteArrayObj };
                RcmpCommon.DecodeBytes(replyBuffer, offset + RcmpCommon.RcmpBasicReplyHeaderSize,
                                                     length - RcmpCommon.RcmpBasicReplyHeaderSize, results);

                // On success, the decoded reply replaces any serial buffer given at construction.
                m_SerialNumberBuffer = (byte[])results[0];
            }
        }

        public int MaxMessageSize
        {
            get
            {
                // This is the header size plus 11 bytes, which covers the terminated serial
                // number.
                return RcmpCommon.RcmpBasicReplyHeaderSize + MaxSerialNumberLength;
            }
        }
    }
}
