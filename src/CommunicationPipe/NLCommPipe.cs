using Pritatro.Common.Communication.CommonUtil;
using System;
using System.Diagnostics;
using Pritatro.Common.CustomException;
using CommonCommunicationError;
using GeneralError;

namespace Pritatro.Common.Communication.CommunicationPipe
{
	/// <summary>
	/// Wraps a lower pipe in the XNL or RNL transport. Requests, broadcasts and connect or
	/// disconnect all go through m_NL, which the constructor picks once from the transport option.
	/// </summary>
	public class NLCommPipe : ICommunicationPipe, IDisposable
	{
		public ICommunicationPipe LowerPipe
		{
			get
			{
				return this.m_CommPipe;
			}
		}


		private readonly ICommunicationPipe m_CommPipe;
		private byte[] receiveBuffer = new byte[65535];
		private readonly object receiveLock = new object();
		private readonly Constants.NLOptions nlOption = Constants.NLOptions.XNL_TRANSPORT;

	    // timeout of BroadcastReceiveDataMessage, used internal
	    private readonly int BrdcastTimeout;

	    // timeout of ReceiveDataMessage, used internal
	    private readonly int DefaultTimeout;

	    // timeout of SendDataMessage, used internal
	    private readonly int AdditionalAckTimeout;
        
	    private int BrdcastPollTimer;

	    // Whenever a transport interface has been successfully connected to base radio, this flag is set to true.
	    // Services may use this flag to prevent calling Connect multiple times.
	    private bool Connected;

	    private ushort XNLTransactionID;
	    private readonly Xnl m_NL;

		#region Constructor

		/// <summary>
		/// Throws when commPipe is null or when Options is neither XNL_TRANSPORT nor RNL_TRANSPORT.
		/// The timeouts are kept for OpenPort, which hands them to Xnl.SetTimer.
		/// </summary>
		public NLCommPipe(ICommunicationPipe commPipe, Constants.NLOptions Options, int brdcastTimeout = Constants.BRDCAST_TIMEOUT, int defaultTimeout = Constants.DEFAULT_TIMEOUT, int additionalAckTimeout = Constants.ADDITIONAL_ACK_TIMEOUT, int brdcastPollTimer = Constants.BRDCAST_POLL_TIMER)
		{
			if (commPipe == null)
			{
				throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.HOST_PIPE_NULL_ON_CONSTRUCTION);
			}
			this.m_CommPipe = commPipe;
			this.nlOption = Options;

			// m_NL is typed Xnl, so an Rnl must convert to it. Calls then go through the Xnl
			// members unless m_NL is cast back, as RegisterBroadcastMessageListener does.
			if (Options == Constants.NLOptions.XNL_TRANSPORT)
			{
#pragma warning disable IDE0017 // Simplify object initialization
				this.m_NL = new Xnl();
#pragma warning restore IDE0017 // Simplify object initialization
			}
			else if (Options == Constants.NLOptions.RNL_TRANSPORT)
                this.m_NL = new Rnl();
            else
				throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.NO_TRANSPORT_OPTION);

