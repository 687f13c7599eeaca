/*
 * Wraps one serial port object behind ICommunicationPipe and adds opening, closing, chunked writes
 * and reads, buffer purging and transport logging. The constructor's reliability flag decides, in
 * BasicInit, whether the port is a VirtualSerialPort or a PhySerialPort. OpenPort sets fixed line
 * settings and opens the port, then switches to the SBEP baud rate. It also subscribes to the PnP
 * monitor's DeviceDetached event, and for physical ports it registers the port with
 * RS232DevCreateUtility. ClosePort undoes that registration and subscription. Every read or write
 * failure is logged and then handed to BeginPortDiagnose, which checks USB status only on virtual
 * ports and may trigger the USB analyzer.
 */
using System;
using System.IO;

using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.TetraUtility;

using System.IO.Ports;
namespace Pritatro.Common.Communication.CommunicationPipe
{
    /// <summary>
    /// A class that implements the <see cref="ICommunicationPipe"/> interface which is tailored
    /// for use with Tetra based model electronics.
    /// </summary>
    public class TetraCommPipe : ICommunicationPipe, IDisposable
    {
        #region Members

		/// <summary>
		/// Port name and baud rate are stored by BasicInit and are only applied to the port object
		/// when OpenPort finds it closed.
		/// </summary>
		string _myPortName;
		int _myBaudRate;
        /// <summary>
        /// Created once in BasicInit and never replaced. Its concrete type controls the RS232
        /// handling in OpenPort, the diagnosis in BeginPortDiagnose and the screen-break chunking
        /// in SendData.
        /// </summary>
        ISerialCommPort _mySerialPort;
        /// <summary>
        /// Set only by the first constructor and exposed read-only through NeedCheckAckOnUSB; the
        /// pipe's own send and receive paths do not consult it.
        /// </summary>
        bool _needCheckAckOnUSB;

        private bool _disposed = false;

		/// <summary>
		/// Options database section and key read by the TriggerUSBAnalyzer property.
		/// </summary>
		private const string OPTIONS_COM_LOG_SECTION = "Com_Raw_Data_Log";
		private const string OPTIONS_COM_LOG_TRIGGER_USB_ANALYZER = "Trigger_USB_Analyzer";
        /// <summary>
        /// Latched from the options database on each successful OpenPort and cleared by ClosePort.
        /// BeginPortDiagnose reads this copy, not the live option.
        /// </summary>
        private bool _needTriggerUSBAnalyzer = false;

        /// <summary>
        /// Write()操作，当串口驱动上报拔出时丢弃错误
        /// </summary>
        private bool _supressTrigger = false;

        /// <summary>
        /// 
        /// STL2CPS_IPC  已经打开串口的大程序，意味着我们无法操作
        /// 所以增加一条日志区分
        /// 
        /// </summary>
        private bool _isOpen = false;
        /// <summary>
        /// Set during OpenPort when the port is a PhySerialPort. ClosePort uses it to decide
        /// whether to unregister the port from RS232DevCreateUtility.
        /// </summary>
        private bool _isRS232Port = false;

        private string _location4Log = string.Empty;
        /// <summary>
        /// Defaults to true, so the first constructor, which takes no reliability argument, always
        /// ends up with a VirtualSerialPort.
        /// </summary>
        private bool _isReliable = true;

		#endregion Members

        /// <summary>
        /// Builds a reliable pipe backed by a VirtualSerialPort on the given USB hub instance and
        /// port number. It also records whether callers should check acknowledgements on USB.
        /// </summary>
        public TetraCommPipe(string portName, int baudRate
                            , string location4Log
                            , string usbHubInstance, uint usbHubPortNum
                            , bool needCheckAckOnUSB)
        {
            _needCheckAckOnUSB = needCheckAckOnUSB;

            this.BasicInit(portName, baudRate, location4Log
                , usbHubInstance, usbHubPortNum);
        }


