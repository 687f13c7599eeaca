namespace Pritatro.Common.Communication
{
     /// <summary>
    /// RCMP Erase Flash class
    /// </summary>
    public class RcmpEraseFlash : RcmpBaseMessage, ISuperBundlerMessage
    {
        private uint endAddress;

        private uint startAddress;

        /// <summary>
        /// Encode start and end address into bytes.
        /// </summary>
        /// <param name="buffer">byte array data</param>
        /// <param name="offset">offset</param>
        /// <returns>offset</returns>
        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            // Both addresses are written big-endian, start first.
            return RcmpCommon.ConstructBytes(buffer, offset, Opcode, startAddress, endAddress);
        }

        /// <summary>
        /// Decode RCMP response message into start and end address.
        /// </summary>
        /// <param name="replyBuffer">reply buffer</param>
        /// <param name="offset">offset</param>
        /// <param name="length">length</param>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
            // Addresses are read only when the reply has bytes past the header, and this happens
            // even when the result is not Success.
            if (length > RcmpCommon.RcmpBasicReplyHeaderSize)
            {
                object[] replyArgs = new object[] { RcmpCommon.uintObj,
                                                    RcmpCommon.uintObj
                    };
                RcmpCommon.DecodeBytes(replyBuffer, offset + RcmpCommon.RcmpBasicReplyHeaderSize, length - RcmpCommon.RcmpBasicReplyHeaderSize, replyArgs);

                startAddress = (uint)replyArgs[0];
                endAddress = (uint)replyArgs[1];
            }
        }

        /// <summary>
        /// Return the maximum size of a message
        /// </summary>
        public int MaxMessageSize
        {
            // 2-byte opcode + two 4-byte addresses = 10 bytes encoded.
            get { return 11; }
        }

        /// <summary>
        /// RCMP EraseFlash class
        /// </summary>
        /// <param name="startAddress">start address of the memory to be erased</param>
        /// <param name="endAddress">end address of the memory block to be erased</param>
        public RcmpEraseFlash(uint startAddress, uint endAddress)
        {
            this.Opcode = 0x0203;
            this.startAddress = startAddress;
            this.endAddress = endAddress;
        }

        /// <summary>
        /// Gets the end address
        /// </summary>
        private uint EndAddress
        {
            get { return endAddress; }
        }

        /// <summary>
        /// Gets the start address
        /// </summary>
        private uint StartAddress
        {
            get { return startAddress; }
        }
    }
}
