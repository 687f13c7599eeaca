/*
 * Builds the packets a connection sends. SYN and RST packets reuse the connection's
 * LAST_SENT_PACKET object, creating and storing it when absent, while ACK and data packets are new
 * objects. Header fields and handshake payloads are filled while locked on LAST_SENT_PACKET, and
 * header length is set after the payload so it covers the whole packet. MakeDataPackets cuts a
 * buffer into data packets no larger than MAX_PACKET_DATA_SIZE and flags all but the last as
 * fragments.
 */
using Pritatro.Common.Communication.CommonUtil;
using CommonCommunicationError;
using System.Collections.Generic;

namespace Pritatro.Common.Communication.RUDP {
    internal static class RUDPPacketHelper {
        public static RUDPPacket MakeSYNPacket(RUDPConnection connection) {
            RUDPConfigParams config = connection.ConfigParams;
            RUDPPacket packet = null;

            // The packet must exist before the lock below, which uses LAST_SENT_PACKET as its lock
            // object.
            if (connection.LAST_SENT_PACKET == null) {
                packet = new RUDPPacket(true);
                connection.LAST_SENT_PACKET = packet;
            }
            else {
                packet = connection.LAST_SENT_PACKET;
            }

            packet.IsSYNPacket = true;
            lock (connection.LAST_SENT_PACKET) {
                packet.Header.SYN = true;
                packet.Header.ACK = false;
                packet.Header.EAK = false;
                packet.Header.RST = false;
                packet.Header.NUL = false;
                packet.Header.FRG = false;
                packet.Header.VER = RUDPConstants.RUDP_HEADER_VER;
                packet.Header.SequenceNumber = connection.INIT_SENT_SEQN;
                packet.Header.AcknowledgementNumber = RUDPConstants.DEFAULT_SEQ_ACK_NUM;

                packet.PayloadHandshake.HSContent = HandshakeContent.SYN_DATA;
                // Advertises the local window and fragment size, each truncated to 16 bits, and
                // sequenced delivery only when the mode equals 1.
                packet.PayloadHandshake.SYN_SECTION.MUACK = (ushort)config.SynNegociateParameters.maximal_number_of_outstanding_unacknowledged_fragment;
                packet.PayloadHandshake.SYN_SECTION.MSS = (ushort)config.SynNegociateParameters.maximal_fragment_size;
                packet.PayloadHandshake.SYN_SECTION.SDM = (config.SynNegociateParameters.sequenced_delivery_mode == 1);

                // Computed last so the handshake payload counts in the length, stored in two-byte
                // units.
                packet.Header.HeaderLength = (byte)(packet.PacketLength / 2);
            }

            return packet;
        }

        public static RUDPPacket MakeACKPacket(RUDPConnection connection, RUDPPacket uackedPacket) {
            RUDPPacket packet = null;

            // LAST_SENT_PACKET must already be set, because the lock below uses it and locking on
            // a null reference throws ArgumentNullException.
            packet = newRUDPPacket(true);

            lock (connection.LAST_SENT_PACKET) {
                packet.Header.SYN = false;
                packet.Header.ACK = true;
                packet.Header.EAK = false;
                packet.Header.RST = false;
                packet.Header.NUL = false;
                packet.Header.FRG = false;
                packet.Header.VER = RUDPConstants.RUDP_HEADER_VER;

                // Handle different SEQUENCE logics for Shake-Hand Response and Normal Data packet...

                if ((null == uackedPacket) // Handle for the Connection-Respond ACK packet.
                ) {
                    // A null packet means the handshake response: sequence INIT_SENT_SEQN + 1,
                    // where 65535 wraps to 0, acknowledging the last received sequence and
                    // carrying session parameters.
                    packet.Header.SequenceNumber = (ushort)(connection.INIT_SENT_SEQN + 1);
                    packet.Header.AcknowledgementNumber = connection.LAST_RCVD_SEQN;

                    packet.IsSYNPacket = true;

                    packet.PayloadHandshake.HSContent = HandshakeContent.SESSION_PARAMS;

                    if (packet.PayloadHandshake.SESSION_PARAMS_SECTION != null) {
                        packet.PayloadHandshake.SESSION_PARAMS_SECTION.Max_Number_of_Retries = (byte)connection.ConfigParams.MaxNumberofRetries;
                        // Time values are divided by RUDP_TIMER_UNIT and cast to byte, so a result
                        // above 255 keeps only its low eight bits.
                        packet.PayloadHandshake.SESSION_PARAMS_SECTION.Max_Time_Between_Retries = (byte)(connection.ConfigParams.MaxTimeBetweenRetries / RUDPConstants.RUDP_TIMER_UNIT);
                        packet.PayloadHandshake.SESSION_PARAMS_SECTION.Inactivity_Timeout = (byte)(connection.ConfigParams.InactivityTimeout / RUDPConstants.RUDP_TIMER_UNIT);
                        packet.PayloadHandshake.SESSION_PARAMS_SECTION.Time_Between_Retries = (byte)(connection.ConfigParams.TimeBetweenRetries / RUDPConstants.RUDP_TIMER_UNIT);
                        packet.PayloadHandshake.SESSION_PARAMS_SECTION.Retry_Curve_Shape = (byte)connection.ConfigParams.RetryCurveShape;
                        packet.PayloadHandshake.SESSION_PARAMS_SECTION.Close_Wait_Timeout = (byte)(connection.ConfigParams.CloseWaitTimeout / RUDPConstants.RUDP_TIMER_UNIT);
                    }
                    else {
                        // Thrown when the handshake payload has no session-parameters section
                        // after HSContent is set.
                        throw new CommonCommunicationException(CommonCommunicationErrorCode.RUDP_HANDSHAKE_SESSION_ARGMS_CONTENT_NOT_VALID);
                    }
                }
                else {
                    // Normal data ACK: no payload, acknowledging the given packet's sequence
                    // number and marking that packet acknowledged.
                    packet.ClearPayload();

                    packet.Header.SequenceNumber = connection.NEXT_SENT_SEQN;
                    packet.Header.AcknowledgementNumber = uackedPacket.Header.SequenceNumber;
                    uackedPacket.IsACKed = true;
                }

                packet.Header.HeaderLength = (byte)(packet.PacketLength / 2);
            }

            return packet;
        }