        /// <param name="location4Log">用于记录通讯日志的位置</param>
        /// <param name="usbHubInstance">用于USB诊断</param>
        /// <param name="usbHubPortNum">用于USB诊断</param>
        public TetraCommPipe(string portName, int baudRate
            , string location4Log, bool isReliable
            , string usbHubInstance, uint usbHubPortNum)
        {
            // This must be assigned before BasicInit runs, because BasicInit reads _isReliable to
            // choose the port type; false yields a PhySerialPort.
            this._isReliable = isReliable;

            this.BasicInit(portName, baudRate, location4Log, usbHubInstance, usbHubPortNum);
        }

        /// <summary>
        /// Gets or sets the serial baud rate.
        /// </summary>
        /// <value>The baud rate.</value>
        public int BaudRate
        {
            // Reads the port object directly, so after a successful OpenPort it reports the SBEP
            // rate rather than the constructor's baud rate.
            get { return _mySerialPort.BaudRate; }
            set
            {
                // Only forwarded while the pipe's own open flag is set; otherwise the value is
                // dropped and the port keeps its current rate.
                if (this._isOpen)
                {
                    _mySerialPort.BaudRate = value;
                }
            }
        }

        /// <summary>
        /// Gets the port name.
        /// </summary>
        /// <value>The port name.</value>
        public string PortName
        {
            // This name prefixes every log entry and is compared with PortNumber in detach
            // messages.
            get { return _mySerialPort.PortName; }
        }

        /// <summary>
        /// STL2CPS_IPC  已经打开串口的大程序，意味着我们无法操作
        /// 所以增加一条日志区分
        /// </summary>
        public bool IsOpen
        {
            get
            {
                // This flag belongs to the pipe and is separate from _mySerialPort.IsOpen.
                // OpenPort sets it, ClosePort clears it, and callers may also overwrite it through
                // the setter.
                return this._isOpen;
            }

            set
            {
                this._isOpen = value;
            }
        }

        public int ReadTimeout
        {
            // OpenPort overwrites this with DEFAULT_TIMEOUT right after opening. The four-argument
            // ReceiveData also replaces it on every call, and the new value stays for later reads.
            get { return _mySerialPort.ReadTimeout; }
            set { _mySerialPort.ReadTimeout = value; }
        }

        public int WriteTimeout
        {
            get { return _mySerialPort.WriteTimeout; }
            set { _mySerialPort.WriteTimeout = value; }
        }

        /// <summary>
        /// 构造函数中设置的可靠链路性质
        /// </summary>
        public bool Reliable
        {
            // Changing this after construction does not swap the port object. It only affects the
            // screen-break decision in SendData.
            get { return _isReliable; }
            set { _isReliable = value; }
        }

        /// <summary>
        /// Write()操作，当串口驱动上报拔出时丢弃错误
        /// </summary>
        public bool SupressTriggerUSBAnalyzer
        {
            get
            {
                // When true, BeginPortDiagnose logs the USB status but does not call
                // TriggerUSBAnalyzer.
                return _supressTrigger;
            }
            set
            {
                _supressTrigger = value;
            }
        }

        public bool NeedCheckAckOnUSB
        {
            get { return _needCheckAckOnUSB; }
        }

