using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;

using Pritatro.Common.Communication.CommonUtil;
using System.IO;
using Pritatro.Common.Communication.TLS;
using Pritatro.Common.Communication.Security;

using CommonCommunicationException = CommonCommunicationError.CommonCommunicationException;
using CommonCommunicationErrorCode = CommonCommunicationError.CommonCommunicationErrorCode;

namespace Pritatro.Common.Communication.CommunicationPipe
{
	/// <summary>
	/// Comm pipe that wraps HTTPS protocol around TCP.
	/// </summary>
	public class SecureHttpsCommPipe : CommPipeChains, IHttpCommPipe, IDisposable
	{
		#region Private Variables

		/// <summary>
		/// Null until OpenPort succeeds, and reset to null on close. Send and receive throw NotOpen
		/// while it is null.
		/// </summary>
		private ITransportLayerSecurity _securityLayer;

		private const int ReadBufferLength = 8192;
		private readonly byte[] _readBuffer = new byte[ReadBufferLength];

		private readonly TcpClientCommPipe _tcpClientPipe = null;

		private readonly AuthenticationInfo _authInfo = null;

		private const TlsProtocolVersion TlsVersion = TlsProtocolVersion.eTlsv1;

		private const SecurityCipherMode SecMode = SecurityCipherMode.TLS_PSK_WITH_AES256_CBC_SHA;

		private const int ReceiveDelay = 200;

		private const string TimeoutExceptionMessage = "SecureHttpsCommPipe RequestData timeout";

		#endregion

		#region Public Properties

		/// <summary>
		/// The Root Url (address) of the target server.
		/// </summary>
		public Uri RootUrl { get; }

		#endregion

		#region Public Methods

		/// <summary>
		/// Constructs a new SecureHttpsCommPipe.
		/// </summary>
		/// <param name="pipe"> Communication pipe </param>
		/// <param name="authInfoList"> Autentication Info.</param>
		/// <param name="uri"> Root URL of the device communicating with </param>
		public SecureHttpsCommPipe(ICommunicationPipe pipe, AuthenticationInfo authInfoList, Uri uri) : base(pipe)
		{
			_authInfo = authInfoList;
			_tcpClientPipe = pipe as TcpClientCommPipe;
			// The pipe must be a TcpClientCommPipe. For any other type the cast yields null and
			// this line throws NullReferenceException.
			_tcpClientPipe.needExtractHeader = false;
			RootUrl = uri;
		}

		/// <summary>
		/// Opens the port specified in the constructor.
		/// </summary>
		/// <param name="timeout"> Timeout in milliseconds. </param>
		public override void OpenPort(int timeout)
		{
			// Built before the transport is opened. A failure here, such as a null auth info,
			// propagates without ClosePort running.
			List<AuthenticationMaterials> authMaterials = PreparePskAuthenticationMaterials();

			try
			{
				base.OpenPort(timeout);

				_securityLayer = TransportLayerSecurityFactory.Create(_lowerTransport);
				// Protocol version and cipher are fixed by TlsVersion and SecMode, whatever the
				// server offers.
				_securityLayer.SetProtocolVersion(TlsVersion, false);
				_securityLayer.Initialize(authMaterials);

				_securityLayer.Connect((int)SecMode, new MkzSecurityExceptionHandler());
			}
			catch (Exception)
			{
				ClosePort();
				throw;
			}
		}

		/// <summary>
		/// Closes the port.
		/// </summary>
		public override void ClosePort()
		{
			// The reference is cleared even if Uninitialize throws, so a second ClosePort skips
			// TLS teardown.
			if (_securityLayer != null)
			{
				try
				{
					_securityLayer.Uninitialize();
				}
				catch (Exception ex)
				{
					TraceLogger.Instance.WriteError($"Closed with exception: {ex}");
				}
				finally
				{
					_securityLayer = null; // force "uninitialize" of TLS
				}
			}

			try
			{
				base.ClosePort();
			}
			catch (Exception ex)
			{
				TraceLogger.Instance.WriteError($"Closed with exception: {ex}");
			}
		}

