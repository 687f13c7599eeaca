using System;
using System.Threading;
using System.Diagnostics;
using GeneralError;
using CommonCommunicationError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe.Fudally;
using Pritatro.Common.LogUtility;
using System.IO;

namespace Pritatro.Common.Communication.CommunicationPipe
{
    /// <summary>
    /// Sends one framed packet per SendData call: 0xFF, 0x31, a two-byte big-endian length (user
    /// data + 1), the user data, and a checksum byte. Receives parse the same header and return
    /// only the user data.
    /// </summary>
    public class FudallyUSBCommPipe : ICommunicationPipe, IDisposable
    {
        private const int MAXREADPACKETSIZE = 906;
        private const int MAXWRITEPACKETSIZE = 907;
        private const int ERASE_TIMEOUT_PER_64K = 1200;
        private const int ERASE_TIMEOUT_CONSTANT = 3200;
        private const int CONST_TIMEOUT_TIME = 1500;
        private const int WRITE_TIMEOUT_CONSTANT = 2500;

        // Result of a port read/write that ran into a timeout
        private const int COULDNT_KILL_IO = -2;

        private readonly string path = string.Empty;
        private FudallyUSBPort port = null;
        /// <summary>
        /// Only the Length of this buffer is used here, as the send size limit of 1500 bytes. So at
        /// most 1495 user bytes can be sent.
        /// </summary>
        private readonly byte[] sendDataBuffer = new byte[MaxPacketSize];

        private const int DEFAULT_DELAY_BEFORE_WRITE = 0;
        private const int MATRIX_REP_DELAY_BEFORE_WRITE = 10; // milliseconds (USB is so quick we had to add this delay so we talk to the hardware a bit modestly and so it doesn't burn us)
        private const int MATRIX_REP_DELAY_BEFORE_WRITE_BOOTLOAD = 20; // milliseconds (USB is so quick we had to add this delay so we talk to the hardware a bit modestly and so it doesn't burn us)
        private int _writeDelay;

        private const int MaxPacketSize = 1500;

        #region Object Construction/Disposal

        public FudallyUSBCommPipe(string pathName)
        {

            if (string.IsNullOrEmpty(pathName))
            {
                throw new GeneralException(GeneralErrorCode.ParameterIsNull);
            }
            path = pathName;
        }

        public FudallyUSBCommPipe(string pathName, bool delayedWrite)
            : this(pathName)
        {
            // With delayedWrite false, or with the one-argument constructor, writes are not
            // delayed.
            _writeDelay = (delayedWrite) ? MATRIX_REP_DELAY_BEFORE_WRITE : DEFAULT_DELAY_BEFORE_WRITE;
        }

        ~FudallyUSBCommPipe()
        {
            Dispose(false);
        }
        #endregion

        private const string LoggerName = "PCR_DP";

        #region ICommunicationPipe Members


        /// <summary>
        /// Fixed receive timeout of 1500 ms; assigned values are ignored.
        /// </summary>
        public int ReceiveTimeout
        {
            // ReceiveData() and the three-argument RequestData always wait 1500 ms, whatever value
            // was assigned.
            get { return CONST_TIMEOUT_TIME; }
            set { }
        }

        /// <summary>
        /// Setting the class value for the opened status for the port.  true / false
        /// </summary>
        public bool IsOpen { get; set; }

        /// <summary>
        /// Opens the Fudally Usb port
        /// </summary>
        /// <param name="timeout"></param>
        /// <throws>
        /// Port Already Opened - when the port has been opened and another attemp to open was found
        /// Port Open Failed - when port open was not sucessfull
        /// </throws>
        public void OpenPort(int timeout)
        {
            // Calling OpenPort a second time without ClosePort throws AlreadyOpen.
            if (port != null)
            {
                LogManager.GetLogger(LoggerName).Debug("Port already opened");
                throw new CommonCommunicationException(CommonCommunicationErrorCode.AlreadyOpen);
            }
            try
            {
                port = new FudallyUSBPort();
                if (!port.Open(path))
                {
                    LogManager.GetLogger(LoggerName).Debug("Port open failure");
                    port = null;
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.OpenFailed);
                }
            }
            catch (Pritatro.Common.CustomException.CommonException)
            {
                // CommonException types, including the OpenFailed thrown above, pass through
                // unchanged. Any other exception is reported as OpenFailed.
                throw; 
            }
            catch (Exception)
            {
                port = null;
                throw new CommonCommunicationException(CommonCommunicationErrorCode.OpenFailed);
            }
            IsOpen = true;
        }