        #region Public Functions
        public bool OpenPort()
        {
            // Returns true both when the port was already open, in which case configuration is
            // skipped, and when configuration and Open completed without an exception.
            bool isOK = true;

            // The configure-and-open block runs only on a closed port. Calling it again on an open
            // port just reasserts _isOpen.
            if (_mySerialPort.IsOpen == false)
            {
                try
                {
                    // first time open
                    _mySerialPort.PortName = _myPortName;
                    // The constructor's baud rate is in effect when Open is called, and is then
                    // replaced by BAUD_RATE_SBEP. Line settings are fixed at 8 data bits, no
                    // parity and one stop bit.
                    _mySerialPort.BaudRate = _myBaudRate;
                    _mySerialPort.DataBits = 8;
                    _mySerialPort.Parity = Parity.None;
                    _mySerialPort.StopBits = StopBits.One;
                    _mySerialPort.RtsEnable = false;
                    _mySerialPort.DtrEnable = false;

                    // Size of data chunk to write
                    _mySerialPort.WriteBufferSize = (int)TetraCommConstants.MAX_WRITE_SIZE;

                    // SIZE of buffer to read into
                    _mySerialPort.ReadBufferSize = (int)TetraCommConstants.MAX_READ_SIZE;

                    // required RS232 port so set RTS and DTR high
                    if (_mySerialPort is PhySerialPort)
                    {
                        // do not need control FlowControlHandshake, it should be always READY to receive
                        _mySerialPort.RtsEnable = true;
                        _mySerialPort.DtrEnable = true;

                        this._isRS232Port = true;
                    }
                    else
                    {
                        this._isRS232Port = false;
                    }
                    // Any exception from the settings above or from Open falls into the catch
                    // below and leaves isOK false.
                    _mySerialPort.Open();

                    // reset the baud for SBEP mode
                    _mySerialPort.BaudRate = TetraCommConstants.BAUD_RATE_SBEP;
                    // Timeouts are set through the pipe's properties, which forward them to the
                    // port, after the port is open.
                    ReadTimeout = Convert.ToInt32(TetraCommConstants.DEFAULT_TIMEOUT);
                    WriteTimeout = Convert.ToInt32(TetraCommConstants.DEFAULT_TIMEOUT);
                }
                catch (Exception ex)
                {
                    string strMsg = "Serial Port Open Failure";

                    TransportLogger.Error(ex, this.PortName, strMsg);

                    isOK = false;
                }

                if (isOK)
                {
					// The option is read once per successful open, so a change in the options
					// database takes effect at the next open.
					_needTriggerUSBAnalyzer= TriggerUSBAnalyzer;

					// ClosePort removes this handler with a new delegate for the same method and
					// instance. That works because delegate equality compares the target and
					// method.
					TetraPnPMonitor.Instance.DeviceDetached += new EventHandler<TetraPnPMsgEventArgs>(SerialComm_deviceDetached);
                }
                else
                {
                    // On an open failure the analyzer flag still holds its earlier value, which is
                    // false before the first successful open and after ClosePort.
                    this.BeginPortDiagnose();
                }
            }

            if (isOK)
            {
                this._isOpen = true;

                // virtual serial port can't be found by this way
                if (this._isOpen && this._isRS232Port )
                {
                    // Only physical RS232 ports are recorded here, keyed by port name, and
                    // ClosePort removes them again.
                    RS232DevCreateUtility.Instance.AddOpeningRS232Port(this._mySerialPort.PortName, this._mySerialPort as SerialPort);
                }
            }

            return isOK;
        }

        public void ClosePort()
        {
            // Cleared first, so the pipe reports closed even when the early return below is taken.
            this._isOpen = false;

            // This early return skips the RS232 unregistration, the event unsubscription and the
            // analyzer reset.
            if (this._mySerialPort.IsOpen == false)
            {
                string strError = "Can't Close An Unopend Serial Port";
                TraceLogger.Instance.WriteError("Error Message: {0}", strError);
                return;
            }

            try
            {
                // A failed Close is logged and not rethrown, so the cleanup steps below still run.
                _mySerialPort.Close();
            }
            catch (Exception ex)
            {
                string strMsg = "Serial Port Close Failure";
                TraceLogger.Instance.WriteError("Exception: {0}; Message: {1}", ex, strMsg);
            }

            if (this._isRS232Port)
            {
                RS232DevCreateUtility.Instance.RemoveOpeningRS232Port(this._mySerialPort.PortName);
            }

            TetraPnPMonitor.Instance.DeviceDetached -= new EventHandler<TetraPnPMsgEventArgs>(SerialComm_deviceDetached);

            _needTriggerUSBAnalyzer = false;
        }

