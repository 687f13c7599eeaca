/*
 * Adapts the link core to RNL framing, where there is no handshake, no per-message ack and fixed
 * transaction IDs. Connect only opens the pipe and marks the link running. Sends write straight to
 * the pipe without pipeLock. The receive loop reads a fixed-size header and then the body, and
 * passes replies to the pending-request pool and broadcasts to this class's listener. It polls
 * only while a listener is registered.
 */
using System;
using System.Threading;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common;
using Pritatro.Common.CustomException;
using CommonCommunicationError;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Overrides the virtual send, receive and dispatch steps of NLCore; the listener field,
    /// IsListening and ReceiveBroadcastDataMessage here are separate from the base class's private
    /// ones.
    /// </summary>
    internal class RNLCore : NLCore
    {
        private Action<object, EventArgs> BroadcastDataMessageReceived;

        public RNLCore()
            : base()
        {
            // RNL packets are never acked, so the base ack wait and auto-ack paths do not apply.
            needAck = false;
        }

        /// <summary>
        /// Hides the base method rather than overriding it; the RNL receive loop and dispatch read
        /// only the field set here.
        /// </summary>
        public void RegisterBroadcastMessageListener(Action<object, EventArgs> broadcastDataMessageReceived)
        {
            this.BroadcastDataMessageReceived = broadcastDataMessageReceived;
        }

        /// <summary>
        /// No master discovery, authentication or device init takes place; an open pipe is enough
        /// to mark the link running.
        /// </summary>
        public override void Connect(ICommunicationPipe communicationPipe)
        {
            aborted = false;
            stopped = true;

            this.communicationPipe = communicationPipe;

            CommonCommunicationErrorHelper.CheckIfParameterIsNull(communicationPipe, CommonCommunicationErrorCode.CommunicationInternalError);

            if (!this.communicationPipe.IsOpen)
                this.communicationPipe.OpenPort(NLConstants.XnlOpenPortTimeout);

            XnlTrace.WriteLine("NL Connected!");

            stopped = false;
        }

        /// <summary>
        /// Every request uses the same NLConstants.RnlTransactionID, so the pool has a single key
        /// for all RNL requests and the caller waits on that returned value.
        /// </summary>
        public override ushort SendDataMessage(byte[] buffer, int bufferLength)
        {
            CommonCommunicationErrorHelper.CheckIfParameterIsNull(communicationPipe, CommonCommunicationErrorCode.CommunicationInternalError);

            XnlPacket packet = null;

            packet = new XnlPacket(NLProtocolType.Rnl);

            packet.payloadLength = (uint)bufferLength;
            packet.opcode = (ushort)RnlOpcodes.DataMessage;
            packet.payload = new byte[bufferLength];
            Buffer.BlockCopy(buffer, 0, packet.payload, 0, bufferLength);
            packet.transactionID = NLConstants.RnlTransactionID;

            // Add the request packet to the pool before sending so that we can always
            // receive the ack packet in the worker thread.
            pendingRequestsPool.Add(packet);

            // Up to three writes; since there is no ack wait, only an exception from the pipe
            // write or an aborted link causes a retry.
            int i = 0;

            while (i < 3)
            {
                try
                {
                    SendDataMessage(packet); // send out
                }
                catch (CommonException)
                {
                    i += 1;

                    if (i == 3)
                        throw;

                    continue;
                }

                break;
            }

            return packet.transactionID;
        }

        /// <summary>
        /// Broadcasts are not added to the pending pool because no reply is tracked for them; they
        /// use RnlBcstTransactionID.
        /// </summary>
        public override ushort SendBroadcastDataMessage(byte[] buffer, int bufferLength)
        {
            CommonCommunicationErrorHelper.CheckIfParameterIsNull(communicationPipe, CommonCommunicationErrorCode.CommunicationInternalError);

            XnlPacket packet = null;

            packet = new XnlPacket(NLProtocolType.Rnl);

            packet.payloadLength = (uint)bufferLength;
            packet.opcode = (ushort)RnlOpcodes.BroadcastMessage;
            packet.payload = new byte[bufferLength];
            Buffer.BlockCopy(buffer, 0, packet.payload, 0, bufferLength);
            packet.transactionID = NLConstants.RnlBcstTransactionID;
           
            int i = 0;

            while (i < 3)
            {
                try
                {
                    SendDataMessage(packet);
                }
                catch (CommonException)
                {
                    i += 1;

                    if (i == 3)
                        throw;

                    continue;
                }

                break;
            }

            return packet.transactionID;
        }

        /// <summary>
        /// Just writes the packet; the base ack wait is skipped.
        /// </summary>
        protected override void SendDataMessage(XnlPacket packet)
        {
            SendToDevice(packet);
        }

        /// <summary>
        /// Same three-try wait as the base version: up to three times the timeout before the last
        /// exception is rethrown.
        /// </summary>
        public override byte[] ReceiveDataMessage(ushort requireTransitionID, int timeout)
        {
            int i = 0;

            XnlPacket packet = null;
            while (i < 3)
            {
                try
                {
                    packet = ReceiveDataMessageResponse(requireTransitionID, timeout);
                }
                catch (CommonException)
                {
                    i += 1;

                    if (i == 3)
                        throw;

                    continue;
                }

                break;
            }

            int length = (int)packet.payloadLength;
            byte[] buffer = new byte[length];
            Buffer.BlockCopy(packet.payload, 0, buffer, 0, length);

            return buffer;
        }

        /// <summary>
        /// Waits for any RNL BroadcastMessage and, unlike the base version, leaves the master and
        /// target addresses unchanged.
        /// </summary>
        protected override void ReceiveMasterStatusBroadcast()
        {
            XnlPacket packet = new XnlPacket(NLProtocolType.Rnl);

            try
            {
                while ((packet == null) ||
                    // only check the op code
                    ((RnlOpcodes)packet.opcode != RnlOpcodes.BroadcastMessage))
                {
                    packet = ReadFromDevice(500);
                }
            }
            catch (CommonException ce)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.CommunicationXnlNoMasterStatusBroadcast, ce);
            }

            // Only a MasterStatusBroadcast over XNL is valid
            if (packet.protocolID != XnlProtocol.Xnl)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.CommonCommunicationCommunicationFormatError);
            }
        }

        /// <summary>
        /// Unlike the base loop, it reads only while a listener is registered and at least 12 bytes
        /// are waiting, and it sleeps for the given timeout between polls.
        /// </summary>
        public override void StartAsyncReceiveDataPackets(int timeout)
        {
            ReceiveDataDelegate d = (recieveTimeout) =>
            {
                XnlTrace.WriteLine("StartAsyncReceiveDataPackets");

                while (!stopped)
                {
                    if (IsListening() && (this.communicationPipe.AvailableReadBytesCount >= 12))
                    {
                        try
                        {
                            XnlPacket packet = ReadFromDevice(timeout);
                            if (packet != null)
                            {
                                DispatchMessage(packet);
                            }
                        }
                        // This catch is in place to catch any pipe communication errors that
                        // my occur during the StartAsyncReceiveDataPackets
                        catch (Exception ex)
                        {
                            XnlTrace.WriteLine(ex.Message);
                        }
                    }

                    pollerWaitHandle.WaitOne(timeout);
                }
            };

            receiveAsyncResult = d.BeginInvoke(timeout, null, null);
        }

        /// <summary>
        /// No pipeLock here, so sends from callers can overlap with reads in the receive loop.
        /// </summary>
        protected override void SendToDevice(XnlPacket xnlPacket)
        {
            if (aborted)
                throw new CommonCommunicationException(CommonCommunicationErrorCode.CommunicationConnectionAborted);

            byte[] buffer = xnlPacket.ToBytes();

            XnlTrace.WriteLine("Communication Pipe Send:" + xnlPacket.ToString());
            communicationPipe.SendData(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Reads exactly RnlHeaderSize bytes with the given timeout, takes the payload length from
        /// the header, then reads that many body bytes; for example a header giving length 6 leads
        /// to a 6-byte body read.
        /// </summary>
        protected override XnlPacket ReadFromDevice(int timeOut)
        {
            if (aborted)
                throw new CommonCommunicationException(CommonCommunicationErrorCode.CommunicationConnectionAborted);

            XnlPacket packet = null;

            byte[] header = new byte[NLConstants.RnlHeaderSize];
            // A short header read returns null, so callers treat a partial header the same as no
            // data.
            if (communicationPipe.ReceiveData(header, 0, timeOut, NLConstants.RnlHeaderSize) != NLConstants.RnlHeaderSize)
            {
                return null;
            }

            packet = new XnlPacket(NLProtocolType.Rnl);
            packet.ReadHeaderFromBytes(header);

            int length = (int)packet.payloadLength;
            // A packet is returned only when the payload length is above zero and the full body
            // was read; a header-only packet or a short body read gives null.
            if (length > 0)
            {
                byte[] body = new byte[length];

                if (communicationPipe.ReceiveData(body, 0, -1, length) == length)
                {
                    packet.ReadBodyFromBytes(body);

                    XnlTrace.WriteLine("Communication Pipe Receive: " + packet.ToString());

                    return packet;
                }
            }

            return null;
        }

        /// <summary>
        /// Replies go to the pending pool for ReceiveDataMessage, broadcasts go to the listener,
        /// and other opcodes are dropped.
        /// </summary>
        protected override void DispatchMessage(XnlPacket packet)
        {
            switch ((RnlOpcodes)packet.opcode)
            {
                case RnlOpcodes.DataMessageReply:
                    XnlTrace.WriteLine("Receive Thread - DispatchMessage: DataMessage Recieved: " + packet.ToString());
                    pendingRequestsPool.ResponseReceived(packet);
                    break;
                case RnlOpcodes.BroadcastMessage:
                    XnlTrace.WriteLine("Receive Thread - DispatchMessage: BroadcastMessage Recieved: " + packet.ToString());
                    ReceiveBroadcastDataMessage(packet);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Wraps the packet in RNL event args and calls the listener on the receive-loop thread
        /// with a null sender.
        /// </summary>
        private void ReceiveBroadcastDataMessage(XnlPacket packet)
        {
            if (this.BroadcastDataMessageReceived != null)
            {
                RnlBrdcstMsgEventArgs eventArgs = new RnlBrdcstMsgEventArgs();
                eventArgs.packet = packet;

                this.BroadcastDataMessageReceived(null, eventArgs);
            }
        }

        private bool IsListening()
        {
            return (this.BroadcastDataMessageReceived != null);
        }
    }
}
