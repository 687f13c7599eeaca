/*
 * Drives a serial port through Win32 handles held by a WinAPIWrapper, opened for overlapped I/O.
 * The property setters validate and cache line settings and timeouts, and Open pushes them to the
 * device; the two timeouts are also applied at once while the port is open. Open creates the file
 * handle, two events and two unmanaged OVERLAPPED blocks, and ReleaseResource frees them; a
 * failing Open, Close and Dispose all end there. Read and Write share a lock, the purges and
 * timeout changes each have their own, and Close takes all three before releasing, so it waits for
 * a call already running. USB hub diagnostics are passed through to USBDiagnose.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Threading;
using Pritatro.Common.Communication.TetraUtility;
using Pritatro.Common.CustomException;
using static Pritatro.Common.Communication.TetraUtility.NativeMethods;

namespace Pritatro.Common.Communication.CommunicationPipe
{
    /// <summary>
    /// Serial communication port class
    /// </summary>
    internal class VirtualSerialPort : ISerialCommPort, IDisposable
    {
        /// <summary>
        /// Created in the constructor for the given port name; the handle, event, purge and timeout
        /// calls in this class go through it.
        /// </summary>
        private  WinAPIWrapper _nativeAPISet;

        /// <summary>
        /// Cached line settings. The setters only validate and store them, and Open copies them
        /// into _dcb, so a change made while the port is open takes effect at the next Open.
        /// </summary>
        private int _baudRate;
        private string _portName;
        private int _dataBit;
        private Parity _parity;
        private StopBits _stopBits;
        private bool _rtsEnable;
        private bool _dtrEnable;
        private int _writeBufferSize;
        private int _readBufferSize;

        /// <summary>
        /// Timeouts as given by the caller, 0 by default; -1 is stored as is and becomes 4294967295
        /// when cast to uint for the native structure.
        /// </summary>
        private int _writeTimeout;
        private int _readTimeout;

        /// <summary>
        /// Read through IsOpen under _openCloseLock and cleared by ReleaseResource.
        /// </summary>
        private bool _bOpen;
        /// <summary>
        /// Port handle from CreateFile, stored only after GetFileType has accepted it.
        /// </summary>
        private IntPtr _fileHandle;
        private IntPtr _readEvent;
        private IntPtr _writeEvent;
        /// <summary>
        /// Allocated with AllocHGlobal so their address cannot move while an overlapped read or
        /// write is pending; freed in ReleaseResource.
        /// </summary>
        private IntPtr _olRead;
        private IntPtr _olWrite;

        /// <summary>
        /// Close nests _rWLock, _purgeLock and _timeoutsLock in that order, and ReleaseResource
        /// then takes _openCloseLock; other code taking several of them should keep that order.
        /// </summary>
        private object _rWLock = new object();
        private object _purgeLock = new object();
        private object _timeoutsLock = new object();
        private object _openCloseLock = new object();

        private DCB _dcb;
        /// <summary>
        /// Last timeouts applied or pending; Read and Write take their wait constants from it, and
        /// SetReadTimeout and SetWriteTimeout copy it before changing one field.
        /// </summary>
        private CommTimeouts _commTimeouts;

        /// <summary>
        /// Set once Dispose(bool) has run, so later Dispose calls do nothing.
        /// </summary>
        private bool _disposed;

        // Per usb port hub specific
        private string _usbHubInstance = string.Empty;
        /// <summary>
        /// Used only by GetUSBPortStatus; an empty instance or port 0 makes it report no device.
        /// </summary>
        private uint _usbHubPortNum;

        #region Init

        /// <summary>
        /// Defaults are 9600 baud, 8 data bits, no parity, one stop bit, RTS and DTR off and zeroed
        /// timeouts. portName is stored without CheckPortNameFormat, which only the PortName setter
        /// runs; the port stays closed until Open.
        /// </summary>
        public VirtualSerialPort(string portName, string usbHubInstance, uint usbHubPortNum)
        {
            _portName = "";
            _baudRate = 9600;
            _dataBit = 8;
            _stopBits = StopBits.One;
            _parity = Parity.None;
            _rtsEnable = false;
            _dtrEnable = false;
            _writeBufferSize = 1024;
            _readBufferSize = 1024;
            _bOpen = false;
            _nativeAPISet = new WinAPIWrapper(portName);

            _portName = portName;
            // true gives all-zero fields instead of a copy of the cache.
            _commTimeouts = CreateAndIniTimeouts(true);

            _usbHubInstance = usbHubInstance;
            _usbHubPortNum = usbHubPortNum;
        }
        #endregion



        #region Destructor

        /// <summary>
        /// Port object destructor
        /// </summary>
        ~VirtualSerialPort()
        {
            // Runs the same release path as Dispose, so a port never disposed still closes its
            // handles and frees the OVERLAPPED memory.
            Dispose(false);
        }
        #endregion
        #region  ISerialPort Member

        /// <summary>
        /// Get or Set the BaudRate
        /// </summary>
        public int BaudRate
        {
            get
            {
                return _baudRate;
            }
            set
            {
                // Only positivity is checked here; whether the device accepts the rate shows only
                // when SetCommState runs in Open.
                if (value <= 0)
                {
                    throw new CommonException(CommonErrorCode.InvalidParameter);
                }
                _baudRate = value;
            }
        }

        /// <summary>
        /// Get or Set the PortName
        /// </summary>
        public string PortName
        {
            get
            {
                return _portName;
            }
            set
            {
                CheckPortNameFormat(value);
                _portName = value;
            }
        }

        public int DataBits
        {
            get
            {
                return _dataBit;
            }
            set
            {
                // Open writes this into the DCB ByteSize.
                if (value < 5 || value > 8)
                {
                    throw new CommonException(CommonErrorCode.InvalidParameter);
                }
                _dataBit = value;
            }
        }

        public Parity Parity
        {
            get
            {
                return _parity;
            }
            set
            {

                // Allows the five Parity members; their numbers match the Win32 parity codes, so
                // Open casts straight to the DCB byte.
                if (value < Parity.None || value > Parity.Space)
                {
                    throw new CommonException(CommonErrorCode.InvalidParameter);
                }
                _parity = value;
            }
        }

        public StopBits StopBits
        {
            get
            {
                return _stopBits;
            }
            set
            {
                // Rejects StopBits.None; One, Two and OnePointFive pass and are mapped in
                // ConvertStopBitsFromEnumToByte.
                if (value < StopBits.One || value > StopBits.OnePointFive)
                {
                    throw new CommonException(CommonErrorCode.InvalidParameter);
                }
                _stopBits = value;
            }
        }

        /// <summary>
        /// Open turns this into RtsControl.Enable or Disable; DtrEnable works the same way for
        /// DtrControl.
        /// </summary>
        public bool RtsEnable
        {
            get
            {
                return _rtsEnable;
            }
            set
            {
                _rtsEnable = value;
            }
        }

        public bool DtrEnable
        {
            get
            {
                return _dtrEnable;
            }
            set
            {
                _dtrEnable = value;
            }
        }

        // Do not use now 
        public int WriteBufferSize
        {
            get
            {
                return _writeBufferSize;
            }
            set
            {
                if (value <= 0)
                {
                    throw new CommonException(CommonErrorCode.InvalidParameter);
                }
                _writeBufferSize = value;
            }
        }

        // Do not use now
        public int ReadBufferSize
        {
            get
            {
                return _readBufferSize;
            }
            set
            {
                if (value <= 0)
                {
                    throw new CommonException(CommonErrorCode.InvalidParameter);
                }
                _readBufferSize = value;
            }
        }

        public int WriteTimeout
        {
            get
            {
                return _writeTimeout;
            }
            set
            {
                // -1 and any value from 0 up pass; -2 throws InvalidParameter.
                if (value < 0 && value != -1)
                {
                    throw new CommonException(CommonErrorCode.InvalidParameter);
                }

                int writeTimeout = value;

                // While open, the value goes to the device at once and is kept only if
                // SetCommTimeouts succeeds; a failure keeps the old value and throws nothing.
                // While closed, it is stored for the next Open.
                if (IsOpen)
                {
                    if (SetWriteTimeout((uint)writeTimeout))
                    {
                        _writeTimeout = writeTimeout;
                    }

                }
                else
                {
                    _writeTimeout = writeTimeout;
                }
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
                // Same rules as WriteTimeout, applied through SetReadTimeout.
                if (value < 0 && value != -1)
                {
                    throw new CommonException(CommonErrorCode.InvalidParameter);
                }
                
                int readTimeout = value;

                if (IsOpen)
                {
                    if (SetReadTimeout((uint)readTimeout))
                    {
                        _readTimeout = readTimeout;
                    }

                }
                else
                {
                    _readTimeout = readTimeout;
                }
            }

        }
        public bool IsOpen
        {
            get
            {
                // Shares the lock with ReleaseResource, so the flag is not read halfway through a
                // release.
                lock (_openCloseLock)
                {
                    return _bOpen;
                }
            }
        }
        /// <summary>
        /// Each step runs only if the ones before passed; any failure releases what was stored and
        /// throws OpenComPortError, and _bOpen becomes true only after every step succeeds.
        /// </summary>
        public void Open()
        {
            bool stepPass = true;
            uint type = (uint)FileType.Unknown;
            IntPtr temPointer = default(IntPtr);

            // 1.Create file
            if (string.IsNullOrEmpty(_portName))
            {
                // An empty name fails here, before any native call.
                throw new ArgumentNullException("_portName", "Port Name is null");
            }

            // add windows si file name prefix to support com port
            stepPass = this._nativeAPISet.WrapperCreateFile("\\\\.\\" + _portName, DESIRED_ACCESS_GENERIC_READ | DESIRED_ACCESS_GENERIC_WRITE,
                                                FILE_SHARE_NONE, CREATION_DISPOSITION_OPEN_EXISTING, FILE_FLAG_OVERLAPPED, ref temPointer);

            // 2.validate file
            if (stepPass)
            {
                // CreateFile above asked for exclusive read-write access with overlapped I/O;
                // GetFileType must then report a character device or Unknown, and any other type
                // fails the open.
                stepPass = this._nativeAPISet.WrapperGetFileType(temPointer, ref type);
                if (stepPass && type != (uint) FileType.Char && type != (uint) FileType.Unknown)
                {
                    stepPass = false;
                }
            }

            if (stepPass)
            {
                // From here ReleaseResource can see and close the handle on a later failure.
                _fileHandle = temPointer;
                stepPass = this._nativeAPISet.WrapperCreateEvent(true, false, ref _readEvent);
            }

            if (stepPass)
            {
                stepPass = this._nativeAPISet.WrapperCreateEvent(true, false, ref _writeEvent);
            }

            // 3.Create event and overlapped
            if (stepPass)
            {
                // Zero offsets plus the event handle, copied into unmanaged memory that _olRead
                // and _olWrite point to.
                OVERLAPPED Overlapped = new OVERLAPPED(UIntPtr.Zero, UIntPtr.Zero, 0, 0, _readEvent);
                _olRead = Marshal.AllocHGlobal(Marshal.SizeOf(Overlapped));
                Marshal.StructureToPtr(Overlapped, _olRead, false);

                OVERLAPPED Overlapped2 = new OVERLAPPED(UIntPtr.Zero, UIntPtr.Zero, 0, 0, _writeEvent);
                _olWrite = Marshal.AllocHGlobal(Marshal.SizeOf(Overlapped));
                Marshal.StructureToPtr(Overlapped2, _olWrite, false);

            }

            // 4.Set port state 
            if (stepPass)
            {
                // SetCommState needs DCBLength to hold the struct size; the lines below copy the
                // cached settings, so changes made through the setters since the last Open apply
                // now.
                _dcb.DCBLength = (uint) Marshal.SizeOf(typeof (DCB));
                _dcb.BaudRate = (uint) BaudRate;
                // The StopBits enum numbers differ from the DCB stop-bit codes, so they are mapped
                // rather than cast.
                _dcb.StopBits = ConvertStopBitsFromEnumToByte(this._stopBits);
                _dcb.RtsControl = this._rtsEnable ? RtsControl.Enable : RtsControl.Disable;
                _dcb.DtrControl = this._dtrEnable ? DtrControl.Enable : DtrControl.Disable;
                _dcb.ByteSize = (byte)DataBits;
                _dcb.Parity = (byte)this._parity;
                
                stepPass = this._nativeAPISet.WrapperSetCommState(_fileHandle, ref _dcb);
            }

            // 5.Set timeouts
            if (stepPass)
            {                
                // Applies the cached _commTimeouts, with ReadTimeout and WriteTimeout copied in.
                _commTimeouts.ReadTotalTimeoutConstant = (uint)_readTimeout;
                // The interval and multiplier fields stay zero, as nothing in this class sets
                // them.
                _commTimeouts.WriteTotalTimeoutConstant = (uint)_writeTimeout;
                stepPass = this._nativeAPISet.WrapperSetCommTimeouts(_fileHandle, ref _commTimeouts);
            }

            // 6.Release resource and throw exception if any error occur
            if (!stepPass)
            {
                // Clears _bOpen and frees whatever was stored before throwing.
                ReleaseResource();
                throw new CommonException(CommonErrorCode.OpenComPortError);
            }

            _bOpen = true;

        }
        /// <summary>
        /// Takes the read-write, purge and timeout locks in turn, so it waits for any call using
        /// them, then ReleaseResource adds _openCloseLock. A second Close finds every handle
        /// already reset and only clears _bOpen again.
        /// </summary>
        public void Close()
        {
            lock (_rWLock)
            {
                lock (_purgeLock)
                {
                    lock (_timeoutsLock)
                    {
                        ReleaseResource();
                    }

                }
            }

        }
        /// <summary>
        /// Throws PortDisabled when closed; _purgeLock makes Close wait for the purge.
        /// </summary>
        public void DiscardOutBuffer()
        {
            // now we suppose the port must be opened
            if (!IsOpen)
            {
                throw new CommonException(CommonErrorCode.PortDisabled);
            }

            const uint dwFlags = DISCARDOUTPUTFLAG;
            lock (_purgeLock)
            {
                this._nativeAPISet.WrapperPurgeComm(_fileHandle, dwFlags);
            }

        }
        /// <summary>
        /// Same as DiscardOutBuffer, with the input-discard flag.
        /// </summary>
        public void DiscardInBuffer()
        {
            // now we suppose the port must be opened
            if (!IsOpen)
            {
                throw new CommonException(CommonErrorCode.PortDisabled);
            }

            const uint dwFlags = DISCARDINPUTFLAG;
            lock (_purgeLock)
            {
                this._nativeAPISet.WrapperPurgeComm(_fileHandle, dwFlags);
            }

        }
        /// <summary>
        /// Checks run in order: closed port, null buffer, negative offset or count, then range.
        /// Example: a 10-byte buffer with offset 4 allows count up to 6; count 7 gives 6 &lt; 7 and
        /// throws InvalidArgument.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            // now we suppose the port must be opened
            if (!IsOpen)
            {
                throw new CommonException(CommonErrorCode.PortDisabled);
            }

            if (buffer == null)
            {
                throw new CommonException(CommonErrorCode.InvalidNULLPoiterReference);
            }

            if (offset < 0)
            {
                throw new CommonException(CommonErrorCode.InvalidParameter);
            }

            if (count < 0)
            {
                throw new CommonException(CommonErrorCode.InvalidParameter);
            }

            if ((buffer.Length - offset) < count)
            {
                throw new CommonException(CommonErrorCode.InvalidArgument);
            }

            int readCount;
            // _rWLock lets only one read or write run at a time and lets Close wait for it; the
            // returned count is what ReadFileAsyn reports.
            lock (_rWLock)
            {
                readCount = this._nativeAPISet.ReadFileAsyn(_fileHandle, buffer, (uint)offset, (uint)count, _olRead, _commTimeouts.ReadTotalTimeoutConstant);
            }
            
            return readCount;
        }
        /// <summary>
        /// Same checks as Read; an offset past the end fails too, as 10 - 12 = -2 is below any
        /// count.
        /// </summary>
        public void Write(byte[] buffer, int offset, int count)
        {
            // now we suppose the port must be opened
            if (!IsOpen)
            {
                throw new CommonException(CommonErrorCode.PortDisabled);
            }

            if (buffer == null)
            {
                throw new CommonException(CommonErrorCode.InvalidNULLPoiterReference);
            }

            if (offset < 0)
            {
                throw new CommonException(CommonErrorCode.InvalidParameter);
            }

            if (count < 0)
            {
                throw new CommonException(CommonErrorCode.InvalidParameter);
            }

            if ((buffer.Length - offset) < count)
            {
                throw new CommonException(CommonErrorCode.InvalidArgument);
            }
            // Passes the write event and the cached WriteTotalTimeoutConstant; the caller gets no
            // byte count back.
            lock (_rWLock)
            {

                this._nativeAPISet.WriteFileAsyn(_fileHandle, buffer, (uint)offset, (uint)count, _olWrite, _writeEvent, _commTimeouts.WriteTotalTimeoutConstant);
            }
        }

        /// <summary>
        /// Sends a fixed 8-byte control request through USBDiagnose on the port handle, using the
        /// read OVERLAPPED block, with a 255-byte reply buffer; the result is what USBDiagnose
        /// returns.
        /// </summary>
        public bool TriggerUSBAnalyzer()
        {
            byte[] bConfigDesc_Request = { 0x80, 0x06, 0xEA, 0x03, 0x09, 0x04, 0xff, 0x00 };
            byte[] bConfigDesc_Data = new byte[0xFF];

            return USBDiagnose.SendUSBCtrlRequest(this._fileHandle, this._olRead, string.Empty, bConfigDesc_Request, bConfigDesc_Data);

        }

        /// <summary>
        /// Gives false and NoDeviceConnected when no hub instance or port 0 was supplied; otherwise
        /// USBDiagnose fills status and the result.
        /// </summary>
        public bool GetUSBPortStatus(out USB_CONNECTION_STATUS status)
        {
            status = USB_CONNECTION_STATUS.NoDeviceConnected;

            if (string.IsNullOrEmpty(this._usbHubInstance) || this._usbHubPortNum == 0)
            {
                return false;
            }

            return USBDiagnose.GetUSBPortStatus(this._usbHubInstance, this._usbHubPortNum, this.PortName, out status);
        }


        /// <summary>
        /// After the reset it closes, waits 3000 ms and reopens with the cached settings; if the
        /// device is not back by then, Open throws OpenComPortError and the port stays closed.
        /// </summary>
        public void ResetUSBPort()
        {
            // reset port
            USBDiagnose.ResetUSBPort(this._fileHandle, this._olRead, this.PortName);

            // reopen
            Close();
            Thread.Sleep(3000);
            Open();
        }
        #endregion


        #region Private method
        /// <summary>
        /// Null throws InvalidNULLPoiterReference. An empty name, one longer than PORTNAMELENGTH,
        /// one lacking PORTNAMEPREFIX (ignoring case), or a number after the prefix outside 1 to
        /// 255 throws InvalidArgument.
        /// </summary>
        private void CheckPortNameFormat(string portName)
        {
            bool stepPass = true;

            if (portName == null)
            {
                throw new CommonException(CommonErrorCode.InvalidNULLPoiterReference);
            }

            if (portName.Length == 0 || portName.Length > PORTNAMELENGTH)
            {
                stepPass = false;
            }

            if (stepPass && !portName.StartsWith(PORTNAMEPREFIX, StringComparison.OrdinalIgnoreCase))
            {
                stepPass = false;
            }

            if (stepPass)
            {
                const string prefixString = PORTNAMEPREFIX;
                // A bare prefix leaves an empty remainder, which fails to parse and is caught as
                // FormatException.
                string postfixString = portName.Substring(prefixString.Length);

                try
                {
                    // COMXXX，we hardcore it to max 255 because 3 bit is sufficient for the port
                    uint result = Convert.ToUInt32(postfixString, CultureInfo.InvariantCulture);

                    // if XXX is larger than 255 or equal zero. then we meet a error
                    if (result > 255 || result == 0)
                    {
                        // So a remainder of 7 passes, while 0 or 300 fails.
                        stepPass = false;
                    }
                }
                catch (FormatException)
                {
                    stepPass = false;
                }
            }

            // If port has been open, we can not modify property of name
            if (stepPass && this._bOpen)
            {
                // A well-formed name is refused with PortOpened while open; a malformed one gets
                // InvalidArgument either way.
                throw new CommonException(CommonErrorCode.PortOpened);
            }
            
            if (!stepPass)
            {
                throw new CommonException(CommonErrorCode.InvalidArgument);
            }
        }

        private byte ConvertStopBitsFromEnumToByte(StopBits value)
        {
            byte returnValue;

            if (value == StopBits.One)
            {
                returnValue = ONESTOPBIT;
            }
            else if (value == StopBits.OnePointFive)
            {
                returnValue = ONEPOINTFIVESTOPBIT;
            }
            else
            {
                // Reached for Two; the setter has already rejected StopBits.None.
                returnValue = TWOSTOPBITS;
            }
            return returnValue;
        }

        /// <summary>
        /// Copies the cache so the other fields sent to the device stay as they were, changes only
        /// the read constant, and updates the cache only when SetCommTimeouts succeeds.
        /// </summary>
        private bool SetReadTimeout(uint readTimeout)
        {
            bool stepPass = true;
            CommTimeouts newCommTimeouts = CreateAndIniTimeouts(false);

            // Reset ReadTotalTimeoutConstant
            newCommTimeouts.ReadTotalTimeoutConstant = readTimeout;
            lock (this._timeoutsLock)
            {
                stepPass = this._nativeAPISet.WrapperSetCommTimeouts(this._fileHandle, ref newCommTimeouts);
            }

            if (stepPass)
            {
                _commTimeouts.ReadTotalTimeoutConstant = readTimeout;
            }
            return stepPass;
        }

        /// <summary>
        /// Mirror of SetReadTimeout for the write constant.
        /// </summary>
        private bool SetWriteTimeout(uint writeTimeout)
        {
            bool stepPass = true;
            CommTimeouts newCommTimeouts = CreateAndIniTimeouts(false);

            // Reset WriteTotalTimeoutConstant
            newCommTimeouts.WriteTotalTimeoutConstant = writeTimeout;
            lock (this._timeoutsLock)
            {
                stepPass = this._nativeAPISet.WrapperSetCommTimeouts(this._fileHandle, ref newCommTimeouts);
            }

            if (stepPass)
            {
                _commTimeouts.WriteTotalTimeoutConstant = writeTimeout;
            }
            return stepPass;
        }
        /// <summary>
        /// false copies all five fields, so a caller can change one without touching _commTimeouts
        /// until the device accepts it.
        /// </summary>
        private CommTimeouts CreateAndIniTimeouts(bool bInit)
        {
            CommTimeouts commTimeouts = new CommTimeouts();
            if (bInit)
            {
                commTimeouts.ReadIntervalTimeout = 0U;
                commTimeouts.ReadTotalTimeoutConstant = 0U;
                commTimeouts.ReadTotalTimeoutMultiplier = 0U;
                commTimeouts.WriteTotalTimeoutConstant = 0U;
                commTimeouts.WriteTotalTimeoutMultiplier = 0U;
            }
            else
            {
                commTimeouts.ReadIntervalTimeout = _commTimeouts.ReadIntervalTimeout;
                commTimeouts.ReadTotalTimeoutConstant = _commTimeouts.ReadTotalTimeoutConstant;
                commTimeouts.ReadTotalTimeoutMultiplier = _commTimeouts.ReadTotalTimeoutMultiplier;
                commTimeouts.WriteTotalTimeoutConstant = _commTimeouts.WriteTotalTimeoutConstant;
                commTimeouts.WriteTotalTimeoutMultiplier = _commTimeouts.WriteTotalTimeoutMultiplier;
            }

            return commTimeouts;
        }
        #endregion

        #region IDispose Member

        public void Dispose()
        {
            Dispose(true);
            // The release has already run, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Both values of isDisposing call ReleaseResource; _disposed is set in finally, so even a
        /// throwing release is not retried.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (!this._disposed)
            {
                try
                {
                    ReleaseResource();
                }
                finally
                {
                    _disposed = true;
                }
            }
        }
        /// <summary>
        /// Each handle is closed and reset to INVALIDHANDLEVALUE, and each OVERLAPPED pointer is
        /// freed and reset to zero, so a repeated call skips what an earlier one released; _bOpen
        /// always ends false.
        /// </summary>
        protected virtual void ReleaseResource()
        {
            lock (this._openCloseLock)
            {
                if (this._fileHandle != INVALIDHANDLEVALUE)
                {
                    this._nativeAPISet.WrapperCloseHandle(this._fileHandle);
                    this._fileHandle = INVALIDHANDLEVALUE;
                }

                if (_writeEvent != INVALIDHANDLEVALUE)
                {
                    this._nativeAPISet.WrapperCloseHandle(this._writeEvent);
                    this._writeEvent = INVALIDHANDLEVALUE;
                }
                if (_readEvent != INVALIDHANDLEVALUE)
                {
                    this._nativeAPISet.WrapperCloseHandle(this._readEvent);
                    this._readEvent = INVALIDHANDLEVALUE;
                }

                if (_olRead != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(_olRead);
                    _olRead = IntPtr.Zero;
                }

                if (_olWrite != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(_olWrite);
                    _olWrite = IntPtr.Zero;
                }

                _bOpen = false;
            }            
        }
        #endregion
    }
}