        public int SendData(byte[] buffer, int start, int expectedLength)
        {
            // Returns -1 if the port is closed or a write throws anything other than a timeout, 0
            // on a timeout or failed validation, and otherwise the number of bytes written.
            uint bytesWritten = 0;
            bool isParamOK = true;

            if (this._mySerialPort.IsOpen == false)
            {
                string strError = "Can't Send Data to An Unopend Serial Port";
                TraceLogger.Instance.WriteError("Error Message: {0}", strError);
                return -1;
            }

            // 参数初步验证，由于这个是项目核心发送接口，不一定进行更友好的验证和返回
            if (buffer == null)
            {
                isParamOK = false;
            }
            if (start < 0)
            {
                isParamOK = false;
            }
            if (buffer != null && start >= buffer.Length)
            {
                isParamOK = false;
            }
            // Example: for a 100-byte buffer with start 10, expectedLength 90 passes and 91 fails
            // validation.
            if (buffer != null && expectedLength > (buffer.Length - start))
            {
                isParamOK = false;
            }

            if (isParamOK)
            {
                uint restOfBytes2write = Convert.ToUInt32(expectedLength);
                uint wholeSize2write = Convert.ToUInt32(expectedLength);
                uint tempSize2Write = 0;

                // True only for an unreliable pipe whose port is still a VirtualSerialPort, and
                // whose length is an exact multiple of FUK_MAX_DATA_TRANS_SIZE. Since BasicInit
                // gives unreliable pipes a PhySerialPort, this needs Reliable to be set false
                // after building a reliable pipe.
                bool isScreenBreakTimeout = (this.Reliable == false && _mySerialPort is VirtualSerialPort && expectedLength % TetraCommConstants.FUK_MAX_DATA_TRANS_SIZE == 0);

                // Each pass writes at most one chunk. Example: with a chunk limit C and
                // expectedLength 2C+5, the loop issues writes of C, C and then 5 bytes.
                while (restOfBytes2write > 0)
                {
                    try
                    {
                        // for virtual serial on some machines(e.g. elitebook840G2 + Win7PE) will always cause data loss on USB, seems this is related to performace of the platform
                        if (isScreenBreakTimeout)
                        {
                            // this splited is a work around, after SPLIT, transport layer will select SPLITTED T2C command or normal T2C command. 
                            // In SPLITTED T2C command, a fake MAX_PACKET_LENGTH was declared, so that screen break will kick in, then we need do add manual screen break to break the data
                            tempSize2Write = restOfBytes2write > TetraCommConstants.MAX_SPLIT_WRITE_SIZE ? TetraCommConstants.MAX_SPLIT_WRITE_SIZE : restOfBytes2write;
                        }
                        else
                        {
                            // So MAX_SPLIT_WRITE_SIZE < MAX_COMPRESS_WRITE_SIZE < FUK_MAX_DATA_TRANS_SIZE
                            // this big 5MB loop-write now supports the 'ResetDevice' command: one T2C that send big volume data
                            tempSize2Write = restOfBytes2write > TetraCommConstants.MAX_COMPRESS_WRITE_SIZE ? TetraCommConstants.MAX_COMPRESS_WRITE_SIZE : restOfBytes2write;
                        }

                        // The offset advances by the bytes already written, so each chunk
                        // continues where the previous one ended.
                        this._mySerialPort.Write(buffer, start + Convert.ToInt32(bytesWritten), Convert.ToInt32(tempSize2Write));

                        bytesWritten += tempSize2Write;

                        // The remaining count is recomputed from the total minus bytes written
                        // rather than decremented.
                        restOfBytes2write = wholeSize2write - bytesWritten;
                    }
                    catch (TimeoutException)
                    {
                        // A timeout logs how many bytes had already gone out, runs diagnosis and
                        // returns 0, even if earlier chunks were sent.
                        TransportLogger.Write(this.PortName, buffer, start, Convert.ToInt32(bytesWritten)
                            , "Failed: Write Data >>> expectedLength[{0}]/bytesWritten[{1}]", expectedLength, bytesWritten);

                        this.BeginPortDiagnose();

                        return 0;
                    }
                    catch (InvalidOperationException)
                    {
                        // InvalidOperationException, for example when the port was closed
                        // underneath this call, ends the send with -1 after the same logging and
                        // diagnosis.
                        TransportLogger.Write(this.PortName, buffer, start, Convert.ToInt32(bytesWritten)
                            , "Failed: Write Data >>> expectedLength[{0}]/bytesWritten[{1}]", expectedLength, bytesWritten);

                        TransportLogger.Write(this.PortName, buffer, start, Convert.ToInt32(bytesWritten)
                            , "Failed: Write Data >>> expectedLength[{0}]/bytesWritten[{1}]", expectedLength, bytesWritten);
                        this.BeginPortDiagnose();

                        return -1;
                    }
                    catch (Exception)
                    {
                        TransportLogger.Write(this.PortName, buffer, start, Convert.ToInt32(bytesWritten)
                           , "Failed: Write Data >>> expectedLength[{0}]/bytesWritten[{1}]", expectedLength, bytesWritten);
                        this.BeginPortDiagnose();

                        return -1;
                    }
                }
            }

            // This success log is also reached when validation failed. In that case bytesWritten
            // is still 0 and 0 is returned.
            TransportLogger.Write(this.PortName, buffer, start, Convert.ToInt32(bytesWritten)
                 , "Write Data >>> expectedLength[{0}]/bytesWritten[{1}]", expectedLength, bytesWritten);

            return Convert.ToInt32(bytesWritten);
        }

