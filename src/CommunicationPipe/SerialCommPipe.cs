using System;
using System.IO.Ports;
using System.Text;
using VerifyUtility;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Pritatro.Common.Communication.CommunicationPipe
{
	/// <summary>
	/// Class containing serial pipe functionality
	/// </summary>
	internal class SerialCommPipe : ICommunicationPipe, IDisposable
	{
		private readonly string m_PortName;
		private int m_BaudRate;

		// Port Receive Timeout. This value is used if another one is not provided when
		// calling receive.
		private SerialPort m_SerialPort;
		private int m_receiveTimeout;
		private bool m_IsDisposed;

		static SerialCommPipe()
		{
			//only enable non-public something when caller is authorized
			AssemblyValidator.IsCallerAuthorized();
		}

		#region Constructor

		/// <summary>
		/// The settings are only stored here. The port is configured in OpenPort, so a changed
		/// BaudRate takes effect on the next open. ReceiveTimeout is used only by the overloads
		/// that take no timeout.
		/// </summary>
		public SerialCommPipe(string portName, int baudRate, int receiveTimeout)
		{
			m_PortName = portName;
			m_BaudRate = baudRate;
			m_receiveTimeout = receiveTimeout;
			m_SerialPort = new SerialPort();
		}

		public SerialCommPipe(string portName, int baudRate) : this(portName, baudRate, Constants.DefaultReceiveTimeout)
		{
		}
		#endregion Constructor

		#region ICommunicationPipe Members

		/// <summary>
		/// Ensure Port is Closed me out
		/// </summary>
		~SerialCommPipe()
		{
			Dispose(false);
		}

		/// <summary>
		/// Gets or sets the receive timeout value (in milliseconds) for the port.
		/// </summary>
		public int ReceiveTimeout
		{
			get
			{
				return m_receiveTimeout;
			}
			set
			{
				m_receiveTimeout = value;
			}
		}
		/// <summary>
		/// Get Open Port
		/// </summary>
		/// <returns></returns>
		public bool IsOpen { get; set; }

		/// <summary>
		/// Open the port
		/// </summary>
		/// <param name="timeout"></param>
		public void OpenPort(int timeout)
		{
			// Opening a port that is already open throws HOST_PIPE_ALREADY_OPENED rather than
			// being ignored. SendATCommand with openClosePort and AutoInitBaudRate therefore need
			// the port closed first.
			if (!(m_SerialPort.IsOpen))
			{
				// Set Serial Port Object Settings.
				m_SerialPort.PortName = m_PortName;
				// ReadLine splits replies on CR LF, while commands go out ending in a lone CR (see
				// SendString).
				m_SerialPort.NewLine = "\r\n";
				m_SerialPort.BaudRate = m_BaudRate;
				m_SerialPort.DataBits = 8;
				m_SerialPort.Parity = Parity.None;
				m_SerialPort.StopBits = StopBits.One;
				m_SerialPort.RtsEnable = true;
				m_SerialPort.DtrEnable = true;
				m_SerialPort.WriteBufferSize = 2048;
				m_SerialPort.ReadBufferSize = 2048;
				try
				{
					m_SerialPort.Open();
				}
				catch (Exception ex)
				{
					throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.HOST_PIPE_OPEN_ERROR, ex);
				}
			}
			else
			{
				throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.HOST_PIPE_ALREADY_OPENED);
			}

			IsOpen = true;
		}

		/// <summary>
		/// Close Port
		/// </summary>
		public void ClosePort()
		{
			try
			{
				m_SerialPort.Close();
			}
			catch (Exception ex)
			{
				throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.HOST_PIPE_CLOSE_ERROR, ex);
			}
			IsOpen = false;
		}

		/// <summary>
		/// Send string to port
		/// </summary>
		/// <param name="buffer">string</param>
		private void SendString(string buffer)
		{
			try
			{
				m_SerialPort.Write(buffer + "\r");
			}
			catch (Exception ex)
			{
				throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.HOST_PIPE_WRITE_ERROR, ex);
			}
		}

		/// <summary>
		/// Receive string from port
		/// </summary>
		/// <returns>string</returns>
		private string ReceiveString()
		{
			StringBuilder buffer = new StringBuilder();
			try
			{
				// Reads lines until one trims to "OK". If a timeout comes after at least one line,
				// the text read so far is returned. If it comes before any line, it becomes
				// HOST_PIPE_READ_TIMEOUT_OCCURED. A reply with no "OK" line therefore returns only
				// after a read timeout.
				while (true)
				{
					try
					{
						String readBuffer = m_SerialPort.ReadLine();
						buffer.AppendLine(readBuffer);

						if (readBuffer.Trim() == "OK") { break; }
					}
					catch (TimeoutException)
					{
						if (buffer.Length == 0) { throw; }
						break;
					}
				}

			}
			catch (TimeoutException ex)
			{
				throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.HOST_PIPE_READ_TIMEOUT_OCCURED, ex);
			}
			catch (Exception ex)
			{
				throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.HOST_PIPE_READ_ERROR, ex);
			}

			return buffer.ToString();
		}

		/// <summary>
		/// Request String
		/// </summary>
		/// <param name="sendBuffer"></param>
		/// <returns></returns>
		private string RequestString(string sendBuffer)
		{
			SendString(sendBuffer);
			return ReceiveString();
		}
		#endregion


		/// <summary>
		/// Send AT Command
		/// </summary>
		/// <param name="command"></param>
		/// <param name="openClosePort"></param>
		/// <param name="timeout"></param>
		/// <returns></returns>

		public string SendATCommand(ATCommand command, bool openClosePort, int timeout)
		{
			// Passes a null parameter, so through this overload SET_BR and both SET_IP commands
			// throw ARGUMENT_OUT_OF_RANGE.
			return SendATCommand(command, openClosePort, null, timeout);
		}

        /// <summary>
        /// Send AT Command
        /// </summary>
        /// <param name="command"></param>
        /// <param name="openClosePort"></param>
        /// <param name="parameter"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
		private string SendATCommand(ATCommand command, bool openClosePort, string parameter, int timeout)
		{
			string atCommandString = "";

			String buffer = "";

			// With openClosePort the port is opened and closed around the exchange. Otherwise the
			// caller must have opened it.
			m_SerialPort.ReadTimeout = timeout;
			if (openClosePort)
			{
				OpenPort(timeout);
			}

			try
			{
			switch (command)
			{
				case ATCommand.AT_COMMAND_SET_FC_HW:
					atCommandString = "AT&K3";
					break;
				case ATCommand.AT_COMMAND_SET_FC_SW:
					atCommandString = "AT&K4";
					break;
				case ATCommand.AT_COMMAND_SET_FC_NONE:
					atCommandString = "AT&K0";
					break;
				case ATCommand.AT_COMMAND_REQUEST_RADIO_INFORMAION:
					atCommandString = "AT&V";
					break;
				case ATCommand.AT_COMMAND_SET_BR:
					if (parameter == null) { throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.ARGUMENT_OUT_OF_RANGE); }
					atCommandString = "AT+IPR=" + parameter;
					break;
				case ATCommand.AT_COMMAND_SET_IP_HOST:
					if (parameter == null) { throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.ARGUMENT_OUT_OF_RANGE); }
					atCommandString = "AT+WV304=" + parameter;
					break;
				case ATCommand.AT_COMMAND_SET_IP_CLIENT:
					if (parameter == null) { throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.ARGUMENT_OUT_OF_RANGE); }
					atCommandString = "AT+WPNEI=" + parameter;
					break;
				case ATCommand.AT_COMMAND_CONTEXT_ACT:
					atCommandString = "AT#DATLCL=1";
					break;
				default:
					throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.UNSUPPORTED_COMMAND);
			}

			// Up to three tries. A reply counts as success if it contains "OK", or contains
			// "CARRIER" without "ERROR". After three failures the last reply is still returned
			// without an exception, so callers must inspect it.
			for (int i = 0; i < 3; i++)
			{
				buffer = RequestString(atCommandString);

				if ((buffer.Contains("CARRIER") && !(buffer.Contains("ERROR"))) || buffer.Contains("OK"))
				{
					break;
				}
			}

			}
			finally
			{
				if (openClosePort)
				{
					ClosePort();
				}
			}

			return buffer;
		}

		/// <summary>
		/// Gets or sets the current baud rate for the port
		/// </summary>
		public int BaudRate
		{
			get
			{
				return m_BaudRate;
			}
			set
			{
				m_BaudRate = value;
			}
		}

		/// <summary>
		/// Cleans up all managed resources
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Dispose the port resources
		/// </summary>
		/// <param name="isDisposing"></param>
		protected virtual void Dispose(bool isDisposing)
		{
			if (!m_IsDisposed)
			{
				if (isDisposing && m_SerialPort != null)
				{
					//Cleanup! Dude
					m_SerialPort.Dispose();
					m_SerialPort = null;
					
				}
				m_IsDisposed = true;
			}
		}

		/// <summary>
		/// Find a Baud Rate
		/// </summary>
		/// <param name="timeout"></param>
		public void AutoInitBaudRate(int timeout)
		{
			// Names are tried in declaration order. Every name except NONE must carry the rate
			// from index 7 on; for example, seven prefix characters followed by "9600" parse to
			// 9600.
			string[] baudRates = Enum.GetNames(typeof(BaudRates));

			//Used to find AT Response
			m_SerialPort.ReadTimeout = timeout;

			try
			{
				//Loop though all Baud rates
				foreach (string baudRate in baudRates)
				{
					//Ignore None
					if (baudRate != BaudRates.NONE.ToString())
					{
						//Parse Baud Number
						m_BaudRate = int.Parse(baudRate.Substring(7), System.Globalization.CultureInfo.InvariantCulture);
						try
						{
							// On success, finally still closes the port, and m_BaudRate keeps the
							// rate that answered. The caller must reopen the port to use it.
							OpenPort(timeout);
							//Loop for Error Tolerance
							for (int i = 0; i < 2; i++)
							{
								SendString("AT");
								try
								{
									if (ReceiveString().Contains("OK"))
									{
										return;
									}
								}
								catch (CommonCommunicationError.CommonCommunicationException)
								{
									//Left blank on purpose
								}
							}
						}
						finally
						{
							ClosePort();
						}
					}
				}
				// All rates were tried. The catch below wraps this again, so the inner exception
				// is another HOST_PIPE_INITIALIZATION_ERROR.
				throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.HOST_PIPE_INITIALIZATION_ERROR);
			}
			catch (Exception ex)
			{
				//that means we cant find one that will respond
				throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.HOST_PIPE_INITIALIZATION_ERROR, ex);
			}
		}

		/// <summary>
		/// Parses the data pulled from the appropriate pin of a radio
		/// </summary>
		/// <param name="input">data pulled from radio</param>
		/// <returns>radio serial information from response</returns>
		public static RadioSerialInfo ParseRadioInfo(string input)
		{
            // Singleline lets .* cross line breaks. The fields may sit on separate lines but must
            // come in the order CARRIER, FLOW, WV304, RADIO, PORT. With no unnamed groups, the
            // named groups are numbered 1 to 5 in that order, which is what the indexes below rely
            // on.
            string regEx = "CARRIER:(?<CARRIER>\\d+).*FLOW:(?<FLOW>\\w+).*WV304:(?<WV304>[0-9\\.]+).*RADIO:(?<RADIO>[^\\r]+).*PORT:(?<PORT>[^\\r]+)";

			Match match = Regex.Match(input, 
				regEx,
				RegexOptions.Singleline);

			if (match.Success)
			{
				// CARRIER is taken as the baud rate. A digit string too long for an int throws
				// OverflowException.
				int baudRate = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
				// WV304 is passed on as the IP string, unchecked beyond digits and dots.
				string ip = match.Groups[3].Value;

				int radioType = 0;

				// The radio text is matched case-insensitively, and ASTRO is tested before XTS and
				// HPD. Unknown text leaves radioType at 0.
				string temp = match.Groups[4].Value.ToUpperInvariant();

                if (temp.Contains("ASTRO"))
                {
                    radioType = (int)RadioType.ASTRO_MOTOTRBO;
                }
                else
				{
					if (temp.Contains("XTS"))
						radioType = (int)RadioType.XTS;
					else if (temp.Contains("HPD"))
						radioType = (int)RadioType.HPD;
				}
				

				// The port text is matched case-sensitively, and the first hit in the order FRONT,
				// REAR, SIDE, HPD, REMOTE wins. No hit throws.
				temp = match.Groups[5].Value;

				int hostport = 0;

				if (temp.Contains("FRONT"))
				{
					hostport = (int)HostPortOnRadio.FRONT;
				}
				else if (temp.Contains("REAR"))
				{
					hostport = (int)HostPortOnRadio.REAR;
				}
				else if (temp.Contains("SIDE"))
				{
					hostport = (int)HostPortOnRadio.SIDE;
				}
				else if (temp.Contains("HPD"))
				{
					hostport = (int)HostPortOnRadio.HPD_MOTOTRBO;
				}
                else if (temp.Contains("REMOTE"))
                {
                    hostport = (int)HostPortOnRadio.REMOTE;
                }
                else { throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.HOST_PIPE_INVALID_HOST_PORT); }

				// K0, K3 and K4 are the same codes that AT&K0, AT&K3 and AT&K4 set.
				temp = match.Groups[2].Value;

				FlowControls flowControl;

				if (temp.Contains("K0"))
				{
					flowControl = FlowControls.NONE;
				}
				else if (temp.Contains("K3"))
				{
					flowControl = FlowControls.HARDWARE_FLOW_CONTROL;
				}
				else if (temp.Contains("K4"))
				{
					flowControl = FlowControls.SOFTWARE_FLOW_CONTROL;
				}
				else { throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.HOST_PIPE_INVALID_FLOW_CONTROL); }

				return new RadioSerialInfo(radioType, hostport, flowControl, baudRate, ip);
			}
			else
			{
				throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.HOST_PIPE_INVALID_RADIO_INFORMATION);
			}
		}

		#region ICommunicationPipe Members

		#region Public Methods

		/// <summary>
		/// Send data
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="start"></param>
		/// <param name="length"></param>
		public void SendData(byte[] buffer, int start, int length)
		{
			// The length goes out as two bytes, high then low, from the little-endian BitConverter
			// bytes. For example, 300 (0x012C) is sent as 0x01 then 0x2C. Bits above 65535 are
			// dropped.
			byte[] len = BitConverter.GetBytes(length);
			//Send the length, Big Endian format
			m_SerialPort.Write(len, 1, 1);
			m_SerialPort.Write(len, 0, 1);
			// Send data now
			m_SerialPort.Write(buffer, start, length);
		}

		// This function calls ReceiveData with .ReceiveTimeout.
		/// <summary>
		/// Receive data
		/// </summary>
		/// <returns></returns>
		public byte[] ReceiveData()
		{
			return ReceiveData(ReceiveTimeout);
		}


		/// <summary>
		/// Receive data with timeout
		/// </summary>
		/// <param name="timeout"></param>
		/// <returns></returns>
		public byte[] ReceiveData(int timeout)
		{
			// This timeout replaces the port's ReadTimeout and stays in force for later reads,
			// including AT replies.
			m_SerialPort.ReadTimeout = timeout;
			byte[] length = new byte[2];

			// Fewer than two length bytes from a single Read throws
			// HOST_PIPE_INVALID_LENGTH_ON_READ.
			if (m_SerialPort.Read(length, 0, length.Length) != length.Length)
			{
				throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.HOST_PIPE_INVALID_LENGTH_ON_READ);
			}

			// Rebuilds the big-endian length, so 0x01 and 0x2C give 300. A zero length yields an
			// empty array.
			byte[] buffer = new byte[length[0] * 256 + length[1]];
			ReadFully(buffer, 0, buffer.Length);
			return buffer;
		}

		// This function calls SendData(buffer, length) followed by ReceiveData().
		/// <summary>
		/// Request data
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="start"></param>
		/// <param name="length"></param>
		/// <returns></returns>
		public byte[] RequestData(byte[] buffer, int start, int length)
		{
		 return RequestData(buffer, start, length, ReceiveTimeout);
		}


		/// <summary>
		/// Request Data with timeout
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="start"></param>
		/// <param name="length"></param>
		/// <param name="timeout"></param>
		/// <returns></returns>
		public byte[] RequestData(byte[] buffer, int start, int length, int timeout)
		{
			SendData(buffer, start, length);
			return ReceiveData(timeout);
		}

		/// <summary>
		/// Receive data from comm port
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="start"></param>
		/// <returns></returns>
		public int ReceiveData(byte[] buffer, int start)
		{
			return ReceiveData(buffer, start, ReceiveTimeout);
		}

		/// <summary>
		/// Receive data from comm port with timeout
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="start"></param>
		/// <param name="timeout"></param>
		/// <returns></returns>
		public int ReceiveData(byte[] buffer, int start, int timeout)
		{
			m_SerialPort.ReadTimeout = timeout;
			byte[] length = new byte[2];

			if (m_SerialPort.Read(length, 0, length.Length) != length.Length)
			{
				throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.HOST_PIPE_INVALID_LENGTH_ON_READ);
			}

			int bufferLength = length[0] * 256 + length[1];

			// The caller's buffer needs room for start plus the announced length, or Read throws.
			// Reads are repeated until the announced length has arrived.
			return ReadFully(buffer, start, bufferLength);
		}

		/// <summary>
		/// Reads until count bytes are in the buffer from start; a single Read may return fewer.
		/// </summary>
		private int ReadFully(byte[] buffer, int start, int count)
		{
			int offset = 0;
			while (offset < count)
			{
				offset += m_SerialPort.Read(buffer, start + offset, count - offset);
			}
			return offset;
		}

        public int ReceiveData(byte[] buffer, int start, int timeout, int expectedlength)
        {
            throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.UNIMPLEMENTED_COMMAND);
        }

        public byte[] PeekData(int length, int timeOut)
        {
            throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.UNIMPLEMENTED_COMMAND);
        }

        public int AvailableReadBytesCount
        {
            get
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.UNIMPLEMENTED_COMMAND);
            }
        }

        /// <summary>
        /// Gets Stream
        /// </summary>
        /// <returns></returns>
		public System.IO.Stream GetStream()
		{
			return null;
		}

		#endregion

		#endregion
	}
}
