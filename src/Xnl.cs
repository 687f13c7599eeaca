using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.CommonUtil;
using System.Threading;
using CommonCommunicationError;
using System;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Xnl class provides the functionality to communicate with Pritatro XPR Radios with XNL protocol. 
    /// <br> It is necessary to connect to port using Connect api.</br>
    /// <br> Once connected, DataSend, DataReceive, StartAsync and ExecuteSync method can be used to send and receive data on a connection.</br>
    /// <br> Once communication with the device is completed, Disconnect should be called.</br>
    /// <br> Xnl Supports Multithreading.</br>
    /// <br>
    /// Supported Platforms: All Pritatro Subscriber Radios that support the following protocol version
    /// <br> Firmware 3.0: Compatible with 32 bit Machine(x86) (Windows 7 32 Bit)</br>
    /// <br> Firmware 2.0: Compatible with 32 bit Machine(x86) (Windows 7 32 Bit)</br>
    /// </summary>
    public class Xnl : IDisposable
    {
        // NL core, core function of the network layer
        internal NLCore nlCore;

        // Polling interval for broadcast packets
        private int BroadcastPollPeriod = NLConstants.BroadcastPollPeriod;


        // Xnl connection State
        protected ConnectionState connctionState;

        // State Machine mutex
        protected object StateMutex;

        /// <summary>
        /// Xnl class constructor.
        /// <br> Xnl is Multithreaded, can support multiple clients.</br>
        /// </summary>
        public Xnl()
        {
            nlCore = null;

            // One lock orders every state change and core call, and Rnl shares it.
            StateMutex = new object();
            connctionState = ConnectionState.NotConnected;
        }

        /// <summary>
        /// Connects to port, provides the channel for data transfer.
        /// </summary>
        /// <param name="communicationPipe">Pipe to use as data communication channel</param>
        public virtual void Connect(ICommunicationPipe communicationPipe)
        {
            // opens the port
            lock (StateMutex)
            {
                CommonCommunicationErrorHelper.CheckIfParameterIsNull(communicationPipe,
                    CommonCommunicationErrorCode.XnlInvalidParameter);

                // check if already connected
                if (connctionState == ConnectionState.Connected)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.XnlAlreadyConnected);
                }

                // A new core is built on every connect, so the instance can connect again after
                // Disconnect.
                nlCore = new NLCore();
                nlCore.Connect(communicationPipe);

                // Starts reading from the pipe, also polls for broadcast packets
                nlCore.StartAsyncReceiveDataPackets(BroadcastPollPeriod);

                // Set last, so if the pipe connect or the receive loop start throws, the state
                // stays NotConnected.
                connctionState = ConnectionState.Connected;
            }
        }

        /// <summary>
        /// Closes the connection. 
        /// </summary>
        public virtual void Disconnect()
        {
            // Read before any lock. It is true when Disconnect is called before Connect has marked
            // the instance connected.
            bool isDisconnectWhenConnecting = (connctionState == ConnectionState.NotConnected);
            XnlTrace.WriteLine(System.DateTime.Now.ToLongTimeString() + ": Start Disconnecting...");
            // Don't use locking here as it will prevent ReceiveDataPackets completes its communication thru CommunicationPipe
            // that leads to pipe disconnect hangs that normally designed to be non-blocking with time-out.
            if (nlCore != null)
            {
                nlCore.Disconnect(isDisconnectWhenConnecting);
                lock (StateMutex)
                {
                    // Releases only the core, not this object. A later Connect replaces nlCore and
                    // works normally.
                    Dispose();

                    this.connctionState = ConnectionState.NotConnected;
                }
            }
            XnlTrace.WriteLine(System.DateTime.Now.ToLongTimeString() + ": Disconnected!");
        }

        /// <summary>
        /// Sends Data Message of sepecified length and payload to the peer connection in a Synchronous fashion.
        /// <br>Returns the Transaction ID corresponding to the data message sent.</br>
        /// </summary>
        /// <param name="buffer">Payload to send</param>
        /// <param name="bufferLength">Length of the payload buffer</param>
        /// <returns>Returns the Transaction ID corresponding to the data message sent.</returns>
        public virtual ushort SendDataMessage(byte[] buffer, int bufferLength)
        {
            CommonCommunicationErrorHelper.CheckIfParameterIsNull(buffer,
                CommonCommunicationErrorCode.XnlInvalidParameter);

            // Both checks run before the lock is taken, so bad arguments fail at once even while
            // another thread holds it.
            CommonCommunicationErrorHelper.CheckIfParameterIsZero(bufferLength,
                CommonCommunicationErrorCode.XnlInvalidParameter);

            ushort retVal = 0;

            lock (StateMutex)
            {
                if (connctionState == ConnectionState.NotConnected)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.XnlNotConnected);
                }

                // Sent while holding StateMutex, so Disconnect cannot dispose the core mid-send.
                // The returned ID is the one ReceiveDataMessage takes.
                retVal = nlCore.SendDataMessage(buffer, bufferLength);
            }

            return retVal;
        }

        /// <summary>
        /// Sends Broadcast Data Message of sepecified length and payload to all peer connections in a Synchronous fashion.
        /// <br>Returns the Transaction ID corresponding to the data message sent.</br>
        /// </summary>
        /// <param name="buffer">Payload to send</param>
        /// <param name="bufferLength">Length of the Payload buffer</param>
        /// <returns>Returns the Transaction ID corresponding to the data message sent.</returns>
        public virtual ushort SendBroadcastDataMessage(byte[] buffer, int bufferLength)
        {
            return 0;
        }

        /// <summary>
        /// Waits to receive data of a connection until timeout.
        /// </summary>
        /// <param name="timeout">Timeout for receiving data</param>
        /// <param name="xnlTransactionID">TransactionID corresponding to the response expected</param>
        /// <returns>Returns the Data message received as part of the response</returns>
        public virtual byte[] ReceiveDataMessage(int timeout, ushort xnlTransactionID)
        {
            lock (StateMutex)
            {
                if (connctionState == ConnectionState.NotConnected)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.XnlNotConnected);
                }

                // The core takes the ID before the timeout. This blocks for up to the timeout
                // while holding StateMutex, and other calls on this instance wait meanwhile.
                return nlCore.ReceiveDataMessage(xnlTransactionID, timeout);
            }
        }

        /// <summary>
        /// Broadcast Data Message Received Event.
        /// <br>Link this event registration and implement a handler method</br>
        /// <br>The event data argument, would contain the Broadcast Data Message received</br>
        /// </summary>
        public void RegisterBroadcastMessageListener(Action<object, EventArgs> broadcastDataMessageReceived)
        {
            // Registers on the current core only. nlCore is null before the first Connect, and
            // each reconnect builds a new core, so listeners must be registered again after
            // reconnecting.
            nlCore.RegisterBroadcastMessageListener(broadcastDataMessageReceived);
        }

        /// <summary>
        /// Returns whether the peer radio is dualboard
        /// </summary>
        /// <returns>True, if peer radio is Dualboard, false otherwise</returns>
        public bool IsDualBoard()
        {
            lock (StateMutex)
            {
                // Requires a connected instance, because nlCore is null before the first Connect.
                return nlCore.IsDualBoard;
            }
        }

        /// <summary>
        /// Sets the target board for a dualboard radio
        /// </summary>
        /// <param name="targetBoard">The Board that should be targeted to</param>
        public void SetTargetBoard(TargetBoard targetBoard)
        {
            lock (StateMutex)
            {
                // Requires a connected instance. The target is kept by the current core only, so a
                // reconnect needs it set again.
                nlCore.SetTarget(targetBoard);
            }
        }

        /// <summary>
        /// This function used to set timer  parameters. 
        /// </summary>
        /// <param name="defaultTimeout"> default time out period</param>
        /// <param name="additionAckTimeout"> ack time out period</param> 
        public static void SetTimer(int defaultTimeout, int additionAckTimeout)
        {
            // Writes process-wide statics shared by every Xnl and Rnl instance.
            NLConstants.DefaultTimeout = defaultTimeout;
            NLConstants.AdditionalAckTimeout = additionAckTimeout;
        }

        /// <summary>
        /// Sets the polling interval to poll for broadcast packets
        /// </summary>
        /// <param name="brdcastPollTimer">The polling interval to poll for broadcast packets</param>
        public void SetBroadcastPollPeriod(int brdcastPollTimer)
        {
            // Read only in Connect, so a new period applies from the next connect, not to a
            // running connection.
            BroadcastPollPeriod = brdcastPollTimer;
        }

        /// <summary>
        /// Implement IDisposable Patern
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// No finalizer calls this, so disposing is always true and the core is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            //dispose nlCore
            if (nlCore != null)
            {
                nlCore.Dispose();
            }
        }
    }
}
