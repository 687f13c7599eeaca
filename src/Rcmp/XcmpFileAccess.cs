/*
 * Sends a file operation chosen by TransferType. The constructor stores the parameters and appends
 * a NUL terminator to the path. BuildCommandMessage encodes the path as UTF-8 and sends its byte
 * length in place of the PathLength argument. A successful reply of sufficient length overwrites
 * the fields from big-endian values at fixed positions. The path is replaced only when it fits
 * both the declared length and the buffer.
 */
using System.Text;

namespace Pritatro.Common.Communication.Rcmp
{
    public class XcmpFileAccess : RcmpBaseMessage
    {
        /// <summary>
        /// The values run from 0 to 7 in declaration order.
        /// </summary>
        public enum TransferType : byte
        {
            Read = 0,
            Write,
            Erase,
            ReadFileList,
            ReadFileLength,
            CreateFile,
            GetFileCRC,
            GetFreeSpace
        }

        /// <summary>
        /// Option flags of a write: FILE_ACCESS_CREATE_WRITE creates the file when it does not
        /// exist yet.
        /// </summary>
        public enum CreateWriteOptionFlag : uint
        {
            FILE_ACCESS_CREATE_WRITE = 0x00000001
        }

        private byte m_xferType;
        private ushort m_partID;
        private uint m_optflg;
        private uint m_fileSz;
        private uint m_fileOffset;
        private ushort m_pathLen;
        private StringBuilder m_pathName;

        private string PathName
        {
            get { return m_pathName.ToString(); }
            set { m_pathName = new StringBuilder(value); }
        }
        public uint FileSize { get { return m_fileSz; } }
        private uint PathLength { get { return m_pathLen; } }

        public XcmpFileAccess(ushort PartitionID, byte TransferType, uint OptionFlag,
                        uint FileOffset, uint FileSize, ushort PathLength, string Path)
        {
            Opcode = (ushort)(RcmpOpcode.XCMP_FILE_COMMUNICATIONS);
            m_xferType = TransferType;
            m_partID = PartitionID;
            m_optflg = OptionFlag;
            m_fileSz = FileSize;
            m_fileOffset = FileOffset;
            m_pathLen = PathLength;
            m_pathName = new StringBuilder(Path);
            // The path goes out NUL-terminated. The incremented m_pathLen is replaced during the
            // build.
            m_pathName.Append('\0');
            m_pathLen++;

        }
        
        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            byte[] tempArray = Encoding.UTF8.GetBytes(m_pathName.ToString());

            // The length counts UTF-8 bytes including the NUL, so "a/é" gives 5.
            m_pathLen = (ushort)tempArray.Length;

            return RcmpCommon.ConstructBytes(buffer, offset, Opcode, m_xferType, m_partID,
                m_optflg, m_fileSz, m_fileOffset, m_pathLen, tempArray);
        }

        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
            if (ReplyResult == RcmpReplyResult.Success)
            {
                // The fixed fields need at least 17 bytes after the header.
                if (length >= RcmpCommon.RcmpBasicReplyHeaderSize + 17)
                {
                    m_xferType = replyBuffer[offset + 3];
                    // Big-endian, high byte first: 0x00 0x05 gives 5.
                    m_partID = (ushort)((replyBuffer[offset + 5] | (replyBuffer[offset + 4] << 8)));
                    m_optflg = (uint)(replyBuffer[offset + 9] | replyBuffer[offset + 8] << 8 | replyBuffer[offset + 7] << 16 | replyBuffer[offset + 6] << 24);
                    m_fileSz = (uint)(replyBuffer[offset + 13] | replyBuffer[offset + 12] << 8 | replyBuffer[offset + 11] << 16 | replyBuffer[offset + 10] << 24);
                    m_fileOffset = (uint)(replyBuffer[offset + 17] | replyBuffer[offset + 16] << 8 | replyBuffer[offset + 15] << 16 | replyBuffer[offset + 14] << 24);
                    m_pathLen = (ushort)(replyBuffer[offset + 19] | replyBuffer[offset + 18] << 8);
                    // If the path does not fit, the previous path is kept.
                    if (20 + m_pathLen <= length && offset + 20 + m_pathLen <= replyBuffer.Length)
                    {
                        m_pathName = new StringBuilder(System.Text.Encoding.UTF8.GetString(replyBuffer, offset + 20, m_pathLen));
                    }
                }
            }
        }
    }
}