        /// <summary>
        /// Closes the Fudally USB Port
        /// </summary>
        public void ClosePort()
        {
            // Calling ClosePort when the port is not open only clears IsOpen.
            if (port != null)
            {
                port.Close();
                port = null;
            }
            IsOpen = false;
        }

        public void SetUsbBulkTransferDelayForMatrixRepBootloading()
        {
            _writeDelay = (MATRIX_REP_DELAY_BEFORE_WRITE_BOOTLOAD);
        }

        public void ResetUsbBulkTransferDelay()
        {
            // This sets 10 ms, not 0 ms, even if the pipe was built without delayed writes.
            _writeDelay = (MATRIX_REP_DELAY_BEFORE_WRITE);
        }

        public void SendData(byte[] buffer, int start, int length)
        {
            CommonCommunicationErrorHelper.CheckIfParameterIsNull(port, CommonCommunicationErrorCode.NotOpen);

            GeneralErrorHelper.CheckIfParameterIsNull(buffer, GeneralErrorCode.ParameterIsNull);

            if (length <= 0)
                throw new GeneralException(GeneralErrorCode.ParameterValueMustBeBigger);

            HandleErrors.ValidateArrayStartLength(buffer, start, length);

            // The packet adds 5 bytes to the user data: 4 header bytes and the checksum byte.
            int UserDataLength = length + 5; //Fudally port + 5;

            //Adding a Hard limit on the input size request.
            if (sendDataBuffer.Length < UserDataLength)
                throw new GeneralException(GeneralErrorCode.OutOfMemory);

            // Saving this off to remain unmodified
            byte[] data = CreateSBEPPacket(buffer, length);

            // Up to 3 attempts, with a 1 s pause after each failed attempt except the last.
            int retries = 3;
            while (retries-- > 0)
            {
                try
                {
                    int bytesWritten = 0;
                    int totalBytesWritten = 0;
                    // The working buffer keeps the full packet length. After a partial write, the
                    // unsent tail is moved to the front and the rest is zeroed.
                    byte[] l_databuffer = new byte[UserDataLength];
                    Array.Copy(data, l_databuffer, data.Length);
                    while (totalBytesWritten < UserDataLength)
                    {
                        //Timeout Calcuations should be based on the actual data size not current buffer length.   The timeout calcuations should cover the BW time and the actual targets TxData processing time.                        
                        uint cbSizeOfThisTLV = (uint)l_databuffer.Length + 13;
                        // For 10 user bytes the packet is 15 bytes, so cbSizeOfThisTLV = 28 and
                        // estTime = 2500 + 28 + 50 = 2578 ms.
                        uint estTime = WRITE_TIMEOUT_CONSTANT + cbSizeOfThisTLV + 50; 

                        // The delay comes before every write call, including the first one.
                        Thread.Sleep(_writeDelay);

                        // Execute the Write
                        bytesWritten = port.Write(l_databuffer, estTime);


                        if (bytesWritten <= 0)
                        {
                            // The pipes are reset before throwing, so the next attempt starts on a
                            // reset port.
                            port.ResetPipes();

                            // -2 means the write timed out. Any other value of 0 or less is
                            // reported as a general send failure.
                            if (bytesWritten == COULDNT_KILL_IO)
                            {
                                LogManager.GetLogger(LoggerName).Debug("Write timeout", bytesWritten.ToString());
                                throw new CommonCommunicationException(CommonCommunicationErrorCode.SendTimeOut);
                            }
                            else
                            {
                                LogManager.GetLogger(LoggerName).Debug("Write error", bytesWritten.ToString());
                                throw new CommonCommunicationException(CommonCommunicationErrorCode.SendFailed);
                            }
                        }

                        totalBytesWritten += bytesWritten;

                        // Clear out the 'Left-over' data = Difference between whats available and what remains.
                        Array.Clear(l_databuffer, 0, l_databuffer.Length);
                        int remainBytes = UserDataLength - totalBytesWritten;

                        if (remainBytes > 0)
                        {
                            Array.Copy(data, totalBytesWritten, l_databuffer, 0, remainBytes);
                        }
                    }
                }
                catch (Exception e)
                {
                    LogManager.GetLogger(LoggerName).Debug(e, "Write Data failed");
                    TraceLogger.Instance.WriteError("Fudally Send Data failed");

                    // If the try has exhausted its retries,
                    if (retries == 0)
                    {
                        // CommonException types keep their SendTimeOut or SendFailed code.
                        // Anything else is wrapped as SendFailed.
                        if (e is Pritatro.Common.CustomException.CommonException)
                        {
                            throw;
                        }
                        else
                        {
                            throw new CommonCommunicationException(CommonCommunicationErrorCode.SendFailed, e);
                        }
                    }

                    // wait 1 second before trying again
                    LogManager.GetLogger(LoggerName).Debug("Sleeping 1 sec...");
                    Thread.Sleep(1000);
                    continue;
                }

                // if no exceptions, break out of the
                // retry loop..
                break;
            }

        }

