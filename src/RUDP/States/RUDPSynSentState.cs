/*
 * Runs the client side of the handshake after a SYN was sent. A SYN_ACK that acknowledges the
 * initial sequence number takes the server's sequence number and applies the server's session
 * parameters. It then sends the final ACK, switches to OPEN and completes the pending connect with
 * Success. A refusal, a stray ACK or anything else moves the connection to CLOSE and fails the
 * connect, and exceptions raised while handling a packet are thrown on to the caller after that.
 * Only segments flagged ACK or RST may be sent in this state.
 */
using Pritatro.Common.Communication.CommonUtil;
using CommonCommunicationError;
using System;

namespace Pritatro.Common.Communication.RUDP.States
{
    internal class RUDPSynSentState : RUDPStateBase
    {
        private static IRUDPState _singleton;

        public static IRUDPState Instance()
        {
            if (_singleton == null)
            {
                _singleton = new RUDPSynSentState();
            }
            return _singleton;
        }

        private RUDPSynSentState()
        {
            SockState = RUDPSockState.SYN_SENT;
        }

        public override void Receive(RUDPConnection connection, RUDPPacket packet)
        {
            try
            {
                var packetType = packet.PacketType;
                // Both the type and the acknowledgement number must match. A SYN_ACK whose
                // acknowledgement is not INIT_SENT_SEQN falls through to the unknown-packet branch
                // and fails the connect.
                if (packetType == RUDPACKFlags.SYN_ACK &&
                        packet.Header.AcknowledgementNumber == connection.INIT_SENT_SEQN)
                {
                    // Reset the transmission timer flag
                    if (connection.LAST_SENT_TIME >= 1)
                    {
                        // Clears the flag that the close state set to 1 when it sent the SYN.
                        connection.LAST_SENT_TIME = -1;
                    }

                    // Update the received sequence numbers and open the connection
                    connection.INIT_RCVD_SEQN = packet.Header.SequenceNumber;
                    // Both numbers start at the server's sequence number, so OPEN expects the
                    // first DATA to carry one more: a SYN_ACK with 0x1200 makes 0x1201 the next
                    // segment accepted.
                    connection.LAST_RCVD_SEQN = packet.Header.SequenceNumber;

                    // Parameters are settled before Acknowledge switches to OPEN and releases the
                    // waiting connect, so the caller sees the negotiated values.
                    NegotiateSessionParamsForClient(connection, packet);

                    Acknowledge(connection);

                    // Mark HandShakePacket as ACKednowledged.
                    packet.IsACKed = true;
                    // In receiver callback, the state changes to open state.
                }
                else if (packetType == RUDPACKFlags.RST_ACK)
                {
                    // An RST_ACK for the SYN is a refusal and fails the connect with
                    // ServerRefusedConnection without throwing. One for any other number throws,
                    // and the catch below fails the connect with ConnectFail.
                    if (packet.Header.AcknowledgementNumber == connection.INIT_SENT_SEQN)
                    {
                        TraceLogger.Instance.WriteError("Server refuse the connection!");
                        connection.ChangeState(RUDPCloseState.Instance());
                        connection.ConnectAsyncResult.SetAsFailed(RUDPReplyResult.RUDPReply_ServerRefusedConnection);
                    }
                    else
                    {
                        TraceLogger.Instance.WriteError("RUDP: Received RST packet for the unknown SN<{0}>!", packet.Header.AcknowledgementNumber);
                        throw new CommonCommunicationException(
                                CommonCommunicationErrorCode.CCC_RUDP_CONNECTION_ReceivedRSTForUnknownSN);
                    }
                }
                else if (packetType == RUDPACKFlags.ACK &&
                        packet.Header.AcknowledgementNumber != connection.INIT_SENT_SEQN)
                {
                    var replyPacket = RUDPPacketHelper.MakeRSTPacket(connection);
                    // The reset carries the stray acknowledgement plus one: an ACK numbered 0x0040
                    // gets an RST with sequence 0x0041 and the default acknowledgement number.
                    replyPacket.Header.SequenceNumber = (ushort)(packet.Header.AcknowledgementNumber + 1);
                    replyPacket.Header.AcknowledgementNumber = RUDPConstants.DEFAULT_SEQ_ACK_NUM;

                    // Echo of the unknown datagram
                    if (connection.Send(replyPacket) != replyPacket.PacketLength)
                    {
                        throw new CommonCommunicationException(
                            CommonCommunicationErrorCode.CCC_RUDP_CONNECTION_FailedToSendRSTFailureOnClose);
                    }
                    // The state moves to CLOSE only after the reset is sent in full; a short send
                    // throws instead, and the catch fails the connect.
                    connection.ChangeState(RUDPCloseState.Instance());
                    connection.ConnectAsyncResult.SetAsFailed(RUDPReplyResult.RUDPReply_ConnectFail);
                }
                else
                {
                    // Also reached by an ACK that does acknowledge INIT_SENT_SEQN, by a mismatched
                    // SYN_ACK, and by DATA or any other type.
                    TraceLogger.Instance.WriteError("RUDP: Unknown packet!");
                    throw new CommonCommunicationException(
                                CommonCommunicationErrorCode.CCC_RUDP_CONNECTION_ReceivedUnknownPacket);
                }
            }
            catch (Exception ex)
            {
                TraceLogger.Instance.WriteError("RUDP: Connection failed!");

                // Errors from this cleanup are swallowed so that the original exception is the one
                // rethrown, with its stack trace kept.
                try
                {
                    connection.ChangeState(RUDPCloseState.Instance());
                    connection.ConnectAsyncResult.SetAsFailed(RUDPReplyResult.RUDPReply_ConnectFail);
                }
                catch
                {
                }
                throw;
            }
        }