        public static RUDPPacket MakeRSTPacket(RUDPConnection connection) {
            RUDPPacket packet = null;

            // Here a new packet is stored in LAST_SENT_PACKET, so the lock below has an object
            // to lock on.
            if (connection.LAST_SENT_PACKET == null) {
                packet = newRUDPPacket(true);
                connection.LAST_SENT_PACKET = packet;
            }
            else {
                packet = connection.LAST_SENT_PACKET;
            }

            lock (connection.LAST_SENT_PACKET) {
                packet.Header.SYN = false;
                packet.Header.ACK = false;
                packet.Header.EAK = false;
                packet.Header.RST = true;
                packet.Header.NUL = false;
                packet.Header.FRG = false;
                packet.Header.VER = RUDPConstants.RUDP_HEADER_VER;
                packet.Header.SequenceNumber = connection.NEXT_SENT_SEQN;
                packet.Header.AcknowledgementNumber = connection.LAST_RCVD_SEQN;
                // Only the fixed header, since the payload is cleared below.
                packet.Header.HeaderLength = (byte)(RUDPConstants.RUDP_HEADER_LEN / 2);
                packet.ClearPayload();
            }
            return packet;
        }

        public static List<RUDPPacket> MakeDataPackets(RUDPConnection connection, byte[] buf, int offset, int size) {
            // Chunks hold up to MAX_PACKET_DATA_SIZE bytes; for example, 2500 bytes with a maximum
            // of 1000 gives 1000 and 1000 with FRG set, then 500 without. A buffer exactly at the
            // maximum gives one unfragmented packet, and because the loop runs at least once, a
            // size of zero gives one empty packet.
            List<RUDPPacket> packetList = new List<RUDPPacket>();
            int currentPacketSize = 0;
            bool frag = false;
            int pointer = offset;
            int maxOffset = offset + size;
            RUDPPacket packet = null;

            do {
                if ((maxOffset - pointer) > connection.MAX_PACKET_DATA_SIZE) {
                    currentPacketSize = connection.MAX_PACKET_DATA_SIZE;
                    frag = true;
                }
                else {
                    currentPacketSize = maxOffset - pointer;
                    frag = false;
                }

                packet = MakeDataPacket(connection, buf, pointer, currentPacketSize, frag);
                packetList.Add(packet);
                pointer += currentPacketSize;
            } while (pointer < maxOffset);

            return packetList;
        }

        private static RUDPPacket MakeDataPacket(RUDPConnection connection, byte[] buffer, int offset, int size, bool frag) {
            // ACK is set so every data packet also carries LAST_RCVD_SEQN as its acknowledgement
            // number; the sequence number is whatever NEXT_SENT_SEQN returns for this call.
            RUDPPacket packet = newRUDPPacket(false);

            packet.Header.SYN = false;
            packet.Header.ACK = true;
            packet.Header.EAK = false;
            packet.Header.RST = false;
            packet.Header.NUL = false;
            packet.Header.FRG = frag;
            packet.Header.VER = RUDPConstants.RUDP_HEADER_VER;
            packet.Header.SequenceNumber = connection.NEXT_SENT_SEQN;
            packet.Header.AcknowledgementNumber = connection.LAST_RCVD_SEQN;
            // The header length is the fixed header only, in two-byte units.
            packet.Header.HeaderLength = (byte)(RUDPConstants.RUDP_HEADER_LEN / 2);

            // The payload is a new array holding a copy of the slice, so later changes to the
            // caller's buffer do not alter queued packets.
            packet.PayloadData.Data = new byte[size];
            System.Array.Copy(buffer, offset, packet.PayloadData.Data, 0, size);

            return packet;
        }

        private static RUDPPacket newRUDPPacket(bool syn) => new RUDPPacket(syn);
    }
}
