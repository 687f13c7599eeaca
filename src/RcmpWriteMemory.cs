using System;

namespace Pritatro.Common.Communication
{

    /// <summary>
    /// RCMP Write Memory class.
    /// </summary>
    public class RcmpWriteMemory : RcmpBaseMessage, ISuperBundlerMessage
    {

        private ushort byteCount;

        private uint address;

        private readonly byte[] byteData;

        /// <summary>
        /// Encode address, byte count and data into bytes.
        /// </summary>
        /// <param name="buffer">byte array data</param>
        /// <param name="offset">offset</param>
        /// <returns>offset</returns>
        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            // Layout: opcode, big-endian uint address, big-endian ushort count, then the raw data.
            return RcmpCommon.ConstructBytes(buffer, offset, Opcode, address, byteCount, byteData);
        }

        /// <summary>
        /// Decode RCMP response message into address and byte count.
        /// </summary>
        /// <param name="replyBuffer">reply buffer</param>
        /// <param name="offset">offset</param>
        /// <param name="length">length</param>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
            // As in erase flash, the fields are decoded from any reply longer than the header,
            // whatever the result.
            if (length > RcmpCommon.RcmpBasicReplyHeaderSize)
            {
                object[] replyArgs = new object[] { RcmpCommon.uintObj,
                                                    RcmpCommon.ushortObj
                    };
                RcmpCommon.DecodeBytes(replyBuffer, offset + RcmpCommon.RcmpBasicReplyHeaderSize, length - RcmpCommon.RcmpBasicReplyHeaderSize, replyArgs);

                address = (uint)replyArgs[0];
                byteCount = (ushort)replyArgs[1];
            }
        }

        /// <summary>
        /// Return the maximum size of a message
        /// </summary>
        public int MaxMessageSize
        {
            // 2 + 4 + 2 = 8 header bytes. The data bytes are not counted here.
            get { return 9; }
        }

        /// <summary>
        /// Write data sized as byte size to address.
        /// If length of the byte data is not equal to the byte size,
        /// throws ArgumentNullException or ArgumentOutOfRangeException
        /// </summary>
        /// <param name="address">the memory address to start writing to</param>
        /// <param name="byteCount">the length of data to be sent</param>
        /// <param name="byteData">the data to be sent sized as length</param>
        public RcmpWriteMemory(uint address, ushort byteCount, byte[] byteData)
        {
            this.Opcode = 0x0202;
            if (byteData == null)
            {
                throw new ArgumentNullException("byteData");
            }
            // The constructor guarantees that the sent count always equals the data length. Counts
            // up to 65535 fit the ushort field.
            if (byteCount != byteData.Length)
            {
                throw new ArgumentOutOfRangeException("byteCount", "data size is not equal to byteCount");
            }
            this.address = address;
            this.byteCount = byteCount;
            this.byteData = byteData;
        }

        /// <summary>
        /// Gets the destination address of the write operation
        /// </summary>
        private uint Address
        {
            get { return address; }
        }

        /// <summary>
        /// Gets the number of bytes to write from the provided data
        /// </summary>
        private ushort ByteCount
        {
            get { return byteCount; }
        }
    }
}