        /// <summary>
        /// Sends the final ACK of the handshake. Only a full send moves the connection to OPEN and
        /// completes the connect; a short one throws.
        /// </summary>
        public override void Acknowledge(RUDPConnection connection)
        {
            var replyPacket = RUDPPacketHelper.MakeACKPacket(connection, null);

            if (connection.Send(replyPacket) != replyPacket.PacketLength)
            {
                throw new CommonCommunicationException(
                        CommonCommunicationErrorCode.CCC_RUDP_CONNECTION_FailedToSendRSTFailureOnClose);
            }

            connection.ChangeState(RUDPOpenState.Instance());
            connection.ConnectAsyncResult.SetAsCompleted(RUDPReplyResult.RUDPReply_Success);
        }

        public override int Send(RUDPConnection connection, RUDPPacket packet)
        {
            // Checks the header flags, not the packet type, so any segment with ACK or RST set
            // passes. Others are logged and reported as 0 bytes without the packet being marked
            // failed.
            if ((packet.Header.ACK == true) || (packet.Header.RST == true))
            {
                return connection.RUDPSendTo(packet);
            }
            TraceLogger.Instance.WriteVerbose("RUDP: Try to send the non-ACK|RST<{0:x}> segment in SYN_SENT, just drop it", packet.Header.SequenceNumber);
            return 0;
        }

        /// <summary>
        /// Closing during the handshake sends nothing to the server: the connection goes straight
        /// to CLOSE and the close completes with Success.
        /// </summary>
        public override void Close(RUDPConnection connection)
        {
            TraceLogger.Instance.WriteVerbose("RUDP: Failed to handshake, disconnecting...");
            connection.ChangeState(RUDPCloseState.Instance());
            connection.CloseAsyncResult.SetAsCompleted(RUDPReplyResult.RUDPReply_Success);
        }

