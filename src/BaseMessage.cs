/*
 * Gives message types a shared base holding a reply flag, a read timeout and three byte buffers,
 * while subclasses decide how command bytes are written and reply bytes are read.
 * MessageExecutorBase calls BuildCommandMessage to fill its send buffer and, when hasReply is
 * true, passes the received bytes to DecodeReplyMessage.
 */
namespace Pritatro.Common.Communication
{
    public abstract class BaseMessage : IMessage
    {
        /// <summary>
        /// Defaults to true, so a subclass that never changes it goes through the request-and-reply
        /// path and must be able to decode a reply.
        /// </summary>
        private bool _hasReply = true;
        /// <summary>
        /// Zero until set; MessageExecutorBase passes it unchanged to the pipe's RequestData as the
        /// timeout.
        /// </summary>
        private int _readTimeout;
        private byte[] myCommandBuffer;
        private byte[] myReplyBuffer;
        private byte[] myWriteDataBuffer;

        protected BaseMessage()
        {
        }

        protected byte[] _myCommandBuffer
        {
            get
            {
                return myCommandBuffer;
            }
            set
            {
                myCommandBuffer = value;
            }
        }

        protected byte[] _myReplyBuffer
        {
            get
            {
                return myReplyBuffer;
            }
            set
            {
                myReplyBuffer = value;
            }
        }

        protected byte[] _myWriteDataBuffer
        {
            get
            {
                return myWriteDataBuffer;
            }
            set
            {
                myWriteDataBuffer = value;
            }
        }

        public bool hasReply
        {
            get
            {
                return _hasReply;
            }
            set
            {
                this._hasReply = value;
            }
        }

        public int ReadTimeout
        {
            get
            {
                return _readTimeout;
            }
            set
            {
                _readTimeout = value;
            }
        }

        public abstract int BuildCommandMessage(byte[] sendBuffer);

        public abstract void DecodeReplyMessage(byte[] replyBuffer, int offset, int length);
    }
}
