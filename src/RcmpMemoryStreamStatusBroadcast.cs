using System;
using System.Globalization;
using System.Text;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// RCMP MemoryStreamStatus Class
    /// </summary>
    public class RcmpMemoryStreamStatusBroadcast : RcmpBaseMessage
    {
        /// <summary>
        /// This variable is used to hold progress of memory streaming
        /// </summary>
        public static readonly double FLASH_PROGRESS_PROPORTION = 0.2;

        /// <summary>
        /// Stream status
        /// </summary>
        private MemoryStreamStatus status;

        /// <summary>
        /// Progress percentage progress
        /// </summary>
        private byte progress;

        private byte[] fileID;

        private const int MaxFileIDLength = 4;

        /// <summary>
        /// Stream Status of the device
        /// </summary>
        public MemoryStreamStatus Status
        {
            get { return status; }
        }

        /// <summary>
        /// Progress of the session
        /// </summary>
        public int Progress
        {
            get { return progress; }
        }

        /// <summary>
        /// The session ID for this action
        /// </summary>
        public string FILEID
        {
            // Trailing zero bytes in a shorter ID stay in the returned string.
            get { return Encoding.ASCII.GetString(fileID); }
        }

        /// <summary>
        /// RCMP MemoryStreamStatus
        /// </summary>
        /// <param name="fID">File identifier</param>
        public RcmpMemoryStreamStatusBroadcast(string fID)
        {
            this.Opcode = 0x3442;
            // This value is replaced by the file ID decoded from each reply.
            fileID = Encoding.ASCII.GetBytes(fID);
            if (this.fileID.Length > MaxFileIDLength)
            {
                throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "File ID is longer than MaxFileIDLength, {0} > {1}", this.fileID.Length, MaxFileIDLength));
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
        /// Decode RCMP response message into status and progress.
        /// </summary>
        /// <param name="replyBuffer">reply buffer</param>
        /// <param name="offset">offset</param>
        /// <param name="length">length</param>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            // The result byte is not used. The opcode check still throws on a mismatch.
            RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));

            ReplyResult = RcmpReplyResult.Success;
            if (ReplyResult == RcmpReplyResult.Success)
            {
                // Layout after the opcode: status byte, a 4-byte file ID, then a progress byte.
                // Each read that runs past the end throws BadMessageFormat.
                object[] replyArgs = new object[] { RcmpCommon.byteObj,
                                                    new byte[MaxFileIDLength],
                                                    RcmpCommon.byteObj
                    };
                RcmpCommon.DecodeBytes(replyBuffer, offset + 2, length - 2, replyArgs);

                // The cast needs MemoryStreamStatus to be byte-based. Otherwise unboxing the byte
                // throws InvalidCastException.
                status = (MemoryStreamStatus)replyArgs[0];
                fileID = (byte[])replyArgs[1];
                progress = (byte)replyArgs[2];
            }
        }
    }
}