		/// <summary>
		/// Sends an HTTP request and waits for the HTTP response within the given timeout.
		/// </summary>
		/// <param name="request"> The HTTP request to send. </param>
		/// <param name="timeout"> Timeout in milliseconds. </param>
		/// <returns> The HTTP response. </returns>
		/// <exception cref="CommonCommunicationException"> </exception>
		public HttpResponseMessage RequestData(HttpRequestMessage request, int timeout)
		{
			// One deadline measured from start covers header send, body send and the response.
			// With 5000 ms and a header send that takes 1200 ms, the body gets 3800 ms.
			byte[] header = HttpMessageService.GetRequestMessageHeader(request, RootUrl);

			DateTime start = DateTime.UtcNow;
			TimeSpan timeSpanTimeout = TimeSpan.FromMilliseconds(timeout);

			// Send HTTP request header prior to body.
			this.SendData(header, 0, header.Length, timeSpanTimeout);

			TimeSpan remainingTime = GetRemainingTime(timeSpanTimeout, start);

			SendRequestMessageBody(request.Content, remainingTime);

			return ReceiveResponseMessage(remainingTime, start);
		}

		/// <summary>
		/// Reads data form the communication pipe. Returned data length will vary depending on data received during each read attempt.
		/// </summary>
		/// <param name="timeout">timeout for this call. If no data arrives within the timeout, a timeout exception is thrown. </param>
		/// <returns> The data read. Returned data length will vary depending on data received during each read attempt. </returns>
		/// <exception cref="CommonCommunicationException"> </exception>
		/// <seealso cref="CommonCommunicationException" />
		public byte[] ReceiveData(TimeSpan timeout)
		{
			// Throws NotOpen before OpenPort succeeds or after ClosePort.
			if (_securityLayer != null)
			{
				return ReceiveDataFromBaseStream(timeout);
			}

			throw new CommonCommunicationException(CommonCommunicationErrorCode.NotOpen);
		}

