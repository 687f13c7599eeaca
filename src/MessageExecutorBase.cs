/*
 * Sends an IMessage through a communication pipe: the message writes its command into one shared
 * 65535-byte send buffer, a subclass hook checks it, and the bytes are either sent alone or sent
 * with the reply awaited and decoded by the message. Every step runs under a lock on the send
 * buffer, so one exchange finishes before another thread can build into it.
 */
using System;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication
{
    public abstract class MessageExecutorBase : IMessageExecutor
    {
        private ICommunicationPipe _commPipe;
        private byte[] _receiveBuffer;
        /// <summary>
        /// BuildCommandMessage writes from index 0 and its returned length is what gets sent, so a
        /// command must fit in these 65535 bytes.
        /// </summary>
        private byte[] _sendBuffer = new byte[65535];

        protected MessageExecutorBase()
        {
        }

        protected abstract void validateSendBuffer(byte[] sendBuffer, int length);

        protected byte[] sendBuffer
        {
            get
            {
                return _sendBuffer;
            }
            set
            {
                _sendBuffer = value;
            }
        }

        protected byte[] receiveBuffer
        {
            get
            {
                return _receiveBuffer;
            }
            set
            {
                _receiveBuffer = value;
            }
        }

        public ICommunicationPipe CommPipe
        {
            get
            {
                return _commPipe;
            }
            set
            {
                _commPipe = value;
            }
        }

        protected virtual void preSendMessage(IMessage msg)
        {
            if (msg == null)
            {
                // A null message is rejected here, before the buffer is locked.
                throw new ArgumentNullException("msg", "preSendMessage");
            }
        }

        public virtual void SendAndReceiveMessage(IMessage msg)
        {
            preSendMessage(msg);
            // The message is built inside the lock, so concurrent callers cannot overwrite each
            // other's bytes before the send.
            lock (sendBuffer.SyncRoot)
            {
                int length = msg.BuildCommandMessage(sendBuffer);
                validateSendBuffer(sendBuffer, length);
                Execute(length, msg);
            }
        }

        protected virtual void Execute(int sendLength, IMessage msg)
        {
            if (msg.hasReply)
            {
                // The calling thread already holds this lock from SendAndReceiveMessage; Monitor
                // locks are reentrant, so this nests instead of blocking.
                lock (sendBuffer.SyncRoot)
                {
                    receiveBuffer = _commPipe.RequestData(sendBuffer, 0, sendLength, msg.ReadTimeout);
                    if (receiveBuffer != null)
                    {
                        msg.DecodeReplyMessage(receiveBuffer, 0, receiveBuffer.Length);
                        return;
                    }

                    // A null reply from RequestData is logged and raised as a ReceiveFailed
                    // exception instead of returning.
                    TraceLogger.Instance.WriteVerbose("Rx: Len={0} or failed", 0);
                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.ReceiveFailed);
                }
            }
            else
            {
                lock (sendBuffer.SyncRoot)
                {
                    _commPipe.SendData(sendBuffer, 0, sendLength);
                }
            }
        }

        public virtual void Setup()
        {
        }

        public virtual void TearDown()
        {
        }

        public void SetRxTimeoutTimer(int timeout)
        {
            // Requires CommPipe to be set; it changes the pipe's ReceiveTimeout, not the
            // per-message ReadTimeout that Execute passes to RequestData.
            _commPipe.ReceiveTimeout = timeout;
        }
    }
}
