/*
 * Handles a connection that has no session. An active open sends a SYN, moves the connection to
 * SYN_SENT and waits on the packet's acknowledgement, while other outgoing segments are dropped
 * and incoming ones are ignored. Like the other states, it is a single instance shared through
 * Instance and holds no data for any one connection.
 */
using System;
using Pritatro.Common.Communication.CommonUtil;
using CommonCommunicationError;

namespace Pritatro.Common.Communication.RUDP.States
{
    internal class RUDPCloseState : RUDPStateBase
    {
        private static IRUDPState _singleton;

        public static IRUDPState Instance()
        {
            if (_singleton == null)
            {
                _singleton = new RUDPCloseState();
            }
            return _singleton;
        }

        private RUDPCloseState()
        {
            SockState = RUDPSockState.CLOSE;
        }

        public override bool ActiveOpen(RUDPConnection connection)
        {
            // creating the synchronization packet
            var packet = RUDPPacketHelper.MakeSYNPacket(connection);

            // sending the packet
            var sendReturn = connection.SendWithBlockingMode(packet);

            // for debug
            var len = packet.PacketLength;

            // Mark the transmission timer flag and keep the last sent sequence number
            // in RUDPConnection;
            connection.LAST_SENT_TIME = 1;
            connection.LAST_SENT_SEQN = connection.INIT_SENT_SEQN;

            // waiting for ConnectionResponse
            connection.ChangeState(RUDPSynSentState.Instance());
            // The state changes before receiving starts, so a SYN_ACK that arrives is handled by
            // SYN_SENT and not ignored here.
            connection.BeginReceiveFrom();
            packet.WaitACK();

            if (packet.IsACKed)
            {
                return true;
            }

            return false;
        }

        public override void PassiveOpen(RUDPConnection connection)
        {
            throw new NotImplementedException();
        }

        public override int Send(RUDPConnection connection, RUDPPacket packet)
        {
            if (packet.PacketType == RUDPACKFlags.SYN)
            {
                return connection.RUDPSendTo(packet);
            }
            TraceLogger.Instance.WriteVerbose("RUDP: Try to send the non-SYN<{0:x}> segment in CLOSE state, just drop it", packet.Header.SequenceNumber);

            // The packet is marked failed and 0 bytes are reported as sent.
            packet.SetTransmissionFailed();
            return 0;
        }

        public override void Receive(RUDPConnection connection, RUDPPacket packet)
        {
            TraceLogger.Instance.WriteVerbose("RUDP: Received packet<{0:x}> in CLOSE state, just ignore it", packet.Header.SequenceNumber);
        }

        public override void Close(RUDPConnection connection)
        {
            // Closing a connection that is already closed completes the close request at once with
            // Success.
            connection.CloseAsyncResult.SetAsCompleted(RUDPReplyResult.RUDPReply_Success);
        }

        public override void ChangeState(RUDPConnection connection, IRUDPState state)
        {
            // A move to CLOSE_WAIT is dropped so that a closed connection stays closed; every
            // other target goes to the connection through the base.
            if (state.SockState == RUDPSockState.CLOSE_WAIT)
            {
                return;
            }
            base.ChangeState(connection, state);
        }
    }
}