        /// <summary>
        /// Layout: [0]=0xFF, [1]=0x31, [2..3]=len+1 big-endian, [4..]=data, last byte=checksum.
        /// Example: one data byte 0x05 gives FF 31 00 02 05 C8.
        /// </summary>
        static private byte[] CreateSBEPPacket(byte[] data, int len)
        {
            byte[] return_data = new byte[len + 5];
            Array.Copy(data, 0, return_data, 4, len);

            // Increment the length of data being transmitted
            len++;

            return_data[0] = 0xFF;
            return_data[1] = 0x31;
            return_data[2] = (byte)((len >> 8) & 0xFF);
            return_data[3] = (byte)(len & 0xFF);

            byte checksum = 0x00;
            // The checksum sums the header and data bytes modulo 256 and then inverts the result.
            // Example: 0xFF+0x31+0x00+0x02+0x05 = 0x137, so the low byte is 0x37 and 0x37 ^ 0xFF =
            // 0xC8.
            for (int i = 0; i < len + 3; i++)
            {
                checksum += return_data[i];
            }

            return_data[len + 3] = (byte)(checksum ^ 0xFF);
            return return_data;
        }

        /// <summary>
        /// Number of available bytes
        /// </summary>
        public int AvailableReadBytesCount
        {
            get
            {
                throw new NotSupportedException();
            }
        }


        public byte[] ReceiveData()
        {
            // Uses the fixed 1500 ms timeout.
            return this.ReceiveData(this.ReceiveTimeout);
        }

        public byte[] ReceiveData(int timeout)
        {
            CommonCommunicationErrorHelper.CheckIfParameterIsNull(port, CommonCommunicationErrorCode.NotOpen);

            try
            {
                byte[] l_databuffer = new byte[MaxPacketSize];
                // Obtain the fudl usb Port's (CmdID,PktLen)
                int bytesRead = 0;
                // This first read may already hold the whole packet, or only part of it.
                int dataLength = this.GetDataLength(ref l_databuffer, ref bytesRead, timeout);


                if (l_databuffer == null || bytesRead <= 0)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.ReceiveFailed);
                }