        /// <summary>
        /// 经测试，串口的读取，当设备上报长度小于读缓冲区预设时，不反馈的现象。
        /// 这个接口用来读取可能存在的第一段数据（例如错误上报），而不是连续的多个字节
        /// 这个接口的使用情境一定于具体的应用有关
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        public int ReceiveDataOnce(byte[] buffer, int start)
        {
            if(buffer == null)
            {// 参数不合法，不再作更友好的提示
                // A null buffer returns -1 without going through MyReceiveData.
                return -1;
            }

            // The space from start to the end of the buffer is passed as the expected length.
            return this.MyReceiveData(buffer, start, buffer.Length - start, true);
        }

        public int ReceiveData(byte[] buffer, int start, int expectedLength)
        {
            // The false flag makes MyReceiveData keep reading until exactly expectedLength bytes
            // arrive, or until a failure occurs.
            return MyReceiveData(buffer, start, expectedLength, false);
        }

        /// <summary>
        /// 丢弃发送缓冲区内的数据
        /// </summary>
        public void PurgeOutputBuffer()
        {
            // On a closed port the purge is skipped, and the attempt is logged as info rather than
            // as an error.
            if (this._mySerialPort.IsOpen == false)
            {
                string strError = "Can't Purge TX Data on An Unopend Serial Port";
                TransportLogger.WriteInfo(this.PortName, strError);
                return;
            }

            try
            {
                // Purge errors are logged and swallowed, so callers cannot tell whether pending
                // output was really discarded.
                _mySerialPort.DiscardOutBuffer();
            }
            catch (InvalidOperationException ex)
            {
                string strMsg = "The specified port is not open when try to purge serial port TX";
                TransportLogger.Error(ex, this.PortName, strMsg);
            }
            catch (Exception ex)
            {
                string strMsg = "Serial Port Purge TX Failure";
                TransportLogger.Error(ex, this.PortName, strMsg);
            }
        }

        /// <summary>
        /// 丢弃接收缓冲区内的数据
        /// 要用这个接口来丢弃错误的数据，例如：主机先接收到了86，但是接受开始ID是80，不清理会导致数据层出不穷
        /// </summary>
        public void PurgeInputBuffer()
        {
            // Like PurgeOutputBuffer, this logs and returns on a closed port, and swallows any
            // exception raised by DiscardInBuffer.
            if (this._mySerialPort.IsOpen == false)
            {
                string strError = "Can't Purge RX Data on An Unopend Serial Port";
                TransportLogger.WriteInfo(this.PortName, strError);
                return;
            }

            try
            {
                _mySerialPort.DiscardInBuffer();
            }
            catch (InvalidOperationException ex)
            {
                string strMsg = "The specified port is not open when try to purge serial port RX";
                TransportLogger.Error(ex, this.PortName, strMsg);
            }
            catch (Exception ex)
            {
                string strMsg = "Serial Port Purge RX Failure";
                TransportLogger.Error(ex, this.PortName, strMsg);
            }
        }
        #endregion Public Functions


        public int ReceiveTimeout 
		{
			// Another alias for the port's ReadTimeout, sharing the value with the ReadTimeout
			// property.
			get { return _mySerialPort.ReadTimeout; }
			set { _mySerialPort.ReadTimeout = value; }
		}

