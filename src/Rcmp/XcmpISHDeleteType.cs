/*
 * Deletes the ISH items whose types fall in a start-to-end range within one partition. The request
 * carries the partition, start type and end type. Any reply longer than the header has those three
 * values read back into the fields, whatever ReplyResult says.
 */
namespace Pritatro.Common.Communication.Rcmp
{
    public class XcmpISHDeleteType : RcmpBaseMessage 
    {
        private byte m_Partition;

        private byte Partition
        {
            get
            {
                return m_Partition;
            }
        }
        private ushort m_StartType;

        private ushort StartType
        {
            get
            {
                return m_StartType;
            }
        }

        private ushort m_EndType;

        private ushort EndType
        {
            get
            {
                return m_EndType;
            }
        }

        public XcmpISHDeleteType(byte partition, ushort startType, ushort endType)
        {
            Opcode = (ushort)(RcmpOpcode.ISH | RcmpOpcode.ISH_DELETE_TYPE_SUBCODE);

            this.m_Partition = partition;
            this.m_StartType = startType;
            this.m_EndType = endType;
        }

        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            return RcmpCommon.ConstructBytes(buffer, offset,
                Opcode, m_Partition, m_StartType, m_EndType);
        }

        /// <summary>
        /// Decode RCMP reply message.
        /// </summary>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
            
            if (length > RcmpCommon.RcmpBasicReplyHeaderSize)
            {
                // Only the first three slots carry type templates, and only those are copied into
                // fields.
                object[] ret = new object[] { RcmpCommon.byteObj, RcmpCommon.ushortObj, RcmpCommon.ushortObj, null, null, null };
                RcmpCommon.DecodeBytes(replyBuffer, offset + RcmpCommon.RcmpBasicReplyHeaderSize, length - RcmpCommon.RcmpBasicReplyHeaderSize, ret);

                m_Partition = (byte)ret[0];
                m_StartType = (ushort)ret[1];
                m_EndType = (ushort)ret[2];
            }
        }

    }
}
