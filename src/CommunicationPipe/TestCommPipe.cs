using System;
using System.IO;

namespace Pritatro.Common.Communication.CommunicationPipe
{
    /// <summary>
    /// The CommunicationPipe object is test object, which takes no effect to each other.
    /// </summary>
    public class TestCommPipe : ICommunicationPipe
    {
        /// <summary>
        /// Only IsOpen keeps state. Send discards data, and the array-returning receive and request
        /// calls always return null.
        /// </summary>
        private bool isOpen = false;
        /// <summary>
        /// Gets or sets the wait time when send and receive is processed.
        /// </summary>
        public int ReceiveTimeout
        {
            get
            {
                // Always 10, and the setter ignores the value.
                return 10;
            }
            set
            {

            }
        }

        /// <summary>
        /// Gets or sets the isopen in communication pipe.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return this.isOpen;
            }
            set
            {
                this.isOpen = value;
            }
        }

        /// <summary>
        /// Open the communication pipe.
        /// </summary>
        /// <param name="timeout">Time out until completed.</param>
        public void OpenPort(int timeout)
        {
            // Only flips the flag. Nothing is opened.
            this.IsOpen = true;
        }

        /// <summary>
        /// Close the communication pipe.
        /// </summary>
        public void ClosePort()
        {
            this.IsOpen = false;
        }

        /// <summary>
        /// Send the data.
        /// </summary>
        public void SendData(byte[] buffer, int start, int length)
        {
        }

        /// <summary>
        /// Receive the data and return with timeout is 0.
        /// </summary>
        public byte[] ReceiveData()
        {
            // Always null, whatever has been sent.
            return null;
        }

        /// <summary>
        /// Receive the data.
        /// </summary>
        /// <param name="timeout">Wait time until completd.</param>
        public byte[] ReceiveData(int timeout)
        {
            return null;
        }

        public int ReceiveData(byte[] buffer, int start)
        {
            throw new NotImplementedException();
        }

        public int ReceiveData(byte[] buffer, int start, int timeout)
        {
            throw new NotImplementedException();
        }

        public int ReceiveData(byte[] buffer, int start, int timeout, int expectedlength)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Send the data.
        /// </summary>
        public byte[] RequestData(byte[] buffer, int start, int length)
        {
            return null;
        }

        /// <summary>
        /// Send the data.
        /// </summary>
        public byte[] RequestData(byte[] buffer, int start, int length, int timeout)
        {
            return null;
        }

        public byte[] PeekData(int length, int timeOut)
        {
            throw new NotImplementedException();
        }

        public int AvailableReadBytesCount
        {
            get
            {
                // Always -1.
                return -1;
            }
        }

        public Stream GetStream()
        {
            return null;
        }
    }
}
