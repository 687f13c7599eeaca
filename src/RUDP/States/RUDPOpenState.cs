/*
 * Carries an established session. Outgoing DATA gets the next sequence number and carries the last
 * received one as its acknowledgement, and incoming DATA is accepted strictly in order. A local
 * Close, or a received RST or RST_ACK, moves the connection to CLOSE_WAIT.
 */
using System.Threading;
using Pritatro.Common.Communication.CommonUtil;
using CommonCommunicationError;

namespace Pritatro.Common.Communication.RUDP.States
{
    internal class RUDPOpenState : RUDPStateBase
    {
        private static IRUDPState _singleton;

        public static IRUDPState Instance()
        {
            if (_singleton == null)
            {
                _singleton = new RUDPOpenState();
            }
            return _singleton;
        }

        private RUDPOpenState()
        {
            SockState = RUDPSockState.OPEN;
        }

        public override void Close(RUDPConnection connection)
        {
            // We continue reply to retransmitted data seg in CLOSE_WAIT state before we have got RST_ACK;
            Thread.Sleep(1000);

            var packet = RUDPPacketHelper.MakeRSTPacket(connection);
            // A short send throws before the state changes, so the connection stays OPEN if the
            // RST did not go out in full.
            if (connection.RUDPSendTo(packet) != packet.PacketLength)
            {
                throw new CommonCommunicationException(
                    CommonCommunicationErrorCode.CCC_RUDP_CONNECTION_FailedToSendRSTFailureOnClose);
            }
            connection.ChangeState(RUDPCloseWaitState.Instance());
        }

        public override int Send(RUDPConnection connection, RUDPPacket packet)
        {

            if (packet.PacketType == RUDPACKFlags.DATA)
            {
                // Sequence and acknowledgement numbers are stamped only on DATA. With
                // NEXT_SENT_SEQN at 0x0010, the packet carries 0x0010 and the next DATA gets
                // 0x0011; other types go out with the numbers they were built with.
                packet.Header.SequenceNumber = connection.NEXT_SENT_SEQN;
                packet.Header.AcknowledgementNumber = connection.LAST_RCVD_SEQN;

                connection.NEXT_SENT_SEQN++;
            }

            return connection.RUDPSendTo(packet);
        }

        public override void Receive(RUDPConnection connection, RUDPPacket packet)
        {
            var packetType = packet.PacketType;

            switch (packetType)
            {
                case RUDPACKFlags.ACK:
                case RUDPACKFlags.DATA:
                case RUDPACKFlags.RST:
                case RUDPACKFlags.RST_ACK:
                case RUDPACKFlags.NUL:
                case RUDPACKFlags.NUL_ACK:
                {
                    if (packetType == RUDPACKFlags.RST || packetType == RUDPACKFlags.RST_ACK)
                    {
                        connection.ChangeState(RUDPCloseWaitState.Instance());
                        // Only an incoming RST starts the close-wait timer here; the local Close
                        // path changes state without it.
                        connection.SetCloseWaitTimer();
                        return;
                    }
                    else if (packetType == RUDPACKFlags.DATA)
                    {
                        // Only the next segment in sequence is taken, counting across the 16-bit
                        // wrap. A later one is left unacknowledged for the peer to send again in
                        // order, so a lost first fragment is never skipped; an earlier one is a
                        // duplicate.
                        if (packet.Header.SequenceNumber == (ushort)(connection.LAST_RCVD_SEQN + 1))
                        {
                            // LAST_RCVD_SEQN moves before the packet is queued, and Send stamps it
                            // as the acknowledgement number of outgoing DATA.
                            connection.LAST_RCVD_SEQN = packet.Header.SequenceNumber;
                            connection.AddIncomingPacket(packet);

                            RUDPConnection.InstallDelayACKTimers(packet);
                        }
                        else if ((short)(packet.Header.SequenceNumber - connection.LAST_RCVD_SEQN) > 0)
                        {
                            // Worked cases with LAST_RCVD_SEQN at 5. Packet 6 is taken. Packet 8
                            // gives (short)3 and is dropped here without reply. Packet 3 gives
                            // (short)-2 and is acknowledged again below. With LAST_RCVD_SEQN at
                            // 0xFFFF, packet 0 is the next one.
                            return;
                        }
                        else
                        {
                            TraceLogger.Instance.WriteVerbose(
                                    "Receive the duplicated retransmission packet<{0:X}>, resend ACK.",
                                    packet.Header.SequenceNumber);
                            connection.SendACK(packet);
                            // Each duplicate that is acknowledged again is counted in the
                            // connection's benchmark.
                            connection.Benchmark.RUDP_TOTAL_REACK_TIMES++;

                            return;
                        }
                    }

                    if (packetType == RUDPACKFlags.DATA ||
                            packetType == RUDPACKFlags.RST ||
                            packetType == RUDPACKFlags.RST_ACK ||
                            packetType == RUDPACKFlags.NUL ||
                            packetType == RUDPACKFlags.NUL_ACK)
                    {
                        // A bare ACK skips this check; in-order DATA, NUL and NUL_ACK reach it.
                        connection.CheckForIntegratedUserData();
                    }
                }
                break;
                // A SYN_ACK and any type not listed above are ignored in OPEN.
                case RUDPACKFlags.SYN_ACK:
                    break;
                default:
                    break;
            }
        }
    }
}
