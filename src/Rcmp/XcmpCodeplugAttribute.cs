/*
 * Reads or writes a codeplug attribute using typed enums for the operation and attribute. The
 * request always carries a length byte and the data if there is any. The reply is parsed by hand:
 * operation, attribute, length, then the data, kept only if it fits in the reply. The typed
 * accessors check the attribute type and an exact data length before decoding, and throw
 * otherwise.
 */
using System;

namespace Pritatro.Common.Communication.Rcmp
{
    public class XcmpCodeplugAttribute : RcmpBaseMessage
    {
        private CodeplugAttributeOperation operation;
        private CodeplugAttributeType attribute;
        private byte[] attributeData;

        #region Message attributes

        public uint TotalAllowableMemory
        {
            get
            {
                // Valid only for this attribute with exactly 4 data bytes. Anything else throws
                // InvalidOperationException.
                if (this.attribute == CodeplugAttributeType.TotalAllowableMemory && attributeData != null && attributeData.Length == 4)
                {
                    return RcmpCommon.DecodeBytesToUInt32(attributeData, 0);
                }
                throw new InvalidOperationException();
            }
        }

        private uint CurrentMemoryUsed
        {
            get
            {
                // Unlike the public accessors, the private ones throw GeneralException on
                // mismatch.
                if (this.attribute == CodeplugAttributeType.CurrentMemoryUsed && attributeData != null && attributeData.Length == 4)
                {
                    return RcmpCommon.DecodeBytesToUInt32(attributeData, 0);
                }
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.InvalidParameters);
             }
        }

        private ushort OEMManufacturerID
        {
            get
            {
                if (this.attribute == CodeplugAttributeType.OEMManufacturerID && attributeData != null && attributeData.Length == 2)
                {
                    return RcmpCommon.DecodeBytesToUInt16(attributeData, 0);
                }
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.InvalidParameters);
            }
        }

        public byte RegionalInformation
        {
            get
            {
                if (this.attribute == CodeplugAttributeType.RegionalInformation && attributeData != null && attributeData.Length == 1)
                {
                    return this.attributeData[0];
                }
                throw new InvalidOperationException();
            }
        }

        public byte SecurityCapability
        {
            get
            {
                // The security capability is the single byte of the CertificateSupportedID
                // attribute.
                if (this.attribute == CodeplugAttributeType.CertificateSupportedID && attributeData != null && attributeData.Length == 1)
                {
                    return this.attributeData[0];
                }
                throw new InvalidOperationException();
            }
        }

        public byte[] AttributeData 
        {
            get
            {
                // Returns the internal array itself, which may be null.
                return attributeData;
            }
        }
        #endregion

        public XcmpCodeplugAttribute(CodeplugAttributeOperation operationType, CodeplugAttributeType attrType, byte[] attrData=null)
        {
            Opcode = (ushort)(RcmpOpcode.RCMP_XCMP_CP_ATTRIBUTE);
            this.operation = operationType;
            this.attribute = attrType;
            // The array is stored by reference. With the default null, the request is sent with a
            // zero length and no data.
            this.attributeData = attrData;
        }

        #region RcmpBaseMessage Members

        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            if (attributeData == null)
                return RcmpCommon.ConstructBytes(buffer, offset, Opcode, (byte)operation, (byte)attribute, (byte)0);
            else
                return RcmpCommon.ConstructBytes(buffer, offset, Opcode, (byte)operation, (byte)attribute, (byte)attributeData.Length, attributeData);
        }

        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ushort replyOpcode = (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag);

            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, replyOpcode);
            // end is the smaller of the declared reply end and the buffer end. Offset 0, length 40
            // and a 32-byte buffer give 32.
            int end = Math.Min(offset + length, replyBuffer.Length);
            offset += RcmpCommon.RcmpBasicReplyHeaderSize;

            if (ReplyResult == RcmpReplyResult.Success)
            {
                // The three leading bytes are read without a bounds check. Only the data block is
                // checked against end.
                operation = (CodeplugAttributeOperation)replyBuffer[offset];
                offset += 1;
                attribute = (CodeplugAttributeType)replyBuffer[offset];
                offset += 1;
                byte dataLength = replyBuffer[offset];
                offset += 1;
                // Data that would run past end is dropped. Data starting at index 6 with
                // dataLength 4 needs end to be at least 10.
                if (offset + dataLength > end)
                {
                    this.attributeData = null;
                    return;
                }
                this.attributeData = new byte[dataLength];
                Buffer.BlockCopy(replyBuffer, offset, this.attributeData, 0, this.attributeData.Length);
            }
        }

        #endregion
    }
}