        #region ICommunicationPipe Members
        public void OpenPort(int timeout)
        {
            // The timeout argument is ignored, and OpenPort's success flag is not passed back to
            // the caller.
            this.OpenPort();
        }

        void ICommunicationPipe.SendData(byte[] buffer, int start, int length)
        {
            // The count and the -1/0 failure codes from SendData are discarded, so callers using
            // the interface cannot see a failed send.
            this.SendData(buffer, start, length);
        }

        public byte[] ReceiveData()
        {
            // Only the buffer-and-count receive overloads are supported; this and the other
            // array-returning or peek members throw NotSupportedException.
            throw new NotSupportedException();
        }

        public byte[] ReceiveData(int timeout)
        {
            throw new NotSupportedException();
        }

        public int ReceiveData(byte[] buffer, int start)
        {
            throw new NotSupportedException();
        }

        public int ReceiveData(byte[] buffer, int start, int timeout, int expectedlength)
        {
            int bytesRead = 0;

            // On a closed port this returns 0 without logging, whereas MyReceiveData would return
            // -1.
            if (this._mySerialPort.IsOpen)
            {
                _mySerialPort.ReadTimeout = timeout;
                bytesRead = MyReceiveData(buffer, start, expectedlength, false);
            }

            return bytesRead;
        }

        public byte[] RequestData(byte[] buffer, int start, int length)
        {
            throw new NotSupportedException();
        }

        public byte[] RequestData(byte[] buffer, int start, int length, int timeout)
        {
            throw new NotSupportedException();
        }

        public byte[] PeekData(int length, int timeOut)
        {
            throw new NotSupportedException();
        }

        public Int32 AvailableReadBytesCount
        {
            get { throw new NotSupportedException(); }
        }

        #endregion

        #region Helper Functions

        public Stream GetStream()
        {
            // No stream is exposed; callers always get null.
            return null;
        }

