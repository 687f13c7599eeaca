/*
 * Runs a secure-connect function chosen by operation. The request is the operation byte with a
 * zero data length. The reply gives operation, length and data, and the data is kept only if it
 * fits in the reply. The accessors read the data by operation: 6 bytes as an address and port, or
 * 1 byte as a certificate ID. They throw on any other combination.
 */
using System;
using System.Net;

namespace Pritatro.Common.Communication.Rcmp
{
    public class XcmpSecureConnect : RcmpBaseMessage
    {
        private FuctionOperation operation;
        private byte dataLength;
        private byte[] tlsOrIpPortData;

        #region Message attributes
        public IPAddress RadioIP
        {
            get
            {
                if (this.operation == FuctionOperation.ReadIpandPort && tlsOrIpPortData != null && tlsOrIpPortData.Length == 6)
                {
                    // The first four bytes are an IPv4 address in the order received: 192, 168, 0,
                    // 1 gives 192.168.0.1.
                    byte[] ip = new byte[4];
                    Array.Copy(this.tlsOrIpPortData, ip, 4);
                    return new IPAddress(ip);
                }
                throw new InvalidOperationException();
            }
        }

        public ushort RadioPort
        {
            get
            {
                if (this.operation == FuctionOperation.ReadIpandPort && tlsOrIpPortData != null && tlsOrIpPortData.Length == 6)
                {
                    byte[] port = new byte[4];
                    // Bytes 4 and 5 are copied into a zeroed 4-byte buffer, and the first two are
                    // decoded as the port.
                    Array.Copy(this.tlsOrIpPortData, 4, port, 0, 2);
                    return RcmpCommon.DecodeBytesToUInt16(port, 0);
                }
                throw new InvalidOperationException();
            }
        }

        public byte SSLCertificateSupportedID
        {
            get
            {
                if (this.operation == FuctionOperation.ReadTlsSecureConnectCertificate && tlsOrIpPortData != null && tlsOrIpPortData.Length == 1)
                {
                    return this.tlsOrIpPortData[0];
                }
                throw new InvalidOperationException();
            }
        }
              
        #endregion

        public XcmpSecureConnect(FuctionOperation operationType)
        {
            Opcode = (ushort)(RcmpOpcode.XCMP_RADIO_SECURE_CONNECect);
            this.operation = operationType;
            dataLength = 0;
        }

        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            return RcmpCommon.ConstructBytes(buffer, offset, Opcode, (byte)this.operation, (byte)0);           
        }

        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ushort replyOpcode = (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag);

            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, replyOpcode);
            // end is clamped to the smaller of the declared reply end and the buffer length.
            int end = Math.Min(offset + length, replyBuffer.Length);
            offset += RcmpCommon.RcmpBasicReplyHeaderSize;

            if (ReplyResult == RcmpReplyResult.Success)
            {
                operation = (FuctionOperation)replyBuffer[offset];
                offset += 1;
                dataLength = replyBuffer[offset];
                offset += 1;
                // Data that would run past end is dropped, so the accessors then throw.
                if (offset + dataLength > end)
                {
                    this.tlsOrIpPortData = null;
                    return;
                }
                this.tlsOrIpPortData = new byte[dataLength];
                Buffer.BlockCopy(replyBuffer, offset, this.tlsOrIpPortData, 0, this.tlsOrIpPortData.Length);
            }
        }
    }
}
