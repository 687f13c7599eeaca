/*
 * Manages an XNL link to a device over a communication pipe. Connect opens the pipe and runs the
 * handshake in order: find the master's address, get and answer an authentication challenge,
 * request a connection, then wait for device-init broadcasts. After that a background loop started
 * by StartAsyncReceiveDataPackets reads packets and sends them to the pending-request pool or to
 * the registered broadcast listener. Callers pair SendDataMessage with ReceiveDataMessage by
 * transaction ID. Pipe reads and writes are serialized by pipeLock, and state such as addresses,
 * needAck and stopped is shared between the caller thread and the receive loop.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using Pritatro.Common.Communication.CommunicationPipe;
using XnlAuthentication;
using Pritatro.Common.CustomException;
using Pritatro.Common.Communication.CommonUtil;
using CommonCommunicationError;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Implements IDisposable with a finalizer; RNLCore derives from it and overrides the virtual
    /// send, receive and dispatch steps.
    /// </summary>
    internal class NLCore : IDisposable
    {
        /// <summary>
        /// Signature used to run the receive loop asynchronously through BeginInvoke.
        /// </summary>
        protected delegate void ReceiveDataDelegate(int timeout);

        #region Fields

        /// <summary>
        /// Compared with the first two payload bytes read big-endian, as computed in
        /// CheckDeviceInitStatusBroadcast and DeviceInitialize.
        /// </summary>
        private const int DeviceInitStatusBroadcastOpcode = 0xB400;

        /// <summary>
        /// Held around every pipe send and receive so the receive loop and caller threads never
        /// interleave bytes on the pipe.
        /// </summary>
        readonly object pipeLock = new object();
        private readonly NLProtocolType NLType;
        private bool disposed;

        protected ICommunicationPipe communicationPipe;

        /// <summary>
        /// True until Connect finishes; the receive loop runs only while it is false, so it must be
        /// started after Connect.
        /// </summary>
        protected bool stopped;
        /// <summary>
        /// Once set by Disconnect(true), SendToDevice and ReadFromDevice throw ConnectionAborted
        /// until the next Connect clears it.
        /// </summary>
        protected bool aborted;

        /// <summary>
        /// Assigned from the connection reply; forms the high byte of every transaction ID built by
        /// UpdateTransactionID.
        /// </summary>
        private byte transactionIdBase;
        private byte transactionIDCounter;
        private ushort transactionID;
        private ushort xnlMasterAddress;
        private ushort xnlTargetAddress;
        private ushort xnlDeviceAddress;
        private ushort xnlLogicalAddress;
        /// <summary>
        /// Address handed out in the authentication key reply; the connection request is sent for
        /// it and the reply must be addressed to it.
        /// </summary>
        private ushort tempXnlAddress;
        /// <summary>
        /// Address of the second board, set only by CheckDualBoard; SetTarget switches
        /// xnlTargetAddress to it.
        /// </summary>
        private ushort xnlRepeaterRxAddress;

        /// <summary>
        /// When true, each received DataMessage is acknowledged and each sent one waits for an ack;
        /// the connection reply flags decide it.
        /// </summary>
        protected bool needAck;

        /// <summary>
        /// Matches requests with their acks and responses by transaction ID; filled by callers and
        /// completed by the receive loop.
        /// </summary>
        protected PendingRequestsPool pendingRequestsPool;
        protected IAsyncResult receiveAsyncResult;
        /// <summary>
        /// Used by the receive loop as a timed sleep between polls.
        /// </summary>
        protected AutoResetEvent pollerWaitHandle;

        /// <summary>
        /// Counter kept in the range 0 to 6 by UpdateXnlFlag and stamped on outgoing data messages.
        /// </summary>
        private byte xnlFlag;

        private bool isDualBoard = false;

        /// <summary>
        /// Holds the answer to the device challenge from the auth key reply until the connection
        /// reply has been validated against it.
        /// </summary>
        private byte[] encryptedValue;

        private Action<object, EventArgs> xnlBroadcastDataMessageReceived;

        #endregion

        #region Constructor

        public NLCore()
        {
            NLType = NLProtocolType.Xnl;

            communicationPipe = null;

            xnlMasterAddress = 0;
            xnlDeviceAddress = 0;
            xnlLogicalAddress = 0;
            xnlTargetAddress = xnlMasterAddress;
            xnlRepeaterRxAddress = 0;
            xnlFlag = 0;
            tempXnlAddress = 0;
            // 255 is replaced by the first UpdateTransactionID call before any data message is
            // sent.
            transactionID = 255;
            encryptedValue = null;

            pendingRequestsPool = new PendingRequestsPool();
            isDualBoard = false;

            // Starts stopped so no receive loop can run before a connection exists.
            stopped = true;
            pollerWaitHandle = new AutoResetEvent(false);
            receiveAsyncResult = null;

            needAck = true;
        }

        ~NLCore()
        {
            Dispose(false);
        }

        #endregion

        #region Connect/Disconnect

        /// <summary>
        /// The handshake steps are separate methods that read and write shared fields, so their
        /// order matters: the auth request needs xnlMasterAddress, the connection request needs
        /// tempXnlAddress and encryptedValue, and device init needs xnlDeviceAddress from the
        /// connection reply.
        /// </summary>
        public virtual void Connect(ICommunicationPipe communicationPipe)
        {
            aborted = false;
            stopped = true;

            this.communicationPipe = communicationPipe;

            // The field is assigned before this check, so a null argument still leaves
            // communicationPipe null when the check fails.
            CommonCommunicationErrorHelper.CheckIfParameterIsNull(communicationPipe, CommonCommunicationErrorCode.CommunicationInternalError);

            if (!this.communicationPipe.IsOpen)
                this.communicationPipe.OpenPort(NLConstants.XnlOpenPortTimeout);

            // A master that broadcasts on its own is accepted first; only if none is read is it
            // queried explicitly and the query retried.
            try
            {
                ReceiveMasterStatusBroadcast();
            }
            catch (CommonException)
            {
                MultiTry(SendDeviceMasterQuery, ReceiveMasterStatusBroadcast);
            }

            // Each MultiTry pair resends the request on every retry, so a lost request or reply
            // costs one round trip, not the whole connect.
            MultiTry(SendAuthenticationKeyRequest, ReceiveAuthenticationKeyReply);
            MultiTry(SendConnectionRequest, ReceiveConnectionReply);
            // Any failure after NLConstants.XnlRetries attempts leaves stopped true and propagates
            // to the caller.
            MultiTry(DeviceInitialize);

            XnlTrace.WriteLine("NL Connected!");

            stopped = false;
        }

        /// <summary>
        /// Stops the receive loop and waits up to 5000 ms for it to end; the pipe stays open until
        /// Dispose.
        /// </summary>
        public void Disconnect(bool aborted)
        {
            this.aborted = aborted;

            stopped = true;

            // The loop only sees stopped after its current poll wait, so the wait here covers that
            // delay; after 5 s the handle is dropped anyway.
            if (receiveAsyncResult != null)
            {
                receiveAsyncResult.AsyncWaitHandle.WaitOne(5000);
                receiveAsyncResult = null;
            }
        }

        #endregion

        #region SendMessage/ReceiveMessage

        /// <summary>
        /// Copies the caller's bytes into an XCMP data message addressed from the device to the
        /// current target, sends it up to three times, and returns the transaction ID the caller
        /// later passes to ReceiveDataMessage.
        /// </summary>
        public virtual ushort SendDataMessage(byte[] buffer, int bufferLength)
        {
            CommonCommunicationErrorHelper.CheckIfParameterIsNull(communicationPipe, CommonCommunicationErrorCode.CommunicationInternalError);

            XnlPacket packet = null;

            // Both counters advance once per call, even if every send attempt then fails.
            UpdateTransactionID();
            UpdateXnlFlag();

            packet = new XnlPacket(NLProtocolType.Xnl);

            packet.payloadLength = (ushort)bufferLength;
            packet.payload = new byte[bufferLength];
            Buffer.BlockCopy(buffer, 0, packet.payload, 0, bufferLength);
            packet.opcode = (ushort)XnlOpcodes.DataMessage;
            packet.protocolID = XnlProtocol.Xcmp;
            packet.xnlFlags = xnlFlag;
            packet.destinationAddr = xnlTargetAddress;
            packet.sourceAddress = xnlDeviceAddress;
            packet.transactionID = transactionID;

            // Add the request packet to the pool before sending so that we can always
            // receive the ack packet in the worker thread.
            pendingRequestsPool.Add(packet);

            // Three attempts of the protected SendDataMessage, which includes waiting for the ack
            // when needAck is set; the third failure rethrows.
            int i = 0;
            try
            {
                while (i < 3)
                {
                    try
                    {
                        SendDataMessage(packet); // send out
                        break;
                    }
                    catch (CommonException)
                    {
                        i += 1;

                        if (i == 3)
                            throw;
                    }
                }
            }
            catch (CommonException)
            {
                // Removing the entry on final failure keeps an unanswered request from staying in
                // the pool under this transaction ID.
                pendingRequestsPool.Remove(transactionID);
                throw;
            }

            return packet.transactionID;
        }

        /// <summary>
        /// XNL has no broadcast send; RNLCore overrides this.
        /// </summary>
        public virtual ushort SendBroadcastDataMessage(byte[] buffer, int bufferLength)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Writes the packet and, with needAck set, blocks until the receive loop hands the
        /// matching DataMessageAck to the pool, so the receive loop must already be running or
        /// every attempt times out.
        /// </summary>
        protected virtual void SendDataMessage(XnlPacket packet)
        {
            SendToDevice(packet);

            if (NLType == NLProtocolType.Xnl)
            {
                if (needAck)
                {
                    // Waits DefaultTimeout plus AdditionalAckTimeout plus another 2000 ms; a null
                    // result means no ack in that time.
                    XnlPacket ackResponsePacket = pendingRequestsPool.GetRequestAck(packet.transactionID, NLConstants.DefaultTimeout + NLConstants.AdditionalAckTimeout + 2000);
                    if (ackResponsePacket == null)
                    {
                        throw new CommonCommunicationException(CommonCommunicationErrorCode.CommunicationXnlAckTimeout);
                    }
                }
            }
        }

        /// <summary>
        /// Waits for the response stored in the pool under the given transaction ID and returns a
        /// copy of its payload.
        /// </summary>
        public virtual byte[] ReceiveDataMessage(ushort requireTransitionID, int timeout)
        {
            int i = 0;

            XnlPacket packet = null;
            // Up to three waits of the given timeout each, so a timeout of 1000 can block for
            // about 3000 ms before the last exception is rethrown.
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

            // Copies exactly payloadLength bytes, so the caller gets an array sized to the
            // message.
            int length = (int)packet.payloadLength;
            byte[] buffer = new byte[length];
            Buffer.BlockCopy(packet.payload, 0, buffer, 0, length);

            return buffer;
        }

        /// <summary>
        /// A single wait on the pool; a null result is turned into a receive-timeout exception.
        /// </summary>
        protected XnlPacket ReceiveDataMessageResponse(ushort requireTransitionID, int timeout)
        {
            XnlPacket packet = pendingRequestsPool.GetResponse(requireTransitionID, timeout);
            if (packet == null)
            {
                XnlTrace.WriteLine("CommonCommunicationErrorCode.CommunicationXnlReceiveMessageTimeout for packetID: " + requireTransitionID.ToString());
                throw new CommonCommunicationException(CommonCommunicationErrorCode.CommunicationXnlReceiveMessageTimeout);
            }

            return packet;
        }



        #endregion

        #region Utility Functions

        public bool IsDualBoard
        {
            get { return isDualBoard; }
        }

        /// <summary>
        /// Only a dual board has a second address; xnlRepeaterRxAddress is set only when
        /// CheckDualBoard found one, and the check uses the single-board error code.
        /// </summary>
        public void SetTarget(TargetBoard targetBoard)
        {
            CommonCommunicationErrorHelper.CheckIfParameterIsFalse(isDualBoard, CommonCommunicationErrorCode.CommunicationXnlIsSingleBoard);
            if (targetBoard == TargetBoard.Master)
                xnlTargetAddress = xnlMasterAddress;
            else
                xnlTargetAddress = xnlRepeaterRxAddress;
        }

        public void RegisterBroadcastMessageListener(Action<object, EventArgs> broadcastDataMessageReceived)
        {
            this.xnlBroadcastDataMessageReceived = broadcastDataMessageReceived;
        }

        #endregion

        #region Receive Thread

        /// <summary>
        /// Runs a polling loop on a BeginInvoke worker until stopped is set; Disconnect waits on
        /// the returned IAsyncResult.
        /// </summary>
        public virtual void StartAsyncReceiveDataPackets(int timeout)
        {
            ReceiveDataDelegate d = (recieveTimeout) =>
            {
                XnlTrace.WriteLine("StartAsyncReceiveDataPackets");

                while (!stopped)
                {
                    // Reads only once a full header's worth of bytes is waiting, so a poll with
                    // less data just sleeps again.
                    if (communicationPipe.AvailableReadBytesCount >= NLConstants.XnlHeaderSize)
                    {
                        try
                        {
                            // Any exception from reading or dispatching is only logged, so one bad
                            // packet or pipe error does not end the loop.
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
                            TraceLogger.Instance.WriteVerbose("StartAsyncReceiveDataPackets " + ex.Message);
                        }
                    }

                    // Sleeps BroadcastPollWaitTimeout between polls, which also bounds how quickly
                    // the loop notices stopped.
                    pollerWaitHandle.WaitOne(NLConstants.BroadcastPollWaitTimeout);
                }
            };

            receiveAsyncResult = d.BeginInvoke(timeout, null, null);
        }

        /// <summary>
        /// Sorts received packets: data messages go to the pool or the broadcast listener, acks
        /// complete pending sends, and a master status broadcast updates the master and target
        /// addresses.
        /// </summary>
        protected virtual void DispatchMessage(XnlPacket packet)
        {
            switch ((XnlOpcodes)packet.opcode)
            {
                case XnlOpcodes.DataMessage:
                    // The init-status check runs first so dual-board detection happens even when
                    // no listener is set; init broadcasts also pass the broadcast check and reach
                    // the listener when one is registered, and other broadcasts are dropped if
                    // none is.
                    if (!CheckDeviceInitStatusBroadcast(packet) && !CheckBroadcastMessage(packet))
                    {
                        XnlTrace.WriteLine("Receive Thread - DispatchMessage: DataMessage Recieved: " + packet.ToString());
                        pendingRequestsPool.ResponseReceived(packet);
                    }
                    else if (IsListening())
                    {
                        ReceiveBroadcastDataMessage(packet);
                    }
                    break;
                // Completes the wait in the protected SendDataMessage for this packet's
                // transaction ID.
                case XnlOpcodes.DataMessageAck:
                    pendingRequestsPool.RequestAckReceived(packet);
                    break;
                // Resets the target to the master, which undoes an earlier SetTarget to the second
                // board.
                case XnlOpcodes.MasterStatusBroadcast:
                    xnlMasterAddress = packet.sourceAddress;
                    xnlTargetAddress = xnlMasterAddress;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Any data message whose first payload byte is 0xB0 or higher counts as a broadcast; for
        /// example an init-status payload starting B4 00 matches.
        /// </summary>
        private bool CheckBroadcastMessage(XnlPacket packet)
        {
            return (packet.payloadLength >= 2) &&
                    (packet.payload[0] >= 0xB0);
        }

        /// <summary>
        /// Returns true only for a payload of at least two bytes whose big-endian opcode equals
        /// DeviceInitStatusBroadcastOpcode, and records dual-board info as a side effect.
        /// </summary>
        private bool CheckDeviceInitStatusBroadcast(XnlPacket packet)
        {
            if (packet.payloadLength >= 2)
            {
                // Bytes 0xB4 and 0x00 give 0xB4 * 256 + 0 = 0xB400.
                int Opcode = (packet.payload[0] * 256) + packet.payload[1];
                if (Opcode == DeviceInitStatusBroadcastOpcode)
                {
                    CheckDualBoard(packet);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Decodes the init state and device type; the state is returned for every packet, while
        /// dual-board fields change only for the case below.
        /// </summary>
        private DeviceInitType CheckDualBoard(XnlPacket packet)
        {
            DeviceType tempDeviceType;
            DeviceInitType tempInitializationState;
            XnlPacket.DecodeDeviceInitStatusBroadcastPacket(packet, out tempInitializationState, out tempDeviceType);
            // A broadcast from the master itself never marks the device as dual-board; only
            // another source that reports as RFTransceiver or Vrs does, and its address becomes
            // the second target.
            if (packet.sourceAddress != xnlMasterAddress)
            {
                if ((tempDeviceType == DeviceType.RFTransceiver) ||
                    (tempDeviceType == DeviceType.Vrs))
                {
                    TraceLogger.Instance.WriteVerbose("Dual board device detected.");
                    isDualBoard = true;
                    xnlRepeaterRxAddress = packet.sourceAddress;
                }
            }

            return tempInitializationState;
        }

        #endregion

        #region Authentication and ConnectionRequest

        /// <summary>
        /// Used only when no master status broadcast arrived unprompted, to ask the master to
        /// announce itself.
        /// </summary>
        private void SendDeviceMasterQuery()
        {
            XnlPacket packet = XnlPacket.GetDeviceMasterQueryPacket();

            SendToDevice(packet);
        }

        /// <summary>
        /// Reads and discards packets until a MasterStatusBroadcast arrives, then takes its source
        /// as both master and target address.
        /// </summary>
        protected virtual void ReceiveMasterStatusBroadcast()
        {
            XnlPacket packet = new XnlPacket(NLProtocolType.Xnl);

            try
            {
                // ReadFromDevice returns null when nothing arrived, so the loop ends only on a
                // matching packet or on an exception, which is rewrapped below so MultiTry can
                // retry.
                while ((packet == null) || ((XnlOpcodes)packet.opcode != XnlOpcodes.MasterStatusBroadcast))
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

            xnlMasterAddress = packet.sourceAddress;

            xnlTargetAddress = xnlMasterAddress;
        }

        /// <summary>
        /// Asks the master, found in the previous step, for an authentication key.
        /// </summary>
        private void SendAuthenticationKeyRequest()
        {
            XnlPacket packet = XnlPacket.GetDeviceAuthKeyRequestPacket(xnlMasterAddress);

            SendToDevice(packet);
        }

        /// <summary>
        /// Waits for the key reply addressed to xnlDeviceAddress (the constructor's value on a
        /// first connect) from the master, then stores the temporary address and the encrypted
        /// challenge.
        /// </summary>
        private void ReceiveAuthenticationKeyReply()
        {
            XnlPacket packet = new XnlPacket(NLProtocolType.Xnl);

            try
            {
                while ((packet == null) || ((XnlOpcodes)packet.opcode != XnlOpcodes.DeviceAuthKeyReply) || (packet.destinationAddr != xnlDeviceAddress) || (packet.sourceAddress != xnlMasterAddress))
                {
                    packet = ReadFromDevice(NLConstants.DefaultTimeout);
                }
            }
            catch (CommonException ce)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.CommunicationXnlNoAuthenticationKeyReply, ce);
            }

            // Only a AuthenticationKeyReply over XNL is valid
            CommonCommunicationErrorHelper.CheckIfParameterIsTrue(packet.protocolID != XnlProtocol.Xnl, CommonCommunicationErrorCode.CommonCommunicationCommunicationFormatError);

            // Update temp queried XNL address
            tempXnlAddress = (ushort)((packet.payload[0] * 256) + packet.payload[1]);

            // The reply payload holds the temporary address in bytes 0 and 1 and an 8-byte
            // challenge in bytes 2 to 9.
            byte[] tempChallenge = new byte[8];
            Buffer.BlockCopy(packet.payload, 2, tempChallenge, 0, 8);

            encryptedValue = XnlAuthenticator.EncryptAuthKey(tempChallenge);
        }

        /// <summary>
        /// Sends the encrypted challenge to the master for the temporary address received in the
        /// key reply.
        /// </summary>
        private void SendConnectionRequest()
        {
            XnlPacket packet = XnlPacket.GetDeviceConnRequestPacket(xnlMasterAddress, tempXnlAddress, 0, 10, 0, encryptedValue);

            // Send only on Master not the temp
            SendToDevice(packet);
        }

        /// <summary>
        /// Accepts only a connection reply from the master addressed to the temporary address, then
        /// takes the transaction ID base, device address and logical address from it.
        /// </summary>
        private void ReceiveConnectionReply()
        {
            // Receive the response on the actual Master
            XnlPacket packet = new XnlPacket(NLProtocolType.Xnl);

            try
            {
                // Same loop as the earlier handshake waits: unrelated packets are skipped until a
                // match arrives or reading throws.
                while ((packet == null) ||
                       ((XnlOpcodes)packet.opcode != XnlOpcodes.DeviceConnReply) ||
                       (packet.destinationAddr != tempXnlAddress) ||
                       (packet.sourceAddress != xnlMasterAddress))
                {
                    packet = ReadFromDevice(NLConstants.DefaultTimeout);
                }
            }
            catch (CommonException ce)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.CommunicationXnlNoConnectionReply, ce);
            }


            byte connectionStatus;
            byte[] connectionResponse;
            // A status other than 1 is a refusal; the decoded fields are already assigned to the
            // shared fields before that check.
            XnlPacket.DecodeDeviceConnReplyPacket(packet, out connectionStatus, out transactionIdBase, out xnlDeviceAddress, out xnlLogicalAddress, out connectionResponse);
            CommonCommunicationErrorHelper.CheckIfParameterIsTrue(connectionStatus != 1, CommonCommunicationErrorCode.CommunicationXnlConnectionRejectRefused);

            // Acks are required only when none of the ConnectionRequestNeedAckXnlFlags bits are
            // set in the reply.
            needAck = ((packet.xnlFlags & NLConstants.ConnectionRequestNeedAckXnlFlags) == 0);

            // Make sure the master is legitimate

            CommonCommunicationErrorHelper.CheckIfParameterIsFalse(XnlAuthenticator.ValidateEncryptedAuthKey(connectionResponse, encryptedValue), CommonCommunicationErrorCode.CommunicationXnlKeyValidationFailure);

            // The reference is dropped after validation, so any later connection request needs a
            // fresh key reply.
            encryptedValue.Initialize();
            encryptedValue = null;
        }

        #endregion

        #region Device Init

        /// <summary>
        /// Answers device-init broadcasts until the device reports that initialization is complete,
        /// recording dual-board info from each one.
        /// </summary>
        private void DeviceInitialize()
        {
            // Receive the response on the actual Master
            XnlPacket packet = new XnlPacket(NLProtocolType.Xnl);

            int Opcode = 0;

            try
            {
                while (true)
                {
                    // Opcode carries the payload opcode of the last packet read, so the loop keeps
                    // reading until an XCMP data message with the init-status opcode arrives.
                    while ((packet == null) ||
                        ((XnlOpcodes)packet.opcode != XnlOpcodes.DataMessage) ||
                        (packet.protocolID != XnlProtocol.Xcmp) ||
                        (Opcode != DeviceInitStatusBroadcastOpcode))
                    {
                        packet = ReadFromDevice(1000);

                        if ((packet != null) && (packet.payloadLength >= 2))
                        {
                            Opcode = (packet.payload[0] * 256) + packet.payload[1];
                        }
                    }

                    // The returned state decides the step: not initialized gets a reply, complete
                    // ends the loop, and any other state waits for the next broadcast.
                    DeviceInitType tempInitializationState = CheckDualBoard(packet);
                    if (tempInitializationState == DeviceInitType.DeviceNotInit)
                    {
                        UpdateXnlFlag();
                        // The reply reuses the received packet's transaction ID and goes from the
                        // device address to the master.
                        XnlPacket responsePacket = XnlPacket.GetDeviceInitStatusBroadcastPacket(xnlMasterAddress, xnlDeviceAddress, packet.transactionID);

                        SendToDevice(responsePacket);
                    }
                    else if (tempInitializationState == DeviceInitType.DeviceInitComplete)
                    {
                        break;
                    }

                    // Clearing Opcode makes the inner loop read a new packet instead of matching
                    // the one just handled.
                    Opcode = 0;
                }
            }
            catch (CommonException ce)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.CommunicationXnlNoDeviceInitCompleteBroadcast, ce);
            }
        }

        #endregion

        #region Communication

        /// <summary>
        /// Serializes the packet before taking the lock, so only the pipe write happens under
        /// pipeLock.
        /// </summary>
        protected virtual void SendToDevice(XnlPacket xnlPacket)
        {
            if (aborted)
                throw new CommonCommunicationException(CommonCommunicationErrorCode.CommunicationConnectionAborted);

            byte[] buffer = xnlPacket.ToBytes();

            // C# locks are re-entrant, so ReadFromDevice can send an ack through this method while
            // it already holds pipeLock.
            lock (pipeLock)
            {
                XnlTrace.WriteLine("Communication Pipe Send:" + xnlPacket.ToString());
                communicationPipe.SendData(buffer, 0, buffer.Length);
            }
        }

        /// <summary>
        /// Reads one frame from the pipe and parses it; returns null when the pipe gives no buffer
        /// within timeOut.
        /// </summary>
        protected virtual XnlPacket ReadFromDevice(int timeOut)
        {
            if (aborted)
                throw new CommonCommunicationException(CommonCommunicationErrorCode.CommunicationConnectionAborted);

            XnlPacket packet = null;
            lock (pipeLock)
            {
                // The whole read, parse and ack run under pipeLock, so no send from another thread
                // can come between a data message and its ack.
                byte[] buffer = communicationPipe.ReceiveData(timeOut);
                if (buffer != null)
                {
                    packet = new XnlPacket(NLProtocolType.Xnl);
                    packet.ReadFromBytes(buffer);

                    XnlTrace.WriteLine("Communication Pipe Receive: " + packet.ToString());

                    // Every incoming data message is acked here as soon as it is read, before
                    // DispatchMessage sees it.
                    if (((XnlOpcodes)packet.opcode == XnlOpcodes.DataMessage) &&
                        (needAck == true)
                        )
                    {
                        XnlPacket ackPacket = XnlPacket.GetDataAckPacket(packet);

                        SendToDevice(ackPacket);
                    }
                }
            }

            return packet;
        }
        #endregion

        /// <summary>
        /// Cycles through 1, 2 up to 6, then 0; reaching 7 wraps back to 0.
        /// </summary>
        private void UpdateXnlFlag()
        {
            xnlFlag++;
            if (xnlFlag >= 7)
            {
                xnlFlag = 0;
            }
        }

        /// <summary>
        /// Builds transactionIdBase * 256 + counter, with the counter going from 1 to 254 and
        /// wrapping to 0; for example base 0x12 after counter 254 gives 0x1200.
        /// </summary>
        private void UpdateTransactionID()
        {
            transactionIDCounter++;
            if (transactionIDCounter >= 255)
                transactionIDCounter = 0;

            transactionID = (ushort)((transactionIdBase * 256) + transactionIDCounter);
            // An ID of 0 happens only when both base and counter are 0; bumping the counter then
            // gives ID 1.
            if (transactionID == 0)
            {
                transactionIDCounter++;
            }
            transactionID = (ushort)((transactionIdBase * 256) + transactionIDCounter);
        }

        delegate void processDelegate();

        /// <summary>
        /// Runs the step up to NLConstants.XnlRetries times and rethrows the last CommonException;
        /// other exception types pass through at once, and a retry count of 0 or less runs nothing.
        /// </summary>
        private static void MultiTry(processDelegate processFunction)
        {
            int i = 0;

            while (i < NLConstants.XnlRetries)
            {
                try
                {
                    processFunction();
                }
                catch (CommonException)
                {
                    i += 1;

                    if (i == NLConstants.XnlRetries)
                        throw;

                    continue;
                }

                break;
            }
        }

        /// <summary>
        /// Same retry rule, but each attempt repeats the send before the receive.
        /// </summary>
        private static void MultiTry(processDelegate sendDelegate, processDelegate receiveDelegate)
        {
            int i = 0;

            while (i < NLConstants.XnlRetries)
            {
                try
                {
                    sendDelegate();
                    receiveDelegate();
                }
                catch (CommonException)
                {
                    i += 1;

                    if (i == NLConstants.XnlRetries)
                        throw;

                    continue;
                }

                break;
            }
        }

        /// <summary>
        /// Wraps the packet in event args and calls the registered listener on the receive-loop
        /// thread with a null sender.
        /// </summary>
        private void ReceiveBroadcastDataMessage(XnlPacket packet)
        {
            if (this.xnlBroadcastDataMessageReceived != null)
            {
                XnlBrdcstMsgEventArgs eventArgs = new XnlBrdcstMsgEventArgs();
                eventArgs.packet = packet;

                this.xnlBroadcastDataMessageReceived(null, eventArgs);
            }
        }

        /// <summary>
        /// Broadcast data messages are delivered only when this is true; otherwise they are
        /// dropped.
        /// </summary>
        private bool IsListening()
        {
            return (this.xnlBroadcastDataMessageReceived != null);
        }

        /// <summary>
        /// Standard dispose pattern; the finalizer is suppressed once managed resources are
        /// released.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeat calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Runs on both paths, so the receive loop is asked to stop even when only the
                // finalizer reaches this; the pipe, pool and wait handle are released only when
                // disposing is true.
                Disconnect(false);

                if (disposing)
                {
                    if (communicationPipe != null)
                    {
                        communicationPipe.ClosePort();
                        communicationPipe = null;
                    }

                    pendingRequestsPool.Dispose();
                    pollerWaitHandle.Dispose();
                }

                disposed = true;
            }
        }
    }
}
