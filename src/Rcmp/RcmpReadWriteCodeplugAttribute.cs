/*
 * Builds and decodes a codeplug attribute read or write request. The constructor stores the
 * operation, the attribute type and a private copy of the data, with the data's length as one
 * byte. BuildCommandMessage checks that a read carries no data and a write does. It then writes
 * the opcode, operation, type, length and any data. A successful reply overwrites all four fields,
 * so a later build sends the values from the reply.
 */
using System;

namespace Pritatro.Common.Communication.Rcmp
{
    public class RcmpReadWriteCodeplugAttribute : RcmpBaseMessage
    {
        private byte m_Operation;
        private byte m_AttributeType;
        private byte m_AttributeLength;
        private byte[] m_AttributeData;

        public RcmpReadWriteCodeplugAttribute(byte operation, byte attribute, byte[] attributeData)
        {
            Opcode = (ushort)RcmpOpcode.RCMP_XCMP_CP_ATTRIBUTE;

            m_Operation = operation;
            m_AttributeType = attribute;
            m_AttributeLength = 0;
            if (attributeData != null)
            {
                // The length field is a single byte, and the cast keeps only the low 8 bits of the
                // array length.
                m_AttributeLength = (byte)attributeData.Length;
                m_AttributeData = new byte[attributeData.Length];
                // The data is copied, so later changes to the caller's array do not alter the
                // message.
                attributeData.CopyTo(m_AttributeData, 0);
            }
        }

        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            // Operation values other than read and write pass through both checks.
            if (m_Operation == (byte)CodeplugAttributeOperation.ReadOperation)
            {
                if (m_AttributeData != null)
                {
                    throw new ArgumentException("Argument for cp attribute is not null for Read Operations");
                }

            }
            else if (m_Operation == (byte)CodeplugAttributeOperation.WriteOperation)
            {
                if (m_AttributeData == null)
                {
                    throw new ArgumentException("Argument for cp attribute is null for Write Operations");
                }
            }

            // With no data the length byte stays 0 and the message ends after it.
            if (m_AttributeData == null)
            {
            return RcmpCommon.ConstructBytes(buffer, offset, Opcode,
                m_Operation, m_AttributeType, m_AttributeLength);
            }
            else
            {
                return RcmpCommon.ConstructBytes(buffer, offset, Opcode,
                    m_Operation, m_AttributeType, m_AttributeLength, m_AttributeData);
            }
        }

        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
            
            if (ReplyResult == RcmpReplyResult.Success)
            {
                // Type template for the reply: three single bytes (operation, type, length)
                // followed by a variable byte array.
                object[] result = new object[] { RcmpCommon.byteObj, RcmpCommon.byteObj, RcmpCommon.byteObj, RcmpCommon.byteArrayObj };
                RcmpCommon.DecodeBytes(replyBuffer, offset + RcmpCommon.RcmpBasicReplyHeaderSize, length - RcmpCommon.RcmpBasicReplyHeaderSize, result);

                // These assignments replace the request fields, so the object then describes the
                // reply.
                m_Operation = (byte)result[0];
                m_AttributeType = (byte)result[1];
                m_AttributeLength = (byte)result[2];
                m_AttributeData = (byte[])result[3];
            }           
        }
    }
}