			this.BrdcastTimeout = brdcastTimeout;
			this.DefaultTimeout = defaultTimeout;
			this.AdditionalAckTimeout = additionalAckTimeout;
		}
		#endregion Constructor



		#region ICommunicationPipe Members


		~NLCommPipe()
		{
			Dispose(false);
		}

        /// <summary>
        /// Gets or sets the receive timeout value (in milliseconds) for the NLWrapper.
        /// </summary>
        public int ReceiveTimeout
        {
            get
            {
                return this.m_CommPipe.ReceiveTimeout;
            }
            set
            {
                this.m_CommPipe.ReceiveTimeout = value;
            }
        }
        
        /// <summary>
        /// Open Port
        /// </summary>
        /// <param name="timeout"></param>
        public void OpenPort(int timeout)
        {
	        uint r = 0;

            // This method only calls connect on CommPipe once, The rest of calls are ignored.
            Xnl.SetTimer(DefaultTimeout, AdditionalAckTimeout);

	        // Allows at most three connect attempts. A pipe that is already Connected skips the
	        // loop and only sets IsOpen again.
	        while ((Connected == false) && (r < 3))
	        {
		        try
		        {
                    m_NL.Connect(this.m_CommPipe);
                    Connected = true;
		        }
                catch (CommonException s)
		        {
			        // Termination condition.  Already opened is okay.
			        if (s.ErrorCode == 952 || s.ErrorCode == 956 || s.ErrorCode == 955)
			        {
				        // These three codes end the retries at once: the link is disconnected and
				        // the original exception propagates to the caller.
				        Trace.WriteLine(s);
                        m_NL.Disconnect();
                        Connected = false;
				        throw;
			        }
                    else if (s.ErrorCode == 207)
				        Connected = true;
			        else
			        {
				        // Any other code except 207 disconnects and uses up one attempt. Code 207
				        // is taken as connected without another Connect call.
				        Trace.WriteLine(s);
                        m_NL.Disconnect();
				        r++;
			        }
		        }
	        }
	        // After three failures the caller gets NL_PIPE_OPEN_ERROR, not the last transport
	        // exception.
	        if (!Connected)
	        {
		        throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.NL_PIPE_OPEN_ERROR);
	        }

            this.IsOpen = true;
        }
        /// <summary>
        /// ClosePort
        /// </summary>
        public void ClosePort()
        {
	        // Disconnect is only called while connected. Both flags are cleared either way, so
	        // closing twice is harmless.
	        if (this.Connected)
	        {
                this.m_NL.Disconnect();
	        }
	        this.Connected = false;
            
	        this.IsOpen = false;
        }

        /// <summary>
        /// ReceiveData() is not used in any flow.
        /// </summary>
        /// <returns></returns>
		public byte[] ReceiveData()
		{
			throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.UNIMPLEMENTED_COMMAND);
		}

        /// <summary>
        /// ReceiveData(timeout) is not used in any flow.
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
		public byte[] ReceiveData(int timeout)
		{
			throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.UNIMPLEMENTED_COMMAND);
		}

        /// <summary>
        /// ReceiveData(buffer, start, int timeout) is not used in any flow.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="start"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public int ReceiveData(byte[] buffer, int start, int timeout)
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
                throw new NotSupportedException(); 
            }
        }

        /// <summary>
        /// ReceiveData(buffer, start) is not used in any flow.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        public int ReceiveData(byte[] buffer, int start)
        {
            throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.UNIMPLEMENTED_COMMAND);
        }

        /// <summary>
        /// ReceiveData(byte[] buffer, int start, int timeout, int expectedlength) is not used in any flow.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="start"></param>
        /// <param name="timeout"></param>
        /// <param name="expectedlength"></param>
        /// <returns></returns>
        public int ReceiveData(byte[] buffer, int start, int timeout, int expectedlength)
        {
            throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.UNIMPLEMENTED_COMMAND);
        }

        /// <summary>
        /// RequestData
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="start"></param>
        /// <param name="length"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public byte[] RequestData(byte[] buffer, int start, int length, int timeout)
		{
			if (buffer == null)
			{
				throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.HOST_PIPE_NULL_ON_SEND);
			}

			//Data must be equal of greater than zero, also start+length can't be greater than buffer length
			if (length <= 0 || start + length > buffer.Length)
			{
				// A bad length is only logged, and the send still goes ahead with it.
				TraceLogger.Instance.WriteWarning("NLCommPipe: buffer length<{0}> error!!!", length);
			}

			uint r = 0;
			bool s = false;

			XNLTransactionID = 0;
			
			ushort transactionId = 0;

			// r runs from 0 to 3, so up to four send attempts are made before NL_PIPE_WRITE_ERROR.
			while (r <= 3 && !s)
			{
				try
				{
					lock (buffer.SyncRoot)
					{
						transactionId = this.m_NL.SendDataMessage(Slice(buffer, start, length), length);
						this.XNLTransactionID = transactionId;
						s = true;
					}
				}
				catch (Exception v)
				{
					TraceLogger.Instance.WriteError("Exception in NLWrapper::SendDataMessage: " + v);
					TraceLogger.Instance.WriteError("Tx: Len={0} {1}", length, UtilityMethods.ToHexString(buffer, start, length, false));
					r++;
				}
			}
			if (!s)
			{
				throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.NL_PIPE_WRITE_ERROR);
			}

            byte[] reply;
            lock (this.receiveLock)
            {
                
                try
                {
					// The transaction ID returned by SendDataMessage selects the reply that
					// ReceiveDataMessage waits for. The receive is not retried; its exception is
					// logged and rethrown.
					reply = this.m_NL.ReceiveDataMessage(timeout, transactionId);
					this.receiveBuffer = reply;
                }
                catch (Exception v)
                {
                    TraceLogger.Instance.WriteError("Exception in NLWrapper::ReceiveDataMessage: " + v);
                    TraceLogger.Instance.WriteError("Tx: Len={0} {1}", length, UtilityMethods.ToHexString(buffer, start, length, false));
                    throw;
                }
            }
			// The returned array is the one produced by ReceiveDataMessage, and it is also kept in
			// receiveBuffer.
			return reply;
		}


        /// <summary>
        /// RequestData(buffer, start, length) is not used in any flow.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="start"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public byte[] RequestData(byte[] buffer, int start, int length)
		{
			throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.UNIMPLEMENTED_COMMAND);
		}
        

		// This function sends Broadcast message
		/// <summary>
		/// SendData
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="start"></param>
		/// <param name="length"></param>
		public void SendData(byte[] buffer, int start, int length)
		{
			if (buffer == null)
			{
				throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.HOST_PIPE_NULL_ON_SEND);
			}
			//Data must be equal of greater than zero, also start+length can't be greater than buffer length
			if (length <= 0 || start + length > buffer.Length)
			{
				TraceLogger.Instance.WriteWarning("NLCommPipe: buffer length<{0}> error!!!", length);
			}
			uint r = 0;
			bool s = false;

		    this.XNLTransactionID = 0;

			// Broadcast sends get the same four attempts but do not wait for any reply.
			while (r <= 3 && !s)
			{
				try
				{
				    lock (buffer.SyncRoot)
				    {
				        XNLTransactionID = this.m_NL.SendBroadcastDataMessage(Slice(buffer, start, length), length);
				        s = true;
				    }
				}
				catch (Exception v)
				{
					Trace.WriteLine("Exception in NLWrapper::RequestData: " + v);
					r++;
				}
			}
			if (!s)
			{
				throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.NL_PIPE_WRITE_ERROR);
			}
		}
        
	    private static byte[] Slice(byte[] buffer, int start, int length)
	    {
	        if (start == 0)
	            return buffer;
	        byte[] data = new byte[length];
	        Array.Copy(buffer, start, data, 0, length);
	        return data;
	    }

	    public void SetBroadcastPollPeriod(int brdcastPollTimer)
	    {
	        this.BrdcastPollTimer = brdcastPollTimer;
	        this.m_NL.SetBroadcastPollPeriod(brdcastPollTimer);
	    }

        /// <summary>
        /// Get or set Open Port
        /// </summary>
        /// <returns></returns>
        public bool IsOpen { get; set; }


		// don't use stream with RNL
	    /// <summary>
	    /// Gets Stream
	    /// </summary>
	    /// <returns></returns>
	    public System.IO.Stream GetStream()
	    {
	        return null;
	    }



        public bool IsDualBoard()
        {
            return this.m_NL.IsDualBoard();
        }

        public void SetTargetBoard(TargetBoard targetBoard)
        {
            this.m_NL.SetTargetBoard(targetBoard);
        }

	    /// <summary>
	    /// For RNL the cast makes sure Rnl's own listener registration is used even if it hides the
	    /// Xnl one rather than overriding it.
	    /// </summary>
	    public virtual void RegisterBroadcastMessageListener(Action<object, EventArgs> BroadcastDataMessageReceived)
	    {
	        if (this.nlOption == Constants.NLOptions.RNL_TRANSPORT)
	            (this.m_NL as Rnl).RegisterBroadcastMessageListener(BroadcastDataMessageReceived);
            else if (this.nlOption == Constants.NLOptions.XNL_TRANSPORT)
                m_NL.RegisterBroadcastMessageListener(BroadcastDataMessageReceived);
	    }

	    #endregion


		#region IDisposable Members



		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		//Clean up managed and unmanaged resources
		//Managed (ie instance variables that can be closed)
		//Unmanaged (ie pinvoke calls)        
		protected virtual void Dispose(bool isDisposing)
		{
			//Variable to only dispose once
			if (!m_IsDisposed)
			{
				// Only an explicit Dispose closes the port and disposes m_NL. The finalizer path
				// leaves both managed objects alone.
				if (isDisposing)
				{
					//Close port
					ClosePort();

					((IDisposable)m_NL)?.Dispose();
				}
			}
			m_IsDisposed = true;
		}

		// Flag: Has Dispose already been called?
		private bool m_IsDisposed;

		#endregion
	}
}
