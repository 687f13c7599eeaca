using System.IO.Ports;

namespace Pritatro.Common.Communication.CommunicationPipe
{
    /// <summary>
    /// Concrete implementation of the serial port using the serial abstraction.
    /// This class acts as an interface and wraps the SerialPort class. 
    /// </summary>
    internal class PhySerialPort: SerialPort, ISerialCommPort
    {
        /// <summary>
        /// Constructor for the class.
        /// </summary>
        public PhySerialPort()
        {
        }
        /// <summary>
        /// BaudRate attribute of the serial port is wrapped.
        /// </summary>
        int ISerialCommPort.BaudRate
        {
            get
            {
                // Inside an explicit interface implementation, this.BaudRate binds to the
                // inherited SerialPort property, not back to this member, so the call does not
                // recurse.
                return this.BaudRate;
            }
            set
            {
                this.BaudRate = value;
            }
        }
        /// <summary>
        /// PortName attribute of the serial port is wrapped.
        /// </summary>
        string ISerialCommPort.PortName
        {
            get
            {
                return this.PortName;
            }
            set
            {
                this.PortName = value;
            }
        }
        /// <summary>
        /// DataBits attribute of the serial port is wrapped.
        /// </summary>
        int ISerialCommPort.DataBits
        {
            get
            {
                return this.DataBits;
            }
            set
            {
                this.DataBits = value;
            }
        }
        /// <summary>
        /// Parity attribute of the serial port is wrapped.
        /// </summary>
        Parity ISerialCommPort.Parity
        {
            get
            {
                return this.Parity;
            }
            set
            {
                this.Parity = value;
            }
        }
        /// <summary>
        /// StopBits attribute of the serial port is wrapped.
        /// </summary>
        StopBits ISerialCommPort.StopBits
        {
            get
            {
                return this.StopBits;
            }
            set
            {
                this.StopBits = value;
            }
        }
        /// <summary>
        /// RtsEnable attribute of the serial port is wrapped.
        /// </summary>
        bool ISerialCommPort.RtsEnable
        {
            get
            {
                return this.RtsEnable;
            }
            set
            {
                this.RtsEnable = value;
            }
        }
        /// <summary>
        /// DtrEnable attribute of the serial port is wrapped.
        /// </summary>
        bool ISerialCommPort.DtrEnable
        {
            get
            {
                return this.DtrEnable;
            }
            set
            {
                this.DtrEnable = value;
            }
        }

        /// <summary>
        /// WriteBufferSize attribute of the serial port is wrapped.
        /// </summary>
        int ISerialCommPort.WriteBufferSize
        {
            get
            {
                return this.WriteBufferSize;
            }
            set
            {
                // SerialPort only accepts a buffer size change while the port is closed, so set
                // this before Open.
                this.WriteBufferSize = value;
            }
        }
        /// <summary>
        /// ReadBufferSize attribute of the serial port is wrapped.
        /// </summary>
        int ISerialCommPort.ReadBufferSize
        {
            get
            {
                return this.ReadBufferSize;
            }
            set
            {
                // As with the write buffer, this must be set before Open.
                this.ReadBufferSize = value;
            }
        }
        /// <summary>
        /// WriteTimeout attribute of the serial port is wrapped.
        /// </summary>
        int ISerialCommPort.WriteTimeout
        {
            get
            {
                return this.WriteTimeout;
            }
            set
            {
                // Milliseconds. SerialPort.InfiniteTimeout (-1) disables the limit.
                this.WriteTimeout = value;
            }
        }
        /// <summary>
        /// ReadTimeout attribute of the serial port is wrapped.
        /// </summary>
        int ISerialCommPort.ReadTimeout
        {
            get
            {
                return this.ReadTimeout;
            }
            set
            {
                // Milliseconds. Same rules as WriteTimeout.
                this.ReadTimeout = value;
            }
        }
        /// <summary>
        /// IsOpen attribute of the serial port is wrapped.
        /// </summary>
        bool ISerialCommPort.IsOpen
        {
            get
            {
                return this.IsOpen;
            }
        }
        /// <summary>
        /// Open method of the serial port is wrapped.
        /// </summary>
        void ISerialCommPort.Open()
        {
            // Open applies the line settings held at that moment. Set port name, baud rate,
            // parity, data bits and stop bits first; SerialPort rejects a PortName change while
            // the port is open.
            this.Open();
        }
        /// <summary>
        /// Close method of the serial port is wrapped.
        /// </summary>
        void ISerialCommPort.Close()
        {
            // Close releases the port so that another Open can follow. IsOpen reads false
            // afterwards.
            this.Close();
        }
        /// <summary>
        ///  DiscardOutBuffer method of the serial port is wrapped.
        /// </summary>
        void ISerialCommPort.DiscardOutBuffer()
        {
            // Drops bytes not yet transmitted. The port must be open.
            this.DiscardOutBuffer();
        }
        /// <summary>
        /// DiscardInBuffer method of the serial port is wrapped.
        /// </summary>
        void ISerialCommPort.DiscardInBuffer()
        {
            // Clears stale received bytes, such as a partial reply, so the next Read starts fresh.
            // The port must be open.
            this.DiscardInBuffer();
        }
        /// <summary>
        /// Read method of the serial port is wrapped.
        /// </summary>
        /// <param name="buffer">Buffer into which data is read.</param>
        /// <param name="offset">Index in the buffer at which the read data is stored.</param>
        /// <param name="count">Maximum number of bytes to read.</param>
        /// <returns>Number of bytes read.</returns>
        int ISerialCommPort.Read(byte[] buffer, int offset, int count)
        {
            // Returns as soon as any bytes are available, so the count can be less than count.
            // Callers that need a full frame must loop until it is filled. If nothing arrives
            // within ReadTimeout, SerialPort throws TimeoutException instead of returning zero.
            return this.Read(buffer, offset, count);
        }
        /// <summary>
        /// Write method of the serial port is wrapped.
        /// </summary>
        /// <param name="buffer">Buffer from which data is written.</param>
        /// <param name="offset">Index from where data is taken in the buffer.</param>
        /// <param name="count">Number of bytes to write.</param>
        void ISerialCommPort.Write(byte[] buffer, int offset, int count)
        {
            // Blocks until the bytes are handed to the driver. SerialPort throws TimeoutException
            // if WriteTimeout elapses first.
            this.Write(buffer, offset, count);
        }
    }
}
