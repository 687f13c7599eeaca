using System;
using System.Globalization;
using System.Text;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// RCMP MemoryStreamWriteBroadcast class.
    /// </summary>
    public class RcmpMemoryStreamWriteBroadcast : RcmpBaseMessage
    {
        /// <summary>
        /// Number of data block from OMW
        /// </summary>
        private uint NumOfDataBlock { get { return _mNumOfDataBlock; } }

        /// <summary>
        /// Data block from OMW
        /// </summary>
        private byte[] DataBlock { get { return _mData; } }

        private readonly byte[] _mFileID;

        private const int MaxFileIDLength = 4;

        private readonly byte[] _mData;

        private readonly uint _mNumOfDataBlock;

        /// <summary>
        /// RCMP MemoryStreamWriteBroadcast class.
        /// </summary>
        /// <param name="fileID">File identifier</param>
        /// <param name="numOfDataBlk">Number of data block</param>
        /// <param name="dataBlk">Data block</param>
        public RcmpMemoryStreamWriteBroadcast(string fileID, uint numOfDataBlk, byte[] dataBlk)
        {
            // The high bit of this opcode is already set, and no reply is decoded for this
            // message.
            this.Opcode = 0xB441;
            _mFileID = Encoding.ASCII.GetBytes(fileID);
            if (this._mFileID.Length > MaxFileIDLength)
            {
                throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "File ID is longer than MaxFileIDLength, {0} > {1}", fileID.Length, MaxFileIDLength));
            }
            _mNumOfDataBlock = numOfDataBlk;
            _mData = dataBlk;
        }

        /// <summary>
        /// Encode data into bytes.
        /// </summary>
        /// <param name="buffer">byte array data</param>
        /// <param name="offset">offset</param>
        /// <returns>offset</returns>
        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            // The result is marked as Success as soon as the message is encoded, because no reply
            // is ever decoded.
            ReplyResult = RcmpReplyResult.Success;
            // Wire order: opcode, raw file ID bytes with no padding, the block count as a
            // big-endian uint, then the data. A null data block throws NullReferenceException in
            // ConstructBytes.
            return RcmpCommon.ConstructBytes(buffer, offset,
                                Opcode,
                                _mFileID,
                                _mNumOfDataBlock,
                                _mData
                                );
        }

        /// <summary>
        /// Not in use for RCMP functions
        /// </summary>
        /// <param name="replyBuffer">reply buffer</param>
        /// <param name="offset">offset</param>
        /// <param name="length">length</param>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
        }

    }
}
