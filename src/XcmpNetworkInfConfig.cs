using System;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// RCMP Network Information Configuration Class
    /// </summary>
    public class XcmpNetworkInfConfig : RcmpBaseMessage
    {
        /// <summary>
        /// Create an RCMP NetworkInformationConfiguration class.
        /// </summary>
        /// <param name="function">Function</param>
        /// <param name="ifIndex">Network Interface Index</param>
        /// <param name="IPAddr">IP Address</param>
        /// <param name="SubnetMask">Subnet Mask</param>
        /// <param name="GatewayIP">Gateway IP Address </param>
        public XcmpNetworkInfConfig(IPFunction function, byte ifIndex, string IPAddr, string SubnetMask, string GatewayIP)
        {
            this.Opcode = 0x0434;
            _function = function;
            _interfaceIndex = ifIndex;
            // All three strings are required. Empty values are rejected before parsing.
            if (String.IsNullOrEmpty(IPAddr)
                || String.IsNullOrEmpty(SubnetMask)
                || String.IsNullOrEmpty(GatewayIP))
            {
                throw new ArgumentException("ip is null");
            }
            _ipAddress = ConvertIPString2Int(IPAddr);
            _subNetMask = ConvertIPString2Int(SubnetMask);
            _gatewayIPAddress = ConvertIPString2Int(GatewayIP);

        }

        /// <summary>
        /// Encode function, interfaceIndex, ipAddress, subnetMask, or GatewayIP Address into bytes.
        /// </summary>
        /// <param name="buffer">byte array data</param>
        /// <param name="offset">offset</param>
        /// <returns>offset</returns>
        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            // 2 + 1 + 1 + 3×4 = 16 bytes, with each address big-endian.
            return RcmpCommon.ConstructBytes(buffer, offset, Opcode, (byte)_function, _interfaceIndex, _ipAddress, _subNetMask, _gatewayIPAddress);
        }

        private IPFunction _function;

        private byte _interfaceIndex;

        private readonly uint _ipAddress;

        private readonly uint _subNetMask;

        private readonly uint _gatewayIPAddress;

        /// <summary>
        /// Decode RCMP response message into Function and Interface index
        /// </summary>
        /// <param name="replyBuffer">reply buffer</param>
        /// <param name="offset">offset</param>
        /// <param name="length">length</param>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {

            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));

            // Requires 6 bytes, but only offsets 3 and 4 are read.
            if ((ReplyResult == RcmpReplyResult.Success) && (length >= RcmpCommon.RcmpBasicReplyHeaderSize + 3))
            {
                _function = (IPFunction)replyBuffer[offset + 3];
                _interfaceIndex = replyBuffer[offset + 4];

            }
        }

        private uint ConvertIPString2Int(string IPAddr)
        {
            string[] IP4 = IPAddr.Split('.');
            if (IP4.Length != 4)
            {
                throw new ArgumentException("Ip value is not 4 sections.");
            }
            uint tmpIP = 0;
            foreach (string section in IP4)
            {
                // An octet above 255 is not rejected. Its extra bits spill into the next octet's
                // byte, and the first octet's high bits are lost in the shift. Non-numeric text
                // throws FormatException.
                tmpIP = (tmpIP << 8) + Convert.ToUInt32(section, 10);
            }
            return tmpIP;
        }

    }
}
