/*
 * Builds, serializes and parses network-layer packets in one of two framings fixed at
 * construction: XNL, with a 12-byte big-endian header of opcode, protocol ID, flags, destination,
 * source, transaction ID and payload length, or RNL, with a one-byte opcode and a four-byte
 * big-endian payload length. ToBytes writes the header and then the payload. ReadFromBytes parses
 * a whole frame at once. ReadHeaderFromBytes and then ReadBodyFromBytes parse it in two steps,
 * since the body check depends on the payloadLength the header read set. Static factory and decode
 * methods build or unpack the XNL control and XCMP packets used to connect and to report device
 * initialization.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Pritatro.Common.Communication;
using System.Globalization;
using CommonCommunicationError;
using XnlAuthentication;
namespace Pritatro.Common.Communication
{
    /// <summary>
    /// NL layer packet. Following packet types are currently supported:
    /// Device Master Broadcast.
    /// Device Mster Query.
    /// Device Authentication key request.
    /// Device cconnection request.
    /// Device connection reply.
    /// Data message.
    /// Data message ack.
    /// </summary>
    public class XnlPacket
    {

        /// <summary>
        /// Set once in the constructor; every method branches on it to pick the header layout and
        /// which of the two opcode fields is live.
        /// </summary>
        private readonly NLProtocolType NLType;

        #region Computed properties
        /// <summary>
        /// Presents whichever opcode field matches NLType as a ushort, so shared code can read and
        /// write one value without knowing the framing.
        /// </summary>
        internal UInt16 opcode
        {
            get
            {
                if (NLType == NLProtocolType.Xnl)
                {
                    return (ushort)xnlOpcode;
                }
                else
                {
                    return (byte)rnlOpcode;
                }
            }
            set
            {
                if (NLType == NLProtocolType.Xnl)
                {
                    xnlOpcode = (XnlOpcodes)value;
                }
                else
                {
                    // For RNL the value is cut to its low byte, so setting 0x0110 stores 0x10
                    // (BroadcastMessage).
                    rnlOpcode = (RnlOpcodes)(byte)value;
                }
            }
         }
        #endregion Computed properties

        #region Receive Methods

        /// <summary>
        /// Constructor
        /// </summary>
        internal XnlPacket(NLProtocolType nlType)
        {
            // Both opcode fields get defaults so opcode returns a defined value for either framing
            // before anything is assigned.
            this.NLType = nlType;
            xnlOpcode = XnlOpcodes.Reserved;
            rnlOpcode = RnlOpcodes.DataMessage;

        }

        /// <summary>
        /// toString function
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Fields that only XNL carries still print for RNL packets, showing whatever they
            // hold, which is zero unless set.
            return string.Format(CultureInfo.InvariantCulture, "XnlPacket(opcode={0}, protocolID={1}, xnlFlags={2}, destinationAddr={3}, sourceAddr={4}, transactionID={5}, payloadLength={6})",
            opcode, protocolID, xnlFlags, destinationAddr, sourceAddress, transactionID, payloadLength);
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Only serialization process here.
        /// </summary>
        /// <returns>Byte stream.</returns>
        internal byte[] ToBytes()
        {
            List<byte> bytes = new List<byte>();

            //common
            if (NLType == NLProtocolType.Xnl)
            {
                opcode = (ushort)xnlOpcode;
                // XNL header order, all big-endian: opcode 2 bytes, protocol ID 1, flags 1,
                // destination 2, source 2, transaction ID 2, length 2. This gives the 12 bytes at
                // the offsets ReadFromBytes reads. Only the low 16 bits of payloadLength are
                // written, so 70000 (0x11170) goes out as 0x1170.
                AppendWordToBytes(bytes, opcode);
                AppendByteToBytes(bytes, (byte)protocolID);
                AppendByteToBytes(bytes, xnlFlags);
                AppendWordToBytes(bytes, destinationAddr);
                AppendWordToBytes(bytes, sourceAddress);
                AppendWordToBytes(bytes, transactionID);
                AppendWordToBytes(bytes, (int)payloadLength);
            }
            else
            {
                opcode = (byte)rnlOpcode;
                // RNL header is five bytes: the opcode byte, then the full 32-bit payloadLength,
                // most significant byte first.
                AppendByteToBytes(bytes, opcode);
                AppendDwordToBytes(bytes, (int)payloadLength);
            }

            

            // The whole payload array is appended, not payloadLength bytes of it, so the two must
            // agree for the header to describe the body; a zero length sends no body even if
            // payload is set.
            if (payloadLength > 0 && payload != null)
            {
                
                bytes.AddRange(payload);
            }

            return bytes.ToArray();
        }

        /// <summary>
        /// Read Packet from bytes received from the transport layer.
        /// </summary>
        /// <param name="bytes"></param>
        internal void ReadFromBytes(byte[] bytes)
        {
            //XNL
            if (NLType == NLProtocolType.Xnl)
            {
                // Null or too-short input leaves the packet unchanged and raises no error.
                if (bytes != null && bytes.Length >= NLConstants.XnlHeaderSize)
                {
                    opcode = ReadWordFromBytes(bytes, 0);
                    xnlOpcode = (XnlOpcodes)opcode;
                    protocolID = (XnlProtocol)ReadByteFromBytes(bytes, 2);
                    xnlFlags = ReadByteFromBytes(bytes, 3);
                    destinationAddr = ReadWordFromBytes(bytes, 4);
                    sourceAddress = ReadWordFromBytes(bytes, 6);
                    transactionID = ReadWordFromBytes(bytes, 8);
                    payloadLength = ReadWordFromBytes(bytes, 10);
                    // The declared length must fit in the bytes after the header. For example, a
                    // declared 20 with only 15 bytes remaining throws; extra trailing bytes are
                    // ignored.
                    if (payloadLength > bytes.Length - NLConstants.XnlHeaderSize)
                    {
                        throw new CommonCommunicationException(CommonCommunicationErrorCode.PayloadLengthMismatch);
                    }
                    // The payload is copied into a new array, so later changes to the input buffer
                    // do not affect the packet.
                    payload = new byte[payloadLength];
                    Array.Copy(bytes, NLConstants.XnlHeaderSize, payload, 0, (int)payloadLength);
                }
            }
            else
            {   //RNL

                if (bytes != null && bytes.Length >= NLConstants.RnlHeaderSize)
                {
                    opcode = ReadByteFromBytes(bytes, 0);                    
                    // The length is read as a four-byte big-endian value starting right after the
                    // opcode byte.
                    payloadLength = ReadDwordFromBytes(bytes, 1);
                    if (payloadLength > bytes.Length - NLConstants.RnlHeaderSize)
                    {
                        throw new CommonCommunicationException(CommonCommunicationErrorCode.PayloadLengthMismatch);
                    }
                    payload = new byte[payloadLength];
                    Array.Copy(bytes, NLConstants.RnlHeaderSize, payload, 0, (int)payloadLength);
                    // The RNL header has no transaction ID, so a data reply gets the fixed
                    // NLConstants.RnlTransactionID. Unlike ReadHeaderFromBytes, this path leaves
                    // transactionID unchanged for broadcast messages.
                    if (opcode == (byte)RnlOpcodes.DataMessageReply)
                        transactionID = NLConstants.RnlTransactionID;//overloading source address field for MDC messages
                }
            }            
        }

        /// <summary>
        /// Read header from the bytes received.
        /// </summary>
        /// <param name="bytes"></param>
        internal void ReadHeaderFromBytes(byte[] bytes)
        {
            //XNL
            if(NLType == NLProtocolType.Xnl)
            {
                // Same field parse as ReadFromBytes but with no payload and no length check
                // against the buffer. This lets a fixed-size header be decoded before its body
                // arrives.
                if (bytes != null && bytes.Length >= NLConstants.XnlHeaderSize)
                {
                    opcode = ReadWordFromBytes(bytes, 0);
                    xnlOpcode = (XnlOpcodes)opcode;
                    protocolID = (XnlProtocol)ReadByteFromBytes(bytes, 2);
                    xnlFlags = ReadByteFromBytes(bytes, 3);
                    destinationAddr = ReadWordFromBytes(bytes, 4);
                    sourceAddress = ReadWordFromBytes(bytes, 6);
                    transactionID = ReadWordFromBytes(bytes, 8);
                    payloadLength = ReadWordFromBytes(bytes, 10);
                }
            }
            else
            {   //RNL
                if (bytes != null && bytes.Length >= NLConstants.RnlHeaderSize)
                {
                    opcode = ReadByteFromBytes(bytes, 0);
                    payloadLength = ReadDwordFromBytes(bytes, 1);
                    // RNL packets get a fixed transaction ID by opcode: one value for data
                    // replies, another for broadcasts. Any other opcode keeps its current
                    // transactionID.
                    if (opcode == (byte)RnlOpcodes.DataMessageReply)
                        transactionID = NLConstants.RnlTransactionID;//overloading source address field for MDC messages
                    else if(opcode == (byte)RnlOpcodes.BroadcastMessage)
                        transactionID = NLConstants.RnlBcstTransactionID; //dummy value for Transaction ID - for Broadcast messages
                }
            }

        }

        /// <summary>
        /// read the  payload from the bytes.
        /// </summary>
        /// <param name="bytes"></param>
        internal void ReadBodyFromBytes(byte[] bytes)
        {
            // Needs payloadLength from an earlier header read. The array must hold exactly that
            // many bytes, and it is stored by reference rather than copied.
            if (bytes.Length == payloadLength)
            {
                payload = bytes;
            }
            else
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.PayloadLengthMismatch);
            }
        }

        #endregion

        #region Factory methods
        /// <summary>
        /// Create a Device Master Query Packet.
        /// </summary>
        /// <returns>XnlPacket</returns>
        internal static XnlPacket GetDeviceMasterQueryPacket()
        {
            // The master query goes out with every header field zero and no payload, because no
            // addresses are known yet at this stage.
            return new XnlPacket(NLProtocolType.Xnl)
            {
                opcode = (ushort)XnlOpcodes.DeviceMasterQuery,
                protocolID = XnlProtocol.XnlControl,
                xnlFlags = 0,
                destinationAddr = 0,
                sourceAddress = 0,
                transactionID = 0,
                payloadLength = 0
            };
        }


        /// <summary>
        /// Create a Device Authentication Key request packet.
        /// </summary>
        /// <param name="masterAddress"></param>
        /// <returns>XnlPacket</returns>
        internal static XnlPacket GetDeviceAuthKeyRequestPacket(UInt16 masterAddress)
        {
            // Addressed to the master found by the query; the source stays 0 because this device
            // has no address yet.
            return new XnlPacket(NLProtocolType.Xnl)
            {
                opcode = (ushort)XnlOpcodes.DeviceAuthKeyRequest,
                protocolID = XnlProtocol.XnlControl,
                xnlFlags = 0,
                destinationAddr = masterAddress,
                sourceAddress = 0,
                transactionID = 0,
                payloadLength = 0
            };
        }
        /// <summary>
        /// Get deviceConnRequest packet.
        /// </summary>
        /// <param name="masterAddress"></param>
        /// <param name="tempSourceaAddress"></param>
        /// <param name="preferredXnlAddress"></param>
        /// <param name="deviceType"></param>
        /// <param name="authenticationLevel"></param>
        /// <param name="encryptedAuthenticationValue"></param>
        /// <returns></returns>
        internal static XnlPacket GetDeviceConnRequestPacket(UInt16 masterAddress, UInt16 tempSourceaAddress, 
            int preferredXnlAddress, byte deviceType, byte authenticationLevel, byte[] encryptedAuthenticationValue)
        {
            XnlPacket xnlPacket = new XnlPacket(NLProtocolType.Xnl);
            xnlPacket.opcode = (ushort)XnlOpcodes.DeviceConnectRequest;
            xnlPacket.protocolID = XnlProtocol.XnlControl;
            xnlPacket.xnlFlags = NLConstants.ConnectionRequestNeedAckXnlFlags;
            xnlPacket.destinationAddr = masterAddress;
            xnlPacket.sourceAddress = tempSourceaAddress;
            xnlPacket.transactionID = 0;
            // Payload layout: preferred address in 2 bytes, device type in 1, authentication level
            // in 1, then 8 bytes of encrypted authentication value.
            xnlPacket.payloadLength = 12;//4 + 8 ENCRYPTED_AUTHENTICATION_HEADER_LENGTH
            xnlPacket.payload = new byte[xnlPacket.payloadLength];
            
            // Big-endian split: preferred address 0x1234 (4660) gives 4660/256 = 0x12 and 4660%256
            // = 0x34.
            xnlPacket.payload[0] = (byte)(preferredXnlAddress / 256);
            xnlPacket.payload[1] = (byte)(preferredXnlAddress % 256);
            xnlPacket.payload[2] = deviceType;
            xnlPacket.payload[3] = authenticationLevel;
            // Copies as many bytes as the value holds. Fewer than 8 leaves the rest zero; more
            // than 8 makes Buffer.BlockCopy throw ArgumentException.
            Buffer.BlockCopy(encryptedAuthenticationValue, 0, xnlPacket.payload, 4, encryptedAuthenticationValue.Length);
            
            return xnlPacket;

        }
        /// <summary>
        /// decode device connection reply packet.
        /// </summary>
        /// <param name="packet"></param>
        /// <param name="resultCode"></param>
        /// <param name="transactionIdBase"></param>
        /// <param name="xnlAddress"></param>
        /// <param name="logicalAddress"></param>
        /// <param name="encryptedAuthenticationValue"></param>
        internal static void DecodeDeviceConnReplyPacket(XnlPacket packet, out byte resultCode, 
            out byte transactionIdBase, out ushort xnlAddress, out ushort logicalAddress, out byte[] encryptedAuthenticationValue)
        {
            // A reply needs at least 14 payload bytes (1+1+2+2+8). The check uses payloadLength,
            // not payload.Length, and a null packet or a short payload fails through the
            // BadPayload error code.
            CommonCommunicationErrorHelper.CheckIfParameterIsTrue(
                packet == null || packet.payloadLength < 14,
                CommonCommunicationErrorCode.BadPayload);

            resultCode = packet.payload[0];

            transactionIdBase = packet.payload[1];

            // Big-endian 16-bit value from bytes 2–3, e.g. 0x00,0x05 gives 5; the logical address
            // uses bytes 4–5 the same way.
            xnlAddress = (UInt16)(packet.payload[2] * 256 + packet.payload[3]);

            logicalAddress = (UInt16)(packet.payload[4] * 256 + packet.payload[5]);

            encryptedAuthenticationValue = new byte[8];
            // The last eight bytes, at offsets 6–13, go into a new array that the caller owns.
            Buffer.BlockCopy(packet.payload, 6, encryptedAuthenticationValue, 0, encryptedAuthenticationValue.Length);
        }

        /// <summary>
        /// Create an Data message ack 
        /// </summary>
        /// <param name="packet"></param>
        /// <returns>XnlPacket</returns>
        internal static XnlPacket GetDataAckPacket(XnlPacket packet)
        {
            // The ack mirrors the received packet: source and destination swap, while flags,
            // protocol ID and transaction ID are echoed so the sender can match it. It has no
            // payload.
            return new XnlPacket(NLProtocolType.Xnl)
            {
                opcode = (ushort)XnlOpcodes.DataMessageAck,
                xnlFlags = packet.xnlFlags,
                sourceAddress = packet.destinationAddr,
                destinationAddr = packet.sourceAddress,
                protocolID = packet.protocolID,
                transactionID = packet.transactionID,
                payloadLength = 0
            };
        }
        /// <summary>
        /// Creates new initialization status broadcast packet
        /// </summary>
        /// <param name="masterAddress"></param>
        /// <param name="sourceAddress"></param>
        /// <param name="transactionID"></param>
        /// <returns></returns>
        internal static XnlPacket GetDeviceInitStatusBroadcastPacket(UInt16 masterAddress, 
            UInt16 sourceAddress,UInt16 transactionID)
        {
            // Builds an XCMP data message whose 11-byte payload starts with the 0xB400 opcode that
            // DEVINITSTS_OPCODE names.
            XnlPacket xnlPacket = new XnlPacket(NLProtocolType.Xnl);
            xnlPacket.opcode = (ushort)XnlOpcodes.DataMessage;
            xnlPacket.protocolID = XnlProtocol.Xcmp;
            xnlPacket.xnlFlags = 0;
            xnlPacket.destinationAddr = masterAddress;
            xnlPacket.sourceAddress = sourceAddress;
            xnlPacket.transactionID = transactionID;
            xnlPacket.payloadLength = 11;

            xnlPacket.payload = new byte[xnlPacket.payloadLength];
            xnlPacket.payload[0] = 0xB4;    // opcode MSB
            xnlPacket.payload[1] = 0x00;  // opcode LSB
            xnlPacket.payload[2] = 0x00;    // XCMP version MSByte
            xnlPacket.payload[3] = 0x00;    // XCMP version
            xnlPacket.payload[4] = 0x00;    // XCMP version
            xnlPacket.payload[5] = 0x00;    // XCMP version LSByte
            // Byte 6 is 0, which is DeviceInitType.DeviceInitStatus; byte 7 is 0x0A, which is
            // DeviceType.PCApplication in the enums.
            xnlPacket.payload[6] = 0x00;    // initialization type
            xnlPacket.payload[7] = 0x0A;    // device type
            xnlPacket.payload[8] = 0x00;
            xnlPacket.payload[9] = 0x00;
            xnlPacket.payload[10] = 0x00;

            return xnlPacket;
        }
        /// <summary>
        /// Decodes device initialization status broadcast packet
        /// </summary>
        /// <param name="packet"></param>
        /// <param name="deviceInitType"></param>
        /// <param name="deviceType"></param>
        internal static void DecodeDeviceInitStatusBroadcastPacket(XnlPacket packet, 
            out DeviceInitType deviceInitType, out DeviceType deviceType)
        {
            // Byte 6 is always decoded, and any byte value is cast without a range check. Byte 7
            // is read only when the payload is longer than the minimum size; otherwise the device
            // type stays UnknownDevice.
            CommonCommunicationErrorHelper.CheckIfParameterIsTrue(
                packet == null || packet.payloadLength < NLConstants.XnlDeviceInitStatusBroadcastPayloadSize,
                CommonCommunicationErrorCode.BadPayload);

            deviceType = DeviceType.UnknownDevice;
            deviceInitType = (DeviceInitType)packet.payload[6];

            if (packet.payloadLength > NLConstants.XnlDeviceInitStatusBroadcastPayloadSize)
                deviceType = (DeviceType)packet.payload[7];
        }
        #endregion Factory methods

        #region Static methods
        /// <summary>
        /// Two big-endian words, high word first: bytes 00 00 01 02 give (0 &lt;&lt; 16) + 258 =
        /// 258.
        /// </summary>
        public static UInt32 ReadDwordFromBytes(byte[] bytes, int startIndex)
        {
            UInt16 msw = ReadWordFromBytes(bytes, startIndex);
            UInt16 lsw = ReadWordFromBytes(bytes, startIndex + 2);
            return ((UInt32)msw << 16) + (UInt32)lsw;
        }

        public static UInt16 ReadWordFromBytes(byte[] bytes, int startIndex)
        {
            // First byte is the high byte: 0x12,0x34 gives 0x1234. An index past the end of the
            // array throws IndexOutOfRangeException.
            return (UInt16)(bytes[startIndex] * 0x100 + bytes[startIndex + 1]);
        }

        private static byte ReadByteFromBytes(byte[] bytes, int startIndex)
        {
            return bytes[startIndex];
        }

        /// <summary>
        /// appends 1 byte to bytes from dWord
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="dWord"></param>
        private static void AppendByteToBytes(List<byte> bytes, int dWord)
        {
            // BitConverter returns bytes in host order, so element 0 is the least significant byte
            // only on little-endian hosts. The byte and word helpers rely on that order.
            byte[] byteArray = BitConverter.GetBytes(dWord);

            bytes.Add(byteArray[0]);
        }

        /// <summary>
        /// Appends word to bytes from dWord
        /// </summary>
        /// <param name="bytes">byte stream</param>
        /// <param name="dWord">32 bit value</param>
        private static void AppendWordToBytes(List<byte> bytes, int dWord)
        {
            // Writes the low 16 bits high byte first: 0x1234 becomes 0x12, 0x34. Any higher bits
            // are dropped.
            byte[] byteArray = BitConverter.GetBytes(dWord);

            bytes.Add(byteArray[1]);
            bytes.Add(byteArray[0]);
        }


        /// <summary>
        /// Appends Dword to bytes from dWord
        /// </summary>
        /// <param name="bytes">byte stream</param>
        /// <param name="dWord">32 bit value</param>
        private static void AppendDwordToBytes(List<byte> bytes, int dWord)
        {
            // Reverses BitConverter's little-endian output so all four bytes go out most
            // significant first: 0x00000102 becomes 00 00 01 02.
            byte[] byteArray = BitConverter.GetBytes(dWord);

            bytes.Add(byteArray[3]);
            bytes.Add(byteArray[2]);
            bytes.Add(byteArray[1]);
            bytes.Add(byteArray[0]);
        }
        #endregion

        #region  Members

        /// <summary>
        /// XNL converted Opcodes
        /// </summary>
        XnlOpcodes xnlOpcode;
        /// <summary>
        /// Only one of the two opcode fields is meaningful for a given packet, chosen by NLType
        /// through the opcode property.
        /// </summary>
        RnlOpcodes rnlOpcode;

        /// <summary>
        /// Packet Protocol ID
        /// </summary>
        internal XnlProtocol protocolID;

        /// <summary>
        /// XNL Flags
        /// </summary>
        internal byte xnlFlags;

        /// <summary>
        /// Destination address
        /// </summary>
        internal UInt16 destinationAddr;

        /// <summary>
        /// Source address
        /// </summary>
        internal UInt16 sourceAddress;

        /// <summary>
        /// Transaction ID
        /// </summary>
        internal UInt16 transactionID;

        /// <summary>
        /// Payload Length
        /// </summary>
        public UInt32 payloadLength;

        /// <summary>
        /// Payload
        /// </summary>
        public Byte[] payload;

        /// <summary>
        /// Device initialization packet opcode
        /// </summary>
        internal const int DEVINITSTS_OPCODE = 0xB400;
        /// <summary>
        /// Device initialization packet opcode length
        /// </summary>
        private const int DEVINITSTS_OPCODE_LENGTH = 2;
        /// <summary>
        /// XCMP version length
        /// </summary>
        private const int DEVINITSTS_XCMP_VERSION_LENGTH = 4;
        /// <summary>
        /// device initialization packet: initialization type field length
        /// </summary>
        private const int DEVINITSTS_INIT_TYPE_FIELD_LENGTH = 1;
        #endregion  Members
    }
}