        /// <summary>
        /// Updates connection.ConfigParams in place from the SYN_ACK payload. The server's MSS is
        /// only logged when it differs and is not adopted. Algorithm 3 raises each local value to
        /// the server's when the server's is larger. Algorithm 2 takes every server value, retry
        /// curve shape included. Any other algorithm leaves the session parameters as they are.
        /// Server times are multiplied by RUDP_TIMER_UNIT before use, but retry counts are not.
        /// </summary>
        private static void NegotiateSessionParamsForClient(RUDPConnection connection, RUDPPacket packet)
        {
            // maximal_fragment_size
            if (packet.PayloadHandshake.SYN_SECTION != null)
            {
                if (connection.ConfigParams.SynNegociateParameters.maximal_fragment_size !=
                    packet.PayloadHandshake.SYN_SECTION.MSS)
                {
                    TraceLogger.Instance.WriteInfo("RUDP: The server return the different MSS{0} with the client{1}.",
                        packet.PayloadHandshake.SYN_SECTION.MSS,
                        connection.ConfigParams.SynNegociateParameters.maximal_fragment_size);
                }
            }

            // Session Parameters Section
            if (packet.PayloadHandshake.SESSION_PARAMS_SECTION != null)
            {
                if (connection.ConfigParams.NegotiationAlgorithm == 3)
                {
                    // Max Number of Retries
                    if (connection.ConfigParams.MaxNumberofRetries <
                        packet.PayloadHandshake.SESSION_PARAMS_SECTION.Max_Number_of_Retries)
                    {
                        // For example, 3 local retries against 5 from the server gives 5, while 7
                        // local against 5 keeps 7.
                        connection.ConfigParams.MaxNumberofRetries =
                            packet.PayloadHandshake.SESSION_PARAMS_SECTION.Max_Number_of_Retries;
                    }

                    // Time between Retries
                    if (connection.ConfigParams.TimeBetweenRetries <
                        packet.PayloadHandshake.SESSION_PARAMS_SECTION.Time_Between_Retries * RUDPConstants.RUDP_TIMER_UNIT)
                    {
                        // Both values are replaced only when the server's time between retries is
                        // larger. The maximum is then taken from the server whether it is larger
                        // or not.
                        connection.ConfigParams.MaxTimeBetweenRetries =
                            packet.PayloadHandshake.SESSION_PARAMS_SECTION.Max_Time_Between_Retries * RUDPConstants.RUDP_TIMER_UNIT;
                        connection.ConfigParams.TimeBetweenRetries =
                            packet.PayloadHandshake.SESSION_PARAMS_SECTION.Time_Between_Retries * RUDPConstants.RUDP_TIMER_UNIT;
                    }

                    // Inactivity Timeout
                    if (connection.ConfigParams.InactivityTimeout <
                        packet.PayloadHandshake.SESSION_PARAMS_SECTION.Inactivity_Timeout * RUDPConstants.RUDP_TIMER_UNIT)
                    {
                        // A server Inactivity_Timeout of 30 becomes 30 × RUDP_TIMER_UNIT and
                        // replaces the local value only if that product is larger.
                        connection.ConfigParams.InactivityTimeout =
                            packet.PayloadHandshake.SESSION_PARAMS_SECTION.Inactivity_Timeout * RUDPConstants.RUDP_TIMER_UNIT;
                    }

                    // Close Wait Timeout
                    if (connection.ConfigParams.CloseWaitTimeout <
                        packet.PayloadHandshake.SESSION_PARAMS_SECTION.Close_Wait_Timeout * RUDPConstants.RUDP_TIMER_UNIT)
                    {
                        connection.ConfigParams.CloseWaitTimeout =
                            packet.PayloadHandshake.SESSION_PARAMS_SECTION.Close_Wait_Timeout * RUDPConstants.RUDP_TIMER_UNIT;
                    }
                }
                else if (
                    connection.ConfigParams.NegotiationAlgorithm == 2)
                {
                    // Max Number of Retries
                    connection.ConfigParams.MaxNumberofRetries =
                        packet.PayloadHandshake.SESSION_PARAMS_SECTION.Max_Number_of_Retries;

                    // Time between Retries
                    connection.ConfigParams.MaxTimeBetweenRetries =
                        packet.PayloadHandshake.SESSION_PARAMS_SECTION.Max_Time_Between_Retries * RUDPConstants.RUDP_TIMER_UNIT;
                    // Under algorithm 2 the server's values overwrite the local ones even when
                    // they are smaller.
                    connection.ConfigParams.TimeBetweenRetries =
                        packet.PayloadHandshake.SESSION_PARAMS_SECTION.Time_Between_Retries * RUDPConstants.RUDP_TIMER_UNIT;

                    // Inactivity Timeout
                    connection.ConfigParams.InactivityTimeout =
                        packet.PayloadHandshake.SESSION_PARAMS_SECTION.Inactivity_Timeout * RUDPConstants.RUDP_TIMER_UNIT;

                    // Close Wait Timeout
                    connection.ConfigParams.CloseWaitTimeout =
                        packet.PayloadHandshake.SESSION_PARAMS_SECTION.Close_Wait_Timeout * RUDPConstants.RUDP_TIMER_UNIT;

                    // Retry Curve Shape
                    connection.ConfigParams.RetryCurveShape = packet.PayloadHandshake.SESSION_PARAMS_SECTION.Retry_Curve_Shape;
                }
            }
        }
    }
}
