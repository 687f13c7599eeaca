namespace Pritatro.Common.Communication
{
    /// <summary>
    /// XCMP USB Route Control functions.
    /// </summary>
    public enum UsbRouteControlFunction : byte
    {
        SetApplicationProcessorRoute = 0x01,

        SetBasebandProcessorRoute = 0x02,

        SetPermanentUsbMuxFlagToApplicationProcessorRoute = 0x03,

        SetPermanentUsbMuxFlagToBasebandProcessorRoute = 0x04,

        SetGobRoute = 0x05,

        SetApplicationProcessorRoutePlusEdlMode = 0x11,

        SetApplicationProcessorRoutePlusFastbootMode = 0x12,

        // Other spellings used by the callers
        SetRouteToAp = SetApplicationProcessorRoute,
    }

    /// <summary>
    /// USB Route Control command.
    /// </summary>
    public class XcmpUsbRouteControl : RcmpBaseMessage
    {
        /// <summary>
        /// The Function to set in the route control command.
        /// </summary>
        private byte Function { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="function">The Function to set in the route control command.</param>
        public XcmpUsbRouteControl(UsbRouteControlFunction function)
        {
            // Opcode 0x0110; the reply is expected to carry this value with the reply flag set.
            Opcode = 0x0110;
            Function = (byte)function;
        }

        /// <summary>
        /// See Base Class Documentation.
        /// </summary>
        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            // The command is the two-byte opcode followed by the one-byte function value.
            int len = RcmpCommon.ConstructBytes(buffer, offset,
                Opcode,
                Function);
            return len;
        }

        /// <summary>
        /// See Base Class Documentation.
        /// </summary>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            // The reply opcode is the request opcode with RcmpReplyOpcodeFlag OR-ed in, and the
            // header check compares against it.
            ushort expectedOpcode = (ushort)(this.Opcode | RcmpCommon.RcmpReplyOpcodeFlag);

            // Check for early error reply.
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, expectedOpcode);

            // Note: Route Control command doesn't return extra data like an OEMData response.

            // Simple extraction of function.
            Function = replyBuffer[offset + 3];
        }
    }
}