        /// <summary>
        /// With readExisting true, a single Read call returns whatever the port delivers, up to the
        /// smaller of expectedLength and MAX_READ_SIZE. With false, it loops until expectedLength
        /// bytes are read.
        /// </summary>
        private int MyReceiveData(byte[] buffer, int start, int expectedLength, bool readExisting)
        {
            Int32 bytesRead = 0;
            bool isParamOK = true;
            String strError = null;
            // A closed port marks the result -1, but validation and the final log still run before
            // -1 is returned.
            if (this._mySerialPort.IsOpen == false)
            {
                strError = "Can't Receive Data from An Unopend Serial Port";
                TransportLogger.WriteInfo(this.PortName, strError);

                isParamOK = false;
                bytesRead = -1;
            }

            // 参数初步验证，由于这个是项目核心接收接口，不一定进行更友好的验证和返回
            if (buffer == null)
            {
                isParamOK = false;
                bytesRead = -1;
            }
            if (buffer != null && start >= buffer.Length)
            {
                isParamOK = false;
                bytesRead = -1;
            }
            if (buffer != null && expectedLength > (buffer.Length - start))
            {
                isParamOK = false;
                bytesRead = -1;
            }

            if (isParamOK)
            {
                // The do-while runs at least once, so an expectedLength of 0 still issues one Read
                // call with a count of 0.
                uint restOfBytes2read = Convert.ToUInt32(expectedLength);
                do
                {
                    try
                    {
                        // Each request is capped at MAX_READ_SIZE, the same size OpenPort gives
                        // the read buffer.
                        uint tempSize4Read = restOfBytes2read > TetraCommConstants.MAX_READ_SIZE ? TetraCommConstants.MAX_READ_SIZE : restOfBytes2read;

                        DateTime readStartTime = System.DateTime.Now;
                        // Read can return fewer bytes than requested. bytesRead moves the write
                        // offset so the next pass fills in after what has arrived.
                        Int32 tempReaded = this._mySerialPort.Read(buffer, start + bytesRead, Convert.ToInt32(tempSize4Read)); // Read() 是同步方法且会抛异常

                        TimeSpan ts = System.DateTime.Now - readStartTime;
                        // A slow Read over one second is only logged; the data it returned is
                        // still used.
                        if (ts.TotalMilliseconds > 1000)
                        {
                            strError = string.Format("mySerialPort.Read() spend time[{0}]ms on Port[{1}]", ts.TotalMilliseconds, this.PortName);
                            TransportLogger.WriteInfo(this.PortName, strError);
                              strError = string.Format("mySerialPort.Read() spend time[{0}]ms on Port[{1}]", ts.TotalMilliseconds, this.PortName);
                            TransportLogger.WriteInfo(this.PortName, strError);
                        }
                        bytesRead += tempReaded;

                        // Example: if expectedLength is 10 and the first Read returns 4, the next
                        // pass asks for 6 bytes at offset start+4.
                        restOfBytes2read = Convert.ToUInt32(expectedLength - bytesRead);
                    }
                    catch (TimeoutException ex)
                    {
                        // A timeout runs diagnosis and returns 0, dropping the count of any bytes
                        // that were already read into the buffer.
                        TransportLogger.Error(ex, this.PortName, "Failed: Read() timeout[{0}]. expectedLength[{1}]/bytesRead[{2}]", ReadTimeout, expectedLength, bytesRead);

                        this.BeginPortDiagnose();

                        return 0;
                    }
                    catch (InvalidOperationException ex)
                    {
                        TransportLogger.Error(ex, this.PortName, "Failed: Read() timeout[{0}]. expectedLength[{1}]/bytesRead[{2}]", ReadTimeout, expectedLength, bytesRead);

                        this.BeginPortDiagnose();

                        return -1;
                    }
                    catch (Exception ex)
                    {
                        TransportLogger.Error(ex, this.PortName, "Failed: Read() timeout[{0}]. expectedLength[{1}]/bytesRead[{2}]", ReadTimeout, expectedLength, bytesRead);

                        this.BeginPortDiagnose();

                        return -1;
                    }
                } while (readExisting == false && restOfBytes2read > 0);
            }

            // If more bytes than expected were counted, the data is logged and diagnosis runs.
            // Then a CCustomException is thrown with the code string of
            // Comm_ERR_RECEIVED_LENGTH_BEYOND_EXPECTED.
            if (bytesRead > expectedLength)
            {
                TransportLogger.Write(this.PortName, buffer, start, bytesRead, "Failed: Read Data <<< expectedLength[{0}]/bytesRead[{1}]", expectedLength, bytesRead);

                this.BeginPortDiagnose();

                throw new CCustomException(CommRC.Comm_ERR_RECEIVED_LENGTH_BEYOND_EXPECTED.ToString(), "received data length greater than expected length");
            }

            // Also reached when validation failed, in which case -1 is logged and returned.
            TransportLogger.Write(this.PortName, buffer, start, bytesRead, "Read Data <<< expectedLength[{0}]/bytesRead[{1}]", expectedLength, bytesRead);

            return bytesRead;
        }

        /// <summary>
        /// This is a failure leg helper fuction, will be called when any failure happened.
        /// It will only trigger USB diagnose mechanism when:
        /// 1) Connection on port level just closed by SBL2 when device detached; 
        /// 2) No other devices attached on the same SBL2 Hub path
        /// </summary>
        private void BeginPortDiagnose()
        {
            // Check USB connection status, only PnP the device when connection status is ‘Connection closed by the hub’/ 'Connection closed due to unplug'
            if (_mySerialPort is VirtualSerialPort)
            {
                // Failures on a physical port take no action here; only virtual ports are queried
                // for USB status.
                USB_CONNECTION_STATUS status = default(USB_CONNECTION_STATUS);
                VirtualSerialPort usbCom4ScbMode = _mySerialPort as VirtualSerialPort;

                // If the status query returns false, nothing is logged and the analyzer is not
                // considered.
                if (usbCom4ScbMode.GetUSBPortStatus(out status))
                {
                    String statusMsg = USBDiagnose.ConnectionStatusCodeToStr(status);

                    String usbProblem = "USB Status is: ";
                    usbProblem += statusMsg;

                    TransportLogger.WriteInfo(this.PortName, usbProblem);

                    if (USB_CONNECTION_STATUS.DeviceDisconnected == status)
                    {
						// The analyzer is triggered only when three conditions hold: the device
						// reports disconnected, the option was latched as true at open, and the
						// caller has not suppressed it.
						if (_needTriggerUSBAnalyzer && (this.SupressTriggerUSBAnalyzer == false))
						{
							usbCom4ScbMode.TriggerUSBAnalyzer();
						}
                    }
                }
            }
        }