                if (bytesRead > MaxPacketSize)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.FudallyPacketLengthEx);
                }

                // allocate fudl usb data buffer to receive
                byte[] ret = new byte[dataLength - 1];


                // recieve what has not been received.
                int RxRemainingBufferSize = dataLength + 4; //Buf Starts CmdID,PktLen,Data <=4Bytes + chksum + xor
                byte[] l_dataRecievedBuffer = new byte[bytesRead];
                Array.Copy(l_databuffer, l_dataRecievedBuffer, bytesRead);

                if (bytesRead < RxRemainingBufferSize)
                {
                    // RxData also writes into ret, but the array it returns is what the caller
                    // gets.
                    byte[] tmpBuf = RxData(l_dataRecievedBuffer, ret, 0, timeout, RxRemainingBufferSize);

                    // SOMETIMES THE TMPBUF WILL BE NULL
                    if (tmpBuf != null)
                    {
                        if (tmpBuf.Length + 5 > MaxPacketSize)
                        {
                            throw new CommonCommunicationException(CommonCommunicationErrorCode.FudallyPacketLengthEx);
                        }
                        return tmpBuf;
                    }
                    else if (tmpBuf == null)
                    {
                        throw new CommonCommunicationException(CommonCommunicationErrorCode.ReceiveFailed);
                    }
                }
                else
                {
                    // copy the received data to the USB packet
                    Array.Copy(l_dataRecievedBuffer, 4, ret, 0, dataLength - 1);
                }
                return ret;
            }
            catch (Pritatro.Common.CustomException.CommonException ex)
            {
                LogManager.GetLogger(LoggerName).Debug(ex, ex.ErrorId, "Read Data failed");
                throw new CommonCommunicationException(CommonCommunicationErrorCode.ReadDataFailed, ex);
            }
        }

        /// <summary>
        /// throws CommunicationException if something is wrong at FUDL USB
        /// </summary>
        /// <returns>data bytes is returned, if no data or FUDL read timeout exception or FUDL HDR error appeared. Byte[0] is Command ID.  Byte[1] is Data Length</returns>
        public int ReceiveData(byte[] buffer, int start)
        {
            return ReceiveData(buffer, start, this.ReceiveTimeout);
        }

        /// <summary>
        /// Copies the user data into buffer at start and returns its byte count. The wait is
        /// timeout ms per port read.
        /// </summary>
        public int ReceiveData(byte[] buffer, int start, int timeout)
        {
            CommonCommunicationErrorHelper.CheckIfParameterIsNull(port, CommonCommunicationErrorCode.NotOpen);

            GeneralErrorHelper.CheckIfParameterIsNull(buffer, GeneralErrorCode.ParameterIsNull);

            try
            {
                byte[] l_databuffer = new byte[MaxPacketSize];

                // Obtain the fudl usb Port's (CmdID,PktLen)
                int bytesRead = 0;
                int dataLength = this.GetDataLength(ref l_databuffer, ref bytesRead, timeout);

                if (l_databuffer == null ||
                    bytesRead <= 0 ||
                    bytesRead > MaxPacketSize)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.ReceiveFailed);
                }

                // Checks that buffer has room before the rest of the packet is read. The first
                // read is already consumed at this point.
                HandleErrors.ValidateArrayStartLength(buffer, start, dataLength - 1);

                int RxRemainingBufferSize = dataLength + 4; //Buf Starts CmdID,PktLen,Data <=4Bytes + chksum + xor


                // recieve what has not been received.
                byte[] l_dataRecievedBuffer = new byte[bytesRead];
                Array.Copy(l_databuffer, l_dataRecievedBuffer, bytesRead);

                if (bytesRead < RxRemainingBufferSize)
                {
                    byte[] tmpBuf = RxData(l_dataRecievedBuffer, buffer, start, timeout, RxRemainingBufferSize);
                    if (tmpBuf == null)
                    {
                        throw new CommonCommunicationException(CommonCommunicationErrorCode.ReceiveFailed);
                    }
                    else
                    {
                        int dataSize = tmpBuf.Length;

                        if (dataSize + 5 > MaxPacketSize)
                        {
                            throw new CommonCommunicationException(CommonCommunicationErrorCode.FudallyPacketLengthEx);
                        }
                        // RxData has already copied the user data into buffer at start.
                        return dataSize;
                    }
                }
                else
                {
                    Array.Copy(l_dataRecievedBuffer, 4, buffer, start, dataLength - 1);
                }

                return dataLength - 1;
            }
            catch (Pritatro.Common.CustomException.CommonException ex)
            {
                LogManager.GetLogger(LoggerName).Debug(ex, ex.ErrorId, "Read Data failed");
                throw new CommonCommunicationException(CommonCommunicationErrorCode.ReadDataFailed, ex);
            }
        }

        public int ReceiveData(byte[] buffer, int start, int timeout, int expectedlength)
        {
            throw new NotSupportedException();
        }

        public byte[] RequestData(byte[] buffer, int start, int length)
        {
            return RequestData(buffer, start, length, ReceiveTimeout);
        }

        /// <summary>
        /// Sends, then waits for one reply packet. Send errors are thrown before any receive is
        /// attempted.
        /// </summary>
        public byte[] RequestData(byte[] buffer, int start, int length, int timeout)
        {
            SendData(buffer, start, length);
            return ReceiveData(timeout);
        }

        /// <summary>
        /// Peeking data is not supported for FudallyUSBCommPipe.
        /// </summary>
        /// <returns></returns>
        public byte[] PeekData(int length, int timeOut)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the port's stream
        /// </summary>
        /// <returns> this operation is not supported. returns null</returns>
        public System.IO.Stream GetStream()
        {
            return null;
        }

        #endregion

        /// <summary>
        /// Performs one port read into databuffer, stores its byte count in bytesRead, and returns
        /// the header length field.
        /// </summary>
        private int GetDataLength(ref byte[] databuffer, ref int bytesRead, int timeout)
        {
            byte[] pktBuffer = new byte[4];

            int readCount = port.Read(databuffer, (uint)timeout);
            if (databuffer == null || readCount <= 0)
            {
                if (readCount == COULDNT_KILL_IO)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.ReceiveTimeOut);
                }
                else
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.ReceiveFailed);
                }
            }

            Array.Copy(databuffer, pktBuffer, 4);

            if (readCount < pktBuffer.Length)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.PacketLengthMismatch);
            }
            bytesRead = readCount;

            // The length is big-endian. Example: header bytes FF 31 01 2C give 300, which means
            // 299 user bytes and a 304-byte packet.
            int dataLength = (pktBuffer[2] << 8) + pktBuffer[3];

            // The length covers the user data plus the checksum byte, and the whole
            // packet (4 header bytes + length) has to fit into one receive buffer.
            if (dataLength < 1 || dataLength + 4 > MaxPacketSize)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.FudallyPacketLengthEx);
            }

            return dataLength;
        }

        /// <summary>
        /// Appends further reads to the bytes already received until PacketSize bytes are present.
        /// It then copies the user data into buffer at start and also returns it as a new array.
        /// </summary>
        private byte[] RxData(byte[] dataRecieved, byte[] buffer, int start, int timeout, int PacketSize)
        {
            int bufSize = dataRecieved.Length;

            // add the recieved bytes count
            int indx = dataRecieved.Length;

            // the size of rest of packet - should be 0 if we are done with the copying
            int remainingBufferSize = PacketSize - bufSize;

            // make room for the rest of the packet
            Array.Resize(ref dataRecieved, PacketSize + MaxPacketSize);

            // Get remaining buffer data
            byte[] _databuffer = new byte[MaxPacketSize];
            while (remainingBufferSize > 0)
            {
                // Every read gets the full timeout, so a packet arriving in several pieces can
                // take several multiples of it.
                bufSize = port.Read(_databuffer, (uint)timeout);
                if (_databuffer == null || bufSize <= 0)
                {
                    port.ResetPipes();

                    if (bufSize == COULDNT_KILL_IO)
                    {
                        LogManager.GetLogger(LoggerName).Debug("Read timeout", bufSize.ToString());
                        throw new CommonCommunicationException(CommonCommunicationErrorCode.ReceiveTimeOut);
                    }
                    else
                    {
                        LogManager.GetLogger(LoggerName).Debug("Read error", bufSize.ToString());
                        throw new CommonCommunicationException(CommonCommunicationErrorCode.ReceiveFailed);
                    }
                }
                // build full received data - including command id and length
                Array.Copy(_databuffer, 0, dataRecieved, indx, bufSize);
                Array.Clear(_databuffer, 0, _databuffer.Length);

                // calculate the rest of bytes to receive
                indx = indx + bufSize;
                remainingBufferSize = remainingBufferSize - bufSize;
            }
            if (indx <= 0 || dataRecieved == null || indx < PacketSize)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.ReceiveFailed);
            }
            // only the bytes of the announced packet belong to it
            indx = PacketSize;
            // PacketSize - 4 is the length field. Subtracting 1 more drops the checksum. Example:
            // PacketSize 15 gives 10 user bytes.
            indx = indx - 4;
            // copy the full received data buffer to the given buffer
            Array.Copy(dataRecieved, 4, buffer, start, indx - 1);

            // send back only user data - truncate all the unnecessary data
            byte[] userData = new byte[indx - 1];
            Array.Copy(dataRecieved, 4, userData, 0, indx - 1);

            return userData;
        }

        /// <summary>
        /// The dispose method required by the IDisposable interface
        /// </summary>
        public void Dispose()
        {
            // Invokes the overloaded dispose method which passes true
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool m_IsDisposed = false;

        /// <summary>
        /// Closes the port when disposing
        /// </summary>
        /// <param name="isDisposing"></param>
        protected virtual void Dispose(bool isDisposing)
        {
            if (m_IsDisposed == false)
            {
                // The finalizer passes false, so the port is closed only through an explicit
                // Dispose.
                if (isDisposing)
                    ClosePort();
                // Only call this when we are flagged as not disposed and the method has actually called a dispose
                m_IsDisposed = true;
            }
        }
    }

}
