/*
 * Runs the connect, send and receive flow of its Xnl base over an RNLCore network core. Connect
 * validates the pipe, creates and connects the core, and starts its background receive with the
 * NLConstants broadcast poll period, all under StateMutex. Disconnect tears the core down and
 * clears it. The send and receive methods refuse to run unless connected and forward to the core
 * under the same lock.
 */
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.CommonUtil;
using CommonCommunicationError;
using System;

namespace Pritatro.Common.Communication
{
    public class Rnl : Xnl
    {
        #region construction function
        public Rnl()
        {

        }
        #endregion
        #region public function
        public override void Connect(ICommunicationPipe communicationPipe)
        {
            lock (StateMutex)
            {
                CommonCommunicationErrorHelper.CheckIfParameterIsNull(communicationPipe,
                    CommonCommunicationErrorCode.XnlInvalidParameter);

                // Only the Connected state is rejected, so Connect after Disconnect builds a fresh
                // core.
                if (connctionState == ConnectionState.Connected)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.XnlAlreadyConnected);
                }

                nlCore = new RNLCore();
                nlCore.Connect(communicationPipe);

                nlCore.StartAsyncReceiveDataPackets(NLConstants.BroadcastPollPeriod);

                connctionState = ConnectionState.Connected;
            }
        }

        public override void Disconnect()
        {
            if (nlCore == null)
            {
                return;
            }
            // True when a core exists but the state is still NotConnected, for example when
            // Connect created the core and then threw before marking it Connected; the core's
            // Disconnect receives this flag.
            bool isDisconnectWhenConnecting = (connctionState == ConnectionState.NotConnected);
            XnlTrace.WriteLine(System.DateTime.Now.ToLongTimeString() + ": Start Disconnecting...");

            // Don't use locking here as it will prevent ReceiveDataPackets completes its communication thru CommunicationPipe
            // that leads to pipe disconnect hangs that normally designed to be non-blocking with time-out.
            nlCore.Disconnect(isDisconnectWhenConnecting);
            // Once the core has finished disconnecting, it is disposed and dropped and the state
            // reset together under the lock, so any send or receive that takes the lock afterwards
            // fails with XnlNotConnected.
            lock (StateMutex)
            {
                nlCore.Dispose();
                nlCore = null;

                connctionState = ConnectionState.NotConnected;
            }
            XnlTrace.WriteLine(System.DateTime.Now.ToLongTimeString() + ": Disconnected!");
        }

        public override ushort SendDataMessage(byte[] buffer, int bufferLength)
        {
            CommonCommunicationErrorHelper.CheckIfParameterIsNull(buffer,
                CommonCommunicationErrorCode.XnlInvalidParameter);

            CommonCommunicationErrorHelper.CheckIfParameterIsZero(bufferLength,
                CommonCommunicationErrorCode.XnlInvalidParameter);

            ushort retVal = 0;

            lock (StateMutex)
            {
                if (connctionState == ConnectionState.NotConnected)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.XnlNotConnected);
                }

                retVal = nlCore.SendDataMessage(buffer, bufferLength);
            }

            return retVal;
        }
        
        public override ushort SendBroadcastDataMessage(byte[] buffer, int bufferLength)
        {
            CommonCommunicationErrorHelper.CheckIfParameterIsNull(buffer,
                CommonCommunicationErrorCode.XnlInvalidParameter);

            CommonCommunicationErrorHelper.CheckIfParameterIsZero(bufferLength,
                CommonCommunicationErrorCode.XnlInvalidParameter);

            ushort retVal = 0;

            lock (StateMutex)
            {
                if (connctionState == ConnectionState.NotConnected)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.XnlNotConnected);
                }

                // The base class returns 0 here; this override forwards the broadcast to the core
                // and returns its transaction ID.
                retVal = nlCore.SendBroadcastDataMessage(buffer, bufferLength);
            }

            return retVal;
        }

        public override byte[] ReceiveDataMessage(int timeout, ushort rnlTransactionID)
        {
            lock (StateMutex)
            {
                if (connctionState == ConnectionState.NotConnected)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.XnlNotConnected);
                }

                // The lock stays held while the core's receive runs, including any wait inside it,
                // so other calls on this instance that take StateMutex wait until it returns.
                return nlCore.ReceiveDataMessage(rnlTransactionID, timeout);
            }
        }
        /// <summary>
        /// Hands the listener straight to the current RNLCore without taking StateMutex, so call it
        /// after Connect; it registers on that core only, and a later Connect creates a new core.
        /// </summary>
        public void RegisterBroadcastMessageListener(Action<object, EventArgs> broadcastDataMessageReceived)
        {
            (nlCore as RNLCore).RegisterBroadcastMessageListener(broadcastDataMessageReceived);
        }
        #endregion

    }
}
