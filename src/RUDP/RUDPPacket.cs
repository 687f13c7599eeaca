/*
 * Represents one packet of the reliable UDP protocol: a 6-byte header plus an optional payload
 * that is either a handshake section or a data section. The object list given to ObjectSerializer
 * is the header followed by the current payload. Deserialize chooses which payload to read from
 * the header flags, and PacketType classifies a packet from its flags and length. For sending, a
 * packet either belongs to an RUDPUserDataPacket, to which completion and failure are forwarded,
 * or stands alone. A standalone packet uses a ManualResetEvent to release a caller blocked in
 * WaitACK.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.RUDP.Helper;
using System.Threading;

namespace Pritatro.Common.Communication.RUDP
{
    internal class RUDPPacket : ObjectSerializer
    {
        private int _LAST_SENT_TIMES;
        private RUDPPacketHeader packetHeader = new RUDPPacketHeader();
        /// <summary>
        /// IsSYNPacket switches payLoad between these two preallocated objects instead of creating
        /// new ones.
        /// </summary>
        private readonly RUDP_PL_HANDSHAKE_DATA_SECTION payloadHandshake = new RUDP_PL_HANDSHAKE_DATA_SECTION();
        private readonly RUDP_PL_DATA_SECTION payloadData = new RUDP_PL_DATA_SECTION();

        /// Payload of the packet, could be handshake or pure data
        private RUDPPayload payLoad;
        private RUDPUserDataPacket userDataPacket;

        /// SYN flag in the header
        private bool bSYNPacket = true;
        private bool isACKed;
        private int retriedTimes;
        private long initSendTime;
        private long lastSendTime;
        private long receivedTime;
        private bool obsoletedPacket;
        /// <summary>
        /// The event starts unsignaled and is never reset in this class, so once it is set, every
        /// later WaitACK returns at once.
        /// </summary>
        private readonly ManualResetEvent blockingSendEvent = new ManualResetEvent(false);

        private int LAST_SENT_TIMES
        {
            get
            {
                return _LAST_SENT_TIMES;
            }

            set
            {
                _LAST_SENT_TIMES = value;
            }
        }

        #region Constructor

        /// <summary>
        /// Constructor, syn flag as parameter
        /// *DOESN'T* initialize the Payload structure
        /// </summary>
        /// <param name="syn"></param>
        public RUDPPacket(bool syn)
        {
            // Initialize payload handshake by default
            payloadHandshake.initialize_RUDP_PL_HANDSHAKE_DATA_SECTION(HandshakeContent.SYN_WITH_SESSION_PARAMS);
            
            // Default syn mode will be syn
            IsSYNPacket = syn;
        }
        #endregion


        #region Overloads
        /// <summary>
        /// The header comes first so it is serialized before the payload; with no payload the
        /// packet serializes as header only.
        /// </summary>
        public override object[] GetObjectList()
        {
            object[] objList;
            if (payLoad != null)
            {
                objList = new object[]{
                    packetHeader, payLoad
                };
            }
            else
            {
                objList = new object[]{
                    packetHeader
                };
            }

            return objList;
        }

        public override void SetObjectList(object[] list)
        {
            packetHeader = (RUDPPacketHeader)list[0];
            // A two-element list means the serialized form carried a payload; a one-element list
            // leaves payLoad as it was.
            if (list.Length == 2)
            {
                // Has Payload
                payLoad = (RUDPPayload)list[1];
            }
        }

        /// <summary>
        /// Payload will only be constructed when receving
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="start"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public override int Deserialize(byte[] buffer, int start, int len)
        {
            // Header bytes are read first because their flags decide what payload, if any,
            // follows. Example: a 6-byte buffer with only ACK set takes the last branch and clears
            // the payload. ACK with len 106 selects the data section and reads the remaining 100
            // bytes into it.
            int deserializedLen = packetHeader.Deserialize(buffer, start, len);

            // When receiving handshake packet, payload syn is implicitly true.
            if (packetHeader.SYN)
            {
                // Setting IsSYNPacket also points payLoad at the handshake section, whose layout
                // comes from the constructor's SYN_WITH_SESSION_PARAMS content.
                IsSYNPacket = true;
            }
            else if (packetHeader.ACK && len > RUDPConstants.RUDP_HEADER_LEN)
            {
                // When receiving data packet, payload syn is implicitly false.
                IsSYNPacket = false;
            }
            else
            {
                // Anything else, such as a bare ACK, RST or NUL, is treated as header only.
                ClearPayload();
            }

            if (payLoad != null)
            {
                // The payload reads what remains after the header, and the returned total is
                // header plus payload bytes consumed.
                deserializedLen += payLoad.Deserialize(buffer, start + deserializedLen, len - deserializedLen);
            }

            return deserializedLen;
        }
        #endregion

        /// <summary>
        /// Each control flag (SYN, RST, NUL) must appear without the others and without FRG,
        /// otherwise the result is ERR; ACK may accompany any of them. With none of them set, ACK
        /// is required, and the length separates a bare ACK (exactly 6) from DATA (more than 6). A
        /// 6-byte packet with FRG is ERR. Example: SYN and ACK give SYN_ACK, and ACK with 100 data
        /// bytes gives length 106 and DATA.
        /// </summary>
        public RUDPACKFlags PacketType
        {
            get
            {
                RUDPACKFlags type = RUDPACKFlags.ERR;

                if (Header.SYN)
                {
                    if (Header.RST || Header.NUL || Header.FRG)
                    {
                        return type;
                    }

                    if (Header.ACK)
                    {
                        type = RUDPACKFlags.SYN_ACK;
                    }
                    else
                    {
                        type = RUDPACKFlags.SYN;
                    }
                }
                else if (Header.RST)
                {
                    if (Header.SYN || Header.NUL || Header.FRG)
                    {
                        return type;
                    }

                    if (Header.ACK)
                    {
                        type = RUDPACKFlags.RST_ACK;
                    }
                    else
                    {
                        type = RUDPACKFlags.RST;
                    }
                }
                else if (Header.NUL)
                {
                    if (Header.SYN || Header.RST || Header.FRG)
                    {
                        return type;
                    }

                    if (Header.ACK)
                    {
                        type = RUDPACKFlags.NUL_ACK;
                    }
                    else
                    {
                        type = RUDPACKFlags.NUL;
                    }
                }
                else
                {
                    // ACK or data
                    if (!Header.ACK)
                    {
                        return type;
                    }
                    if (PacketLength == RUDPConstants.RUDP_HEADER_LEN && Header.FRG)
                    {
                        return type;
                    }

                    if (PacketLength == RUDPConstants.RUDP_HEADER_LEN) // Header only
                    {
                        type = RUDPACKFlags.ACK;
                    }
                    else if (PacketLength > RUDPConstants.RUDP_HEADER_LEN) // Has Payload
                    {
                        type = RUDPACKFlags.DATA;
                    }
                }

                return type;
            }
        }

        /// <summary>
        /// Gets or sets the owner RUDPUserDataPacket instance
        /// </summary>
        public RUDPUserDataPacket UserDataPacket
        {
            private get
            {
                return userDataPacket;
            }

            set
            {
                userDataPacket = value;
            }
        }

        /// <summary>
        /// Marks this packet obsolete first so other code stops handling it. For a user packet, the
        /// failure is forwarded there, which marks every sibling fragment obsolete, fails the async
        /// result and removes it from the outgoing queue. A standalone packet instead releases its
        /// waiter.
        /// </summary>
        public void SetTransmissionFailed()
        {
            TraceLogger.Instance.WriteVerbose("Packet <{0:x}> transmission failed. ", Header.SequenceNumber);

            IsObsoletedPacket = true;
            if (userDataPacket != null)
            {
                userDataPacket.IsObsoletedPacket = true;
                userDataPacket.SetTransmissionFailed();
            }
            else
            {
                blockingSendEvent.Set();
            }
        }

        /// <summary>
        /// A user packet completes only when all its fragments report IsACKed, so that flag must be
        /// set before this call; a standalone packet simply releases WaitACK.
        /// </summary>
        public void SetTransmissionCompleted()
        {
            TraceLogger.Instance.WriteVerbose("Packet <{0:x}> transmission completed. ", Header.SequenceNumber);
            if (userDataPacket != null)
            {
                userDataPacket.CheckForSendCompleted();
            }
            else
            {
                blockingSendEvent.Set();
            }
        }

        /// <summary>
        /// Get/Set Data section, return null if the packet is not a data packet
        /// </summary>
        public byte[] Data
        {
            get
            {
                // A packet flagged as SYN carries a handshake payload, so it has no data to
                // return.
                if (bSYNPacket)
                {
                    return null;
                }
                else
                {
                    return (payLoad as RUDP_PL_DATA_SECTION).Data;
                }
            }
            // Setting data on a SYN packet is silently ignored.
            private set
            {
                if (!bSYNPacket)
                {
                    (payLoad as RUDP_PL_DATA_SECTION).Data = value;
                }
            }
        }

        /// <summary>
        /// Get whole packet length calculated by header + payload
        /// </summary>
        /// <remarks>
        /// Payload should have been initialized if there is at least one data byte in the packet.
        /// So when you're getting a *DATA* packet, please make sure you gave it right data buffer at first.
        /// </remarks>
        public ushort PacketLength
        {
            // The length is the 6-byte header plus the current payload's PayloadLen. For the
            // default SYN packet that is 6 + 12 = 18, and with the payload cleared it is 6.
            get
            {
                int packetLen = RUDPConstants.RUDP_HEADER_LEN;

                if (payLoad != null)
                {
                    packetLen += Payload.PayloadLen;
                }

                return (ushort)packetLen;
            }
        }

        public bool IsFragmentEnd
        {
            get
            {
                // FRG marks that more fragments follow, so its absence marks the last fragment of
                // a message.
                return (!Header.FRG);
            }
        }

        public bool IsACKed
        {
            get
            {
                return isACKed;
            }
            set
            {
                isACKed = value;
            }
        }

        public RUDPPacketHeader Header
        {
            get { return packetHeader; }
        }

        private RUDPPayload Payload
        {
            get { return payLoad; }
        }

        public RUDP_PL_HANDSHAKE_DATA_SECTION PayloadHandshake
        {
            get { return payloadHandshake; }
        }

        public RUDP_PL_DATA_SECTION PayloadData
        {
            get { return payloadData; }
        }

        public bool IsSYNPacket
        {
            private get
            {
                return bSYNPacket;
            }
            set
            {
                // The flag and the payload reference change together, so Data and serialization
                // use the same section after each assignment.
                bSYNPacket = value;
                if (bSYNPacket)
                {
                    payLoad = payloadHandshake;
                }
                else
                {
                    payLoad = payloadData;
                }
            }
        }

        public bool IsACKPacket
        {
            get { return Header.ACK; }
        }

        public long InitSendTime
        {
            get { return initSendTime; }
            set { initSendTime = value; }
        }

        public long LastSendTime
        {
            get { return lastSendTime; }
            set { lastSendTime = value; }
        }

        public int RetriedTimes
        {
            get { return retriedTimes; }
            set { retriedTimes = value; }
        }

        public long ReceivedTime
        {
            get { return receivedTime; }
            set { receivedTime = value; }
        }

        /// <summary>
        /// Used to notify the management classes to block any further process to the expired packet
        /// </summary>
        public bool IsObsoletedPacket
        {
            get { return obsoletedPacket; }
            set { obsoletedPacket = value; }
        }

        /// <summary>
        /// Blocks the current thread until the current WaitHandle receives a signal.
        /// </summary>
        public void WaitACK()
        {
            // Blocks without a timeout; only SetTransmissionCompleted or SetTransmissionFailed on
            // a packet with no owning user packet signals this event.
            blockingSendEvent.WaitOne();
        }

        /// <summary>
        /// Clear the current payload
        /// </summary>
        public void ClearPayload()
        {
            // After clearing, PacketLength counts the header alone and GetObjectList emits the
            // header only.
            payLoad = null;
        }
    }
}
