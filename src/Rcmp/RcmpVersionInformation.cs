/*
 * Sends a VERSION request that carries one type byte and keeps the reply payload as raw bytes. The
 * base decode also stores the payload as an ASCII string. The typed accessors read the raw bytes
 * only when the requested type matches, and otherwise they throw. Because m_rawReply is filled
 * only by a successful DecodeReplyMessage, the accessors are meaningful only after one. The two
 * subclasses replace decoding: they read the first two payload bytes as a ushort, one
 * little-endian and one big-endian.
 */
using System;
using System.Linq;
using System.Text;

namespace Pritatro.Common.Communication.Rcmp
{
    public class RcmpVersionInformation : RcmpBaseMessage
    {
        /// <summary>
        /// ASCII text of the reply payload. It stays null until a successful decode.
        /// </summary>
        protected string c;
        /// <summary>
        /// Raw data of version information
        /// </summary>
        protected byte[] m_rawReply;
        /// <summary>
        /// The one request byte. It also decides which accessors may be used.
        /// </summary>
        private readonly byte m_Type;

        /// <summary>
        /// Constructor
        /// </summary>
        public RcmpVersionInformation(VersionInfoType type) : this((byte)type)
        {
        }

        /// <summary>
        /// The public constructor casts the enum to a byte and forwards it here.
        /// </summary>
        private RcmpVersionInformation(byte type)
        {
            Opcode = (ushort) RcmpOpcode.VERSION;
            m_Type = type;
        }

        /// <summary>
        /// Get the version information
        /// </summary>
        public string VersionInformation
        {
            get
            {
                return c;
            }
        }

        private byte Type
        {
            get
            {
                return m_Type;
            }
        }

        public FlashSizeType FlashSizeType
        {
            get
            {
                if (m_Type == (byte)VersionInfoType.RCMP_GET_CODE_PLUG_SIZE)
                {
                    // The flash size is the first payload byte cast to the enum.
                    return (FlashSizeType)m_rawReply[0];
                }
                throw new NotSupportedException();
            }
        }

        public string FPGAVersionInformation
        {
            get
            {
                // This range test depends on the numeric order of the enum values between these
                // two members.
                if (m_Type >= (byte)VersionInfoType.RCMP_CHANNEL_BOARD_FPGA_VERSION &&
                    m_Type <= (byte)VersionInfoType.RCMP_GPS_BOARD_APPLICATION_FPGA_VERSION)
                {
                    // Skips the first 8 payload bytes and renders the rest as hex without dashes.
                    // For example, bytes 0x0A 0x1B give "0A-1B", which becomes "0A1B".
                    return string.Join(string.Empty, (BitConverter.ToString(m_rawReply, 8).Split(new[] { '-' })));
                }
                throw new InvalidOperationException();
            }
        }

        public bool IsDspCapabilityEnabled
        {
            get
            {
                if (m_Type == (byte)VersionInfoType.RCMP_COMPANDER_BOARD_FPGA_VERSION)
                {
                    // The capability is bit 0 of the first payload byte.
                    if ((m_rawReply[0] & 0x01) == 0x01)
                        return true;
                    return false;
                }
                throw new InvalidOperationException();
            }
        }

        public bool IsDtpCapabilityEnabled()
        {
            if (m_Type == (byte)VersionInfoType.RCMP_RADIO_DISPLAY_CAPABILITY_INDICATION)
            {
                if ((m_rawReply[0] & 0x01) == 0x01)
                    return true;
                return false;
            }
            // Unlike the property accessors, this method throws GeneralException on a type
            // mismatch.
            throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.InvalidParameters);            
        }

        #region RcmpBaseMessage Member

        /// <summary>
        /// Build (VERSION) command message 
        /// </summary>
        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            // The request is the opcode followed by the single type byte.
            return RcmpCommon.ConstructBytes(buffer, offset, Opcode, m_Type);
        }

        /// <summary>
        /// Decode VERSION reply message
        /// </summary>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {

            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
            if (ReplyResult == RcmpReplyResult.Success)
            {
                // length covers the whole reply, so the header size is subtracted to get the
                // payload size.
                m_rawReply = new byte[length - RcmpCommon.RcmpBasicReplyHeaderSize];
                Buffer.BlockCopy(replyBuffer, offset + RcmpCommon.RcmpBasicReplyHeaderSize, m_rawReply, 0, m_rawReply.Length);
                // ASCII decoding turns bytes above 0x7F into '?'.
                c = System.Text.ASCIIEncoding.ASCII.GetString(m_rawReply);
            }
        }

        #endregion
    }
    /// <summary>
    /// Declares its own ushort VersionInformation, which hides the base string property. Its decode
    /// never sets the string, so that stays null.
    /// </summary>
    public class RcmpHexVersionInformation : RcmpVersionInformation
    {
        protected ushort m_VersionInformation;

        /// <summary>
        /// Constructor
        /// </summary>
        public RcmpHexVersionInformation(VersionInfoType type) : base(type)
        {
        }

        /// <summary>
        /// Get the version information
        /// </summary>
        public ushort VersionInformation
        {
            get
            {
                return m_VersionInformation;
            }
        }

        /// <summary>
        /// Decode VERSION reply message
        /// </summary>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
            if (ReplyResult == RcmpReplyResult.Success)
            {
                //decode m_rawReply
                m_rawReply = replyBuffer.Skip(offset + RcmpCommon.RcmpBasicReplyHeaderSize)
                   .Take(length - RcmpCommon.RcmpBasicReplyHeaderSize)
                   .ToArray();
                                
                // Reads the payload as little-endian, reversing it only on a big-endian host.
                // Payload 0x34 0x12 gives 0x1234. A payload shorter than two bytes makes ToUInt16
                // throw.
                this.m_VersionInformation = BitConverter.ToUInt16(BitConverter.IsLittleEndian ? m_rawReply : Enumerable.Reverse(m_rawReply).ToArray(), 0);
            }
        }
    }

    public class RcmpBigEndianHexVersionInformation : RcmpVersionInformation
    {
        protected ushort m_VersionInformation;

        /// <summary>
        /// Constructor
        /// </summary>
        public RcmpBigEndianHexVersionInformation(VersionInfoType type)
            : base(type)
        {
        }

        /// <summary>
        /// Get the version information
        /// </summary>
        public ushort VersionInformation
        {
            get
            {
                return m_VersionInformation;
            }
        }

        /// <summary>
        /// Decode VERSION reply message
        /// </summary>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
            if (ReplyResult == RcmpReplyResult.Success)
            {
                //decode m_rawReply
                m_rawReply = replyBuffer.Skip(offset + RcmpCommon.RcmpBasicReplyHeaderSize)
                   .Take(length - RcmpCommon.RcmpBasicReplyHeaderSize)
                   .ToArray();

                // Reads the payload as big-endian by reversing it on a little-endian host. A
                // two-byte payload 0x12 0x34 gives 0x1234.
                this.m_VersionInformation = BitConverter.ToUInt16(BitConverter.IsLittleEndian ? Enumerable.Reverse(m_rawReply).ToArray() : m_rawReply, 0);
            }
        }
    }
}