        private void BasicInit(string portName, int baudRate 
            , string location4Log
            , string usbHubInstance, uint usbHubPortNum)
        {
            // Only stores settings and creates the port object; nothing is opened here.
            this._location4Log = location4Log;

            this._myPortName = portName;
            this._myBaudRate = baudRate;

            // _isReliable must already hold the constructor's value, since it decides which port
            // class is created.
            if (this._isReliable)
                this._mySerialPort = newOneVirtualSerialPort(portName, usbHubInstance, usbHubPortNum);
            else
                this._mySerialPort = newOnePhySerialPort();
		}

		void SerialComm_deviceDetached(object obj, TetraPnPMsgEventArgs args)
		{
			// Scans the detach messages and closes the pipe on the first message whose PortNumber
			// equals PortName as an exact string match. ClosePort also removes this handler.
			for (int i = 0; i < args.MsgList.Count; i++)
			{
				if (args.MsgList[i].PortNumber == this.PortName)
				{
					this.ClosePort();
					break;
				}
			}
		}

		private bool TriggerUSBAnalyzer
		{
			get
			{
				// The option is read again on every access, but OpenPort only reads it once per
				// successful open.
				string strTriggerUSBAnalyzer = OptionsDatabaseSingleton.Instance.GetValue(OPTIONS_COM_LOG_SECTION, OPTIONS_COM_LOG_TRIGGER_USB_ANALYZER);
				if (string.IsNullOrEmpty(strTriggerUSBAnalyzer))
				{
					// A missing or empty option value means the analyzer is not triggered.
					return false;
				}
				else
				{
					// bool.TryParse accepts only "True" or "False", ignoring case and
					// surrounding spaces. Any other text means the analyzer is not triggered.
					bool isTrigger;
					return bool.TryParse(strTriggerUSBAnalyzer, out isTrigger) && isTrigger;
				}
			}
		}
        #endregion

        /// <summary>
        /// Utility function for Serial port initialization
        /// </summary>
        /// <returns></returns>
        private VirtualSerialPort newOneVirtualSerialPort(string portName, String usbHubInstance, UInt32 usbHubPortNum)
        {
            return new VirtualSerialPort(portName, usbHubInstance, usbHubPortNum);
        }
        
        /// <summary>
        /// Utility function for Serial port initialization
        /// </summary>
        /// <returns></returns>
        private PhySerialPort newOnePhySerialPort()
        {
            return new PhySerialPort();
        }


        //Implement IDisposable.
        public void Dispose()
        {
            //覆盖和屏蔽其他的潜在的Dispose()方法
            Dispose(true);
            // Dispose(true) releases the port object; the flag set in its finally block keeps
            // repeated calls harmless.
            GC.SuppressFinalize(this);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the
        // runtime from inside the finalizer and you should not reference
        // other objects. Only unmanaged resources can be disposed.
        private void Dispose(bool disposing)
        {
            //防止资源被释放两次
            if (_disposed)
            {
                // Once _disposed is set, later calls do nothing.
                return;
            }
            try
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {
                    // The port is disposed according to its concrete type. This does not
                    // unsubscribe from DeviceDetached or unregister from RS232DevCreateUtility;
                    // only ClosePort does that.
                    PhySerialPort physicalPort = this._mySerialPort as PhySerialPort;
                    if(physicalPort != null)
                    {
                        physicalPort.Dispose();
                    }

                    VirtualSerialPort virtualPort = this._mySerialPort as VirtualSerialPort;
                    if (virtualPort != null)
                    {
                        virtualPort.Dispose();
                    }
                }
            }
            finally
            {
                //设置标志，防止资源被释放两次
                _disposed = true;
            }
        }
    }
}
