using System;
using System.IO;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TLS
{
    /// <summary>
    /// A pipe as the stream the TLS records go through. A read takes exactly the bytes asked for
    /// through ReceiveData(buffer, start, timeout, expectedlength); a pipe that only hands out
    /// whole messages (it throws NotImplementedException there, as the RUDP pipe does) is read a
    /// message at a time and the rest kept for the next read. Closing the stream leaves the pipe
    /// open.
    /// </summary>
    internal sealed class CommunicationPipeStream : Stream
    {
        private readonly ICommunicationPipe pipe;
        private byte[] pending;
        private int pendingStart;
        private bool wholeMessages;

        public CommunicationPipeStream(ICommunicationPipe pipe)
        {
            this.pipe = pipe;
        }

        /// <summary>
        /// The read timeout in milliseconds handed to the pipe; null takes the pipe's
        /// ReceiveTimeout at each read.
        /// </summary>
        public int? Timeout { get; set; }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (count == 0)
            {
                return 0;
            }

            if (pending != null)
            {
                int taken = Math.Min(count, pending.Length - pendingStart);
                Buffer.BlockCopy(pending, pendingStart, buffer, offset, taken);
                pendingStart += taken;
                if (pendingStart == pending.Length)
                {
                    pending = null;
                }

                return taken;
            }

            int timeout = Timeout ?? pipe.ReceiveTimeout;
            if (!wholeMessages)
            {
                try
                {
                    // Read at the start of a buffer of its own, so the pipe never sees an offset.
                    byte[] chunk = offset == 0 ? buffer : new byte[count];
                    int read = pipe.ReceiveData(chunk, 0, timeout, count);
                    if (chunk != buffer)
                    {
                        Buffer.BlockCopy(chunk, 0, buffer, offset, read);
                    }

                    return read;
                }
                catch (NotImplementedException)
                {
                    wholeMessages = true;
                }
            }

            byte[] message = pipe.ReceiveData(timeout);
            if (message == null || message.Length == 0)
            {
                return 0;
            }

            pending = message;
            pendingStart = 0;
            return Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            pipe.SendData(buffer, offset, count);
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }
    }
}
