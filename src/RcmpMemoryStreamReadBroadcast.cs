using System;
using System.Globalization;
using System.Text;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// RCMP MemoryStreamRead class
    /// </summary>
    public class RcmpMemoryStreamReadBroadcast : RcmpBaseMessage
    {
        private byte[] _mDataBlock;

        private uint _mSizeOfDataBlock;

        private readonly byte[] _mFileID;

        private const int MaxFileIDLength = 4;

        /// <summary>
        /// Size of data block
        /// </summary>
        private uint SizeOfDataBlock { get { return _mSizeOfDataBlock; } }

        /// <summary>
        /// Data block from PDU
        /// </summary>
        public byte[] DataBlock { get { return _mDataBlock; } }

        /// <summary>
        /// RCMP MemoryStreamRead class
        /// </summary>
        /// <param name="fileID">File identifier</param>
        public RcmpMemoryStreamReadBroadcast(string fileID)
        {
            this.Opcode = 0x3440;
            // File IDs may be shorter than 4 ASCII bytes. Only longer ones are rejected.
            _mFileID = Encoding.ASCII.GetBytes(fileID);
            if (this._mFileID.Length > MaxFileIDLength)
            {
                // The message reports the character count, while the check uses the ASCII byte
                // count.
                throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "File ID is longer than MaxFileIDLength, {0} > {1}", fileID.Length, MaxFileIDLength));
            }
        }

        /// <summary>
        /// Not in use for RCMP functions
        /// </summary>
        /// <param name="buffer">buffer</param>
        /// <param name="offset">offset</param>
        /// <returns>offset</returns>
        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            return 0;
        }

        /// <summary>
        /// Decode RCMP response message into block size and data block.
        /// </summary>
        /// <param name="replyBuffer">reply buffer</param>
        /// <param name="offset">offset</param>
        /// <param name="length">length</param>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            // The result byte is ignored. Only the opcode match and the minimum length are
            // enforced here, and either failure throws.
            RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));

            ReplyResult = RcmpReplyResult.Success;
            if (ReplyResult == RcmpReplyResult.Success)
            {
                // A fixed 4-byte array reads exactly the file ID field. A uint size follows, then
                // the empty array marker takes the rest of the buffer as the data block.
                object[] replyArgs = new object[] { new byte[MaxFileIDLength],
                                                    RcmpCommon.uintObj,
                                                    RcmpCommon.byteArrayObj };
                // Skips the 2 opcode bytes and the result byte, so decoding starts at the file ID.
                RcmpCommon.DecodeBytes(replyBuffer, offset + RcmpCommon.RcmpBasicReplyHeaderSize, length - RcmpCommon.RcmpBasicReplyHeaderSize, replyArgs);

                _mSizeOfDataBlock = ((uint)replyArgs[1]);
                _mDataBlock = ((byte[])replyArgs[2]);
                // The declared block size must equal the number of bytes actually left in the
                // reply, or the reply counts as incomplete.
                if (this._mDataBlock.Length != this._mSizeOfDataBlock)
                {
                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.IncompleteResponse);
                }
            }
        }
    }
}
