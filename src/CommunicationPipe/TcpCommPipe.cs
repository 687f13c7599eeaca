namespace Pritatro.Common.Communication.CommunicationPipe
{
    using System;
    using System.IO;
    using System.Net.Sockets;

    using Pritatro.Common.Communication;
    using Pritatro.Common.Communication.CommonUtil;

    /// <summary>
    /// Summary description for TcpCommPipe.
    /// </summary>
    public abstract class TcpCommPipe : ICommunicationPipe
    {
        /// <summary>
        /// Upper bound on one outgoing packet including its length header, so the largest payload
        /// SendData accepts is 25000 - 2 = 24998 bytes with framing on, or 25000 with it off.
        /// </summary>
        private const int MaxPacketSize = 25000;

        /// <summary>
        /// The header size is the only state behind needExtractHeader: 2 means every packet carries
        /// a two-byte big-endian length, 0 means raw bytes with no framing.
        /// </summary>
        private int PacketHeaderSize = 2;

        private bool m_IsDisposed;

        /// <summary>
        /// One send buffer per pipe, reused for every packet. Header and payload are assembled here
        /// so they reach the stream in a single Write.
        /// </summary>
        private readonly byte[] sendDataBuffer = new byte[MaxPacketSize];

        /// <summary>
        /// Initializes static members of the <see cref="TcpCommPipe"/> class.
        /// </summary>
        static TcpCommPipe()
        {
            // Runs once, before the type is first used; if it throws, every later use of the type
            // fails with TypeInitializationException.
            VerifyUtility.AssemblyValidator.IsCallerAuthorized();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TcpCommPipe"/> class.
        /// </summary>
        public TcpCommPipe()
        {
            // Framing is on by default; setting this to false switches the pipe to raw mode.
            this.needExtractHeader = true;
        }

        private bool Connected
        {
            get
            {
                return this.Client != null && this.Client.Connected;
            }
        }

        /// <summary>
        /// Gets or sets Client.
        /// </summary>
        protected TcpClient Client { get; set; }

        /// <summary>
        /// Gets or sets Stream.
        /// </summary>
        protected NetworkStream Stream { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether IsOpen.
        /// </summary>
        public virtual bool IsOpen { get; set; }

        /// <summary>
        /// Gets or sets ReceiveTimeout.
        /// </summary>
        public int ReceiveTimeout { get; set; }

        /// <summary>
        /// Gets or sets needExtractHeader.
        /// </summary>
        internal bool needExtractHeader
        {
            private get
            {
                return this.PacketHeaderSize == 2;
            }

            set
            {
                if (!value)
                {
                    this.PacketHeaderSize = 0;
                }
                else
                {
                    this.PacketHeaderSize = 2;
                }
            }
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="TcpCommPipe"/> is reclaimed by garbage collection.
        /// </summary>
        ~TcpCommPipe()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Opens the port.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        public abstract void OpenPort(int timeout);

        /// <summary>
        /// Closes the port.
        /// </summary>
        public virtual void ClosePort()
        {
            TraceLogger.Instance.WriteVerbose("TCP ClosePort!");
            if (this.Stream != null)
            {
                this.Stream.Dispose();
                this.Stream = null;
            }

            if (this.Client != null)
            {
                this.Client.Close();
                this.Client = null;
            }

            this.IsOpen = false;
        }

        /// <summary>
        /// Sends the data.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="start">The start.</param>
        /// <param name="length">The length.</param>
        public virtual void SendData(byte[] buffer, int start, int length)
        {
            HandleErrors.ValidateArrayStartLength(buffer, start, length);
            // Checked before taking the lock, so an oversized request fails without touching the
            // shared buffer.
            if (this.sendDataBuffer.Length < length + this.PacketHeaderSize)
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.ValueOutOfRange);
            }

            // Serializes concurrent senders, since each one overwrites the header and payload area
            // of the shared buffer before writing it out.
            lock (this.sendDataBuffer.SyncRoot)
            {
                if (this.needExtractHeader)
                {
                    // Big-endian length of the payload only, not counting the header itself: a
                    // 300-byte payload (0x012C) gives header bytes 0x01, 0x2C.
                    this.sendDataBuffer[0] = (byte)(length >> 8);
                    this.sendDataBuffer[1] = (byte)(length & 0x00FF);
                }

                Buffer.BlockCopy(buffer, start, this.sendDataBuffer, this.PacketHeaderSize, length);
                this.SendDataToBaseStream(this.sendDataBuffer, 0, length + this.PacketHeaderSize);
            }
        }

        /// <summary>
        /// Receives the data.
        /// </summary>
        /// <returns>byte[].</returns>
        public byte[] ReceiveData()
        {
            return this.ReceiveData(this.ReceiveTimeout);
        }

        /// <summary>
        /// Receives the data.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        /// <returns>byte[].</returns>
        public virtual byte[] ReceiveData(int timeout)
        {
            // A zero or negative timeout leaves the stream's current ReadTimeout in place.
            if (this.Stream != null && this.Stream.CanTimeout && timeout > 0)
            {
                this.Stream.ReadTimeout = timeout;
            }

            // ReceiveTimeout holds the per-call value while the read runs, so overrides that read
            // it see that value. It is put back only if the previous value was positive.
            int oldTimeout = 0;
            if (timeout > 0)
            {
                oldTimeout = this.ReceiveTimeout;
                this.ReceiveTimeout = timeout;
            }

            byte[] readBuffer = null;
            int size = 0;
            // With framing, the size comes from the two-byte header. Without it, the size is
            // whatever the socket has already queued, which can be part of a message or several
            // messages together.
            if (this.needExtractHeader)
            {
                size = this.ReceivePacketSize();
            }
            else
            {
                size = this.AvailableReadBytesCount;
            }

            // A size of zero yields null, not an empty array.
            if (size > 0)
            {
                readBuffer = new byte[size];
                this.ReceiveDataFromBaseStream(readBuffer, 0, size);
            }

            if (oldTimeout > 0)
            {
                this.ReceiveTimeout = oldTimeout;
            }

            return readBuffer;
        }

        /// <summary>
        /// Requests the data.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="start">The start.</param>
        /// <param name="length">The length.</param>
        /// <returns>byte[].</returns>
        public byte[] RequestData(byte[] buffer, int start, int length)
        {
            return this.RequestData(buffer, start, length, this.ReceiveTimeout);
        }

        /// <summary>
        /// Requests the data.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="start">The start.</param>
        /// <param name="length">The length.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns>byte[].</returns>
        public byte[] RequestData(byte[] buffer, int start, int length, int timeout)
        {
            // Both halves log the outgoing bytes on failure and rethrow with the original stack; a
            // failed send skips the receive.
            byte[] returnBuffer = null;

            try
            {
                this.SendData(buffer, start, length);
            }
            catch (Exception ex)
            {
                TraceLogger.Instance.WriteError("Request Data(send) failed: " + ex.Message);
                TraceLogger.Instance.WriteError("Tx: Len={0} {1}", length, UtilityMethods.ToHexString(buffer, start, length, false));
                throw;
            }

            try
            {
                returnBuffer = this.ReceiveData(timeout);
            }
            catch (Exception ex)
            {
                TraceLogger.Instance.WriteError("Request Data(receive) failed: " + ex.Message);
                TraceLogger.Instance.WriteError("Tx: Len={0} {1}", length, UtilityMethods.ToHexString(buffer, start, length, false));
                throw;
            }

            return returnBuffer;
        }

        /// <summary>
        /// Receives the data.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="start">The start.</param>
        /// <returns>int.</returns>
        public int ReceiveData(byte[] buffer, int start)
        {
            return this.ReceiveData(buffer, start, this.ReceiveTimeout);
        }

        /// <summary>
        /// Receives the data.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="start">The start.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns>int.</returns>
        public virtual int ReceiveData(byte[] buffer, int start, int timeout)
        {
            if (buffer == null)
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.ParameterIsNull);
            }

            // Unlike the array-returning overload, this one leaves ReceiveTimeout unchanged.
            if (this.Stream != null && this.Stream.CanTimeout && timeout > 0)
            {
                this.Stream.ReadTimeout = timeout;
            }

            int Length = 0;
            if (this.needExtractHeader)
            {
                Length = this.ReceivePacketSize();
            }
            else
            {
                Length = this.AvailableReadBytesCount;
            }

            if (Length == 0)
            {
                return 0;
            }

            // The packet is read straight into the caller's buffer; its capacity is not compared
            // with the header value here.
            return this.ReceiveDataFromBaseStream(buffer, start, Length);
        }

        /// <summary>
        /// Receives the data.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="start">The start.</param>
        /// <param name="timeout">The timeout.</param>
        /// <param name="expectedlength">The expectedlength.</param>
        /// <returns>int.</returns>
        public virtual int ReceiveData(byte[] buffer, int start, int timeout, int expectedlength)
        {
            // expectedlength is read as-is with no header, so this overload behaves the same
            // whether framing is on or off.
            if (this.Stream != null && this.Stream.CanTimeout && timeout > 0)
            {
                this.Stream.ReadTimeout = timeout;
            }

            int oldTimeout = 0;
            if (timeout > 0)
            {
                oldTimeout = this.ReceiveTimeout;
                this.ReceiveTimeout = timeout;
            }

            int Length = this.ReceiveDataFromBaseStream(buffer, start, expectedlength);
            if (oldTimeout > 0)
            {
                this.ReceiveTimeout = oldTimeout;
            }

            return Length;
        }

        /// <summary>
        /// Peeks the data.
        /// </summary>
        /// <param name="length">The length.</param>
        /// <param name="timeOut">The time out.</param>
        /// <returns>byte[].</returns>
        public byte[] PeekData(int length, int timeOut)
        {
            try
            {
                // The returned array is always length bytes long; if fewer bytes are queued, the
                // tail stays zero.
                byte[] ReceivedData = new byte[length];

                // SocketFlags.Peek leaves the bytes queued, so the next read returns them again.
                // The socket timeout stays at timeOut after the call.
                this.Client.Client.ReceiveTimeout = timeOut;
                this.Client.Client.Receive(ReceivedData, length, SocketFlags.Peek);

                return ReceivedData;
            }
            catch (ArgumentOutOfRangeException exp)
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.ValueOutOfRange, exp);
            }
            catch (SocketException exp)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.PortPeekFailed, exp);
            }
            catch (System.Security.SecurityException exp)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.PortPeekFailed, exp);
            }
        }

        /// <summary>
        /// Gets AvailableReadBytesCount.
        /// </summary>
        public virtual int AvailableReadBytesCount
        {
            get
            {
                // Counts only bytes already queued on the socket; a frame may still be arriving.
                return this.Client.Available;
            }
        }

        /// <summary>
        /// Gets the stream.
        /// </summary>
        /// <returns>Stream.</returns>
        public Stream GetStream()
        {
            return this.Stream;
        }

        /// <summary>
        /// Sends the data to base stream.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="start">The start.</param>
        /// <param name="length">The length.</param>
        protected virtual void SendDataToBaseStream(byte[] buffer, int start, int length)
        {
            // After ClosePort clears the stream, writes report NotOpen instead of failing with a
            // null reference.
            if (this.Stream == null)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.NotOpen);
            }

            HandleErrors.ValidateArrayStartLength(buffer, start, length);
            try
            {
                this.Stream.Write(buffer, start, length);
            }
            catch (IOException ex)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.PortWriteFailed, ex);
            }
        }

        /// <summary>
        /// Receives the packet size.
        /// </summary>
        /// <returns>int.</returns>
        protected virtual int ReceivePacketSize()
        {
            byte[] sizeBuffer = new byte[2];
            if (this.ReceiveDataFromBaseStream(sizeBuffer, 0, sizeBuffer.Length) > 0)
            {
                // Reverse of the header written in SendData: bytes 0x01, 0x2C give 256 + 44 = 300.
                return (sizeBuffer[0] << 8) + sizeBuffer[1];
            }

            return 0;
        }

        /// <summary>
        /// Receives the data from base stream.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="start">The start.</param>
        /// <param name="length">The length.</param>
        /// <returns>int.</returns>
        protected virtual int ReceiveDataFromBaseStream(byte[] buffer, int start, int length)
        {
            HandleErrors.ValidateArrayStartLength(buffer, start, length);

            // NetworkStream.Read may return fewer bytes than asked for, so the loop keeps reading.
            // receivedLength counts bytes placed after start and the loop ends when it reaches length.
            int receivedLength = 0;
            try
            {
                do
                {
                    int recCount = this.Stream.Read(buffer, start + receivedLength, length - receivedLength);

                    if (recCount > 0)
                    {
                        receivedLength += recCount;
                    }
                    else
                    {
                        // A zero-byte read means the remote side closed the connection; it is
                        // reported instead of looping forever.
                        throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.SocketReadFailed);
                    }
                }
                while (receivedLength < length);
            }
            catch (IOException ex)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.PortReadFailed, ex);
            }
            catch (ArgumentOutOfRangeException exp)
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.ValueOutOfRange, exp);
            }

            return receivedLength;
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the specified is disposing.
        /// </summary>
        /// <param name="isDisposing">if set to <c>true</c> [is disposing].</param>
        protected virtual void Dispose(bool isDisposing)
        {
            if (!this.m_IsDisposed)
            {
                // Only an explicit Dispose closes the port, because from the finalizer the client
                // and stream may already be finalized.
                if (isDisposing)
                {
                    this.ClosePort();
                }

                this.m_IsDisposed = true;
            }
        }
    }
}