		/// <summary>
		/// Sends specified data to the communication pipe.
		/// </summary>
		/// <param name="data"> The data to send. </param>
		/// <param name="start"> The start position of data buffer. </param>
		/// <param name="length"> The length of data sent each time.  </param>
		/// <param name="timeout"> The time to wait for entire length to be sent.</param>
		/// <exception cref="CommonCommunicationException"> </exception>
		/// <seealso cref="CommonCommunicationException" />
		public void SendData(byte[] data, int start, int length, TimeSpan timeout)
		{
			byte[] buffer;

			// Only a nonzero start copies the slice. With start 0 the whole array is passed along
			// with length.
			if (start > 0)
			{
				buffer = new byte[length];
				Array.Copy(data, start, buffer, 0, length);
			}
			else
			{
				buffer = data;
			}

			if (_securityLayer != null)
			{
				CancellationTokenSource cts = new CancellationTokenSource();

				// The token is cancelled only when the layer reports false, and then HttpTimeout
				// is thrown.
				bool sendingStatus = _securityLayer.SendData(buffer, length, timeout, cts.Token);

				if (!sendingStatus)
				{
					CancelTaskAndThrowTimeoutException(cts);
				}
			}
			else
			{
				throw new CommonCommunicationException(CommonCommunicationErrorCode.NotOpen);
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		#region Private Methods

		private HttpResponseMessage ReceiveResponseMessage(TimeSpan timeout, DateTime startTime)
		{
			List<byte> clientHttpResponse = new List<byte>();

			// Each pass sleeps 200 ms, rechecks the deadline (throwing HttpTimeout once it has
			// passed), and reparses all bytes received so far from the beginning until a complete
			// response parses.
			TimeSpan timeToWait = timeout;
			bool responseMessageReceived;
			HttpResponseMessage responseMessage;
			do
			{
				// Delay before trying to receive next chunk to reduce possibility of sending
				// multiple communication pipe receive request.
				Thread.Sleep(ReceiveDelay);

				timeToWait = GetRemainingTime(timeout, startTime);
				clientHttpResponse.AddRange(this.ReceiveData(timeToWait));
				responseMessageReceived = HttpMessageService.TryGetResponseMessage(clientHttpResponse.ToArray(), out responseMessage);
			} while (!responseMessageReceived);

			return responseMessage;
		}

		/// <summary>
		/// Keeps reading while reads fill the whole 8192-byte buffer. 10000 pending bytes arrive as
		/// 8192 and then 1808, and the loop stops after the short read.
		/// </summary>
		private byte[] ReceiveDataFromBaseStream(TimeSpan timeout)
		{
			List<byte> receivedData = new List<byte>();

			try
			{
				var readLen = 0;
				var dataRead = false;

				do
				{
					var cts = new CancellationTokenSource();

					bool task_completed;
					var readTask = _securityLayer.ReceiveData(_readBuffer, ReadBufferLength, timeout, cts.Token, out task_completed);

					if (!task_completed)
					{
						CancelTaskAndThrowTimeoutException(cts);
					}

					readLen = readTask.Result;

					if (readLen == 0 && !dataRead)
					{
						// Zero bytes on the first read is a failure. After data has been read,
						// zero just ends the loop, as happens when the data is an exact multiple
						// of 8192.
						throw new CommonCommunicationException(CommonCommunicationErrorCode.ReceivingFailed);
					}

					if (readLen != 0)
					{
						dataRead = true;

						// Only readLen bytes are copied, because the rest of the buffer still
						// holds data from earlier reads.
						if (readLen < ReadBufferLength)
						{
							var tempReadBuffer = new byte[readLen];
							Array.Copy(_readBuffer, tempReadBuffer, readLen);
							receivedData.AddRange(tempReadBuffer);
						}
						else
						{
							receivedData.AddRange(_readBuffer);
						}
					}
				} while ((readLen == ReadBufferLength) || (dataRead == false));
			}
			catch (IOException ex)
			{
				throw new CommonCommunicationException(CommonCommunicationErrorCode.ReceivingFailed, ex);
			}

			return receivedData.ToArray();
		}

		private void SendRequestMessageBody(HttpContent content, TimeSpan timeout)
		{
			// Null content sends nothing and counts as success.
			bool bIsContentSent = true;
			if (content != null)
			{
				bIsContentSent = _securityLayer.CopyData(content, timeout);
			}

			if (bIsContentSent == false)
			{
				throw new CommonCommunicationException(CommonCommunicationErrorCode.HttpTimeout,
					"SecureHttpsCommPipe RequestData timeout");
			}
		}

		private List<AuthenticationMaterials> PreparePskAuthenticationMaterials()
		{
			List<AuthenticationMaterials> authMaterialList = new List<AuthenticationMaterials>();
			// Only pairs that pass IsPskValid are used. A null or empty dictionary gives an empty
			// list.
			if (_authInfo.PreSharedKeys != null && _authInfo.PreSharedKeys.Any())
			{
				foreach (KeyValuePair<string, string> pskKeyAndValue in
					_authInfo.PreSharedKeys.Where(kvp => AuthenticationMaterials.IsPskValid(kvp.Key, kvp.Value)))
				{
					AuthenticationMaterials pskAuthMaterials =
						new AuthenticationMaterials(SecurityEndpointMode.eClient, pskKeyAndValue.Key, pskKeyAndValue.Value);
					authMaterialList.Add(pskAuthMaterials);
				}
			}

			return authMaterialList;
		}

		private static TimeSpan GetRemainingTime(TimeSpan timeout, DateTime startTime)
		{
			// Throws only when elapsed time exceeds the timeout, so elapsed equal to the timeout
			// returns zero. 5000 ms with 1200 elapsed returns 3800.
			TimeSpan timeRun = DateTime.UtcNow - startTime;
			if (timeRun > timeout)
			{
				throw new CommonCommunicationException(CommonCommunicationErrorCode.HttpTimeout,
					TimeoutExceptionMessage);
			}

			return timeout - timeRun;
		}

		private static void CancelTaskAndThrowTimeoutException(CancellationTokenSource tokenSource)
		{
			// Cancels before throwing so the pending operation sees the cancellation.
			tokenSource.Cancel();
			throw new CommonCommunicationException(CommonCommunicationErrorCode.HttpTimeout,
				TimeoutExceptionMessage);
		}

		/// <remarks>NOTE - Call this method for testing purpose only!!!</remarks>
		internal void SetSecurityLayer(ITransportLayerSecurity securityLayer)
		{
			this._securityLayer = securityLayer;
		}

		#region Destructor and  Protected methods

		/// <summary>
		/// Handles the closing of the Communication Port and TLS Unintialization
		/// </summary>
		bool _isDisposed;

		protected virtual void Dispose(bool isDisposing)
		{
			// Repeated Dispose calls do nothing. ClosePort runs only on the explicit Dispose path.
			if (!_isDisposed)
			{
				if (isDisposing)
				{
					ClosePort();
				}

				_isDisposed = true;
			}
		}

		#endregion

		#endregion
	}
}
