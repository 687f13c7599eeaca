using System;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using CommonCommunicationError;
using Pritatro.Common.Communication.CommonUtil;
using VerifyUtility;

namespace Pritatro.Common.Communication.CommunicationPipe
{
    using System.Net.Security;
    using System.Security.Cryptography;
    using CommError = Pritatro.Common.Communication.CommonUtil.HandleErrors;
    using CommLog = Pritatro.Common.Communication.CommonUtil.TraceLogger;
    /// <summary>
    /// HTTP Communication Pipe encapsulates an HttpClient instance
    /// </summary>
    public class HttpCommPipe : IHttpCommPipe
    {
        /// <summary>
        /// Handler settings like this one can only be changed before the first request is sent.
        /// After that, HttpClientHandler throws InvalidOperationException.
        /// </summary>
        public bool UseCookies
        {
            get { return clientHandler.UseCookies; }
            set { clientHandler.UseCookies = value; }
        }

        /// <summary>
        /// Always ends with "/" because SetRootUrl appends one.
        /// </summary>
        public Uri RootUrl { get { return client.BaseAddress; }} 

        #region Hubble V6 Extension Points

        /// <summary>
        /// Used to determine if the caller is authorized to instantiate this class.
        /// Newly added Hubble assemblies should be added to the dictionary.
        /// Other assemblies are blocked by default.
        /// </summary>
        static HttpCommPipe()
        {
            // Runs once, before the first instance or static member is used. If it throws, the
            // type fails to initialize and every later use of HttpCommPipe throws
            // TypeInitializationException.
            AssemblyValidator.IsCallerAuthorized();
        }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="rootUrl">Root URL for the server; may include path but expected to end in "/"; port number optional</param>
        /// <param name="timeout">Connection timeout in milliseconds</param>
        public HttpCommPipe(string rootUrl, int timeout = 3600000)
        {
            clientHandler = new WebRequestHandler();
            // The default of 3600000 ms is one hour. This client timeout and the per-call timeout
            // of RequestData both apply, and whichever expires first ends the request.
            client = new HttpClient(clientHandler)
            {
                Timeout = TimeSpan.FromMilliseconds(timeout)
            };

            // performance tuning for L3
            client.DefaultRequestHeaders.ExpectContinue = false;

            // Cookies set by the server are replayed on later requests to the same base address.
            // ClearCookies expects this container to exist.
            clientHandler.UseCookies = true;
            clientHandler.CookieContainer = new CookieContainer();
            // The server certificate is accepted only when the platform reports no chain, name or
            // availability errors.
            clientHandler.ServerCertificateValidationCallback = ValidateServerCertificate;

            // Must run after the client is built because it writes client.BaseAddress.
            SetRootUrl(rootUrl);
        }

        /// <summary>
        /// Constructor using the uri as the rootUrl
        /// </summary>
        /// <param name="rootUrl">rootUrl for the serevr, it is including the port number. Must have "/" </param>
        public HttpCommPipe(Uri rootUrl)
            : this(rootUrl.ToString(), 3600000)
        { }

        /// <summary>
        /// A null rootUrl throws NullReferenceException at EndsWith. A malformed one throws
        /// UriFormatException from the Uri constructor.
        /// </summary>
        private void SetRootUrl(string rootUrl)
        {
            // Root URL should be unambiguous (my not contain port number)
            if (!rootUrl.EndsWith("/", StringComparison.Ordinal))
            {
                rootUrl += "/";
            }

            client.BaseAddress = new Uri(rootUrl);
        }

        public void ClearCookies()
        {
            // Only cookies matching the base address are expired; cookies stored for other hosts
            // or paths stay in the container.
            foreach (Cookie cookie in clientHandler.CookieContainer.GetCookies(client.BaseAddress))
            {
                cookie.Expired = true;
            }
        }

        /// <summary>
        ///  Use this encoded building with userName and password to force the client to send the encoded credentials 
        ///  in the "Authorization" request header, instead of waiting for the server code to handshake first.
        /// This will be called when consumer request it.
        /// </summary>
        /// <param name="userName">userName in ASCII</param>
        /// <param name="password">password in ASCII</param>
        public void ForceBasicAuthenticationCredentials(string userName, string password)
        {
            var encodedCredentials = EncodeCredentialsToBasic(userName, password);
            // This is a default header, so every later request from this client carries it until
            // ClearBasicAuthenticationCredentials or ForceExtendedAuthentication replaces it.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", encodedCredentials);
        }

        /// <summary>
        /// Empty the credentials in the default request header
        /// </summary>
        public void ClearBasicAuthenticationCredentials()
        {
            // Removes every default request header, not only Authorization; an x-timestamp added
            // by ForceExtendedAuthentication goes too.
            client.DefaultRequestHeaders.Clear();
        }

        /// <summary>
        /// Use the username and password to generate string in 64 base format as "username:password".
        /// </summary>
        /// <param name="username">username in ASCII</param>
        /// <param name="password">password in ASCII</param>
        /// <returns></returns>
        private static string EncodeCredentialsToBasic(string username, string password)
        {
            // Example: user "a" and password "b" form "a:b", which encodes to "YTpi".
            string credentials = string.Format(
                                                CultureInfo.InvariantCulture,
                                                "{0}:{1}",
                                                username,
                                                password
                                              );
            // Encoding.ASCII replaces each character above 0x7F with '?', so non-ASCII credentials
            // are sent altered.
            string encodedCredentials = Convert.ToBase64String(
                                                               Encoding.ASCII.GetBytes(
                                                                                       credentials
                                                                                      )
                                                              );
            return encodedCredentials;
        }

        /// <summary>
        /// Adds a client certificate to the request. 
        /// </summary>
        /// <param name="cert">Certificate to include in request</param>
        public void AddClientCertificate(X509Certificate cert)
        {
            // These certificates are used only when ClientCertificateOptions is Manual, and like
            // other handler settings they must be added before the first request.
            clientHandler.ClientCertificates.Add(cert);
        }

        /// <summary>
        /// Sets the certificate mode to manual (i.e. if certs are specified, they are used)
        /// </summary>
        /// <param name="useManual">true to use certificates specified manually; false otherwise</param>
        public void UseManualCertificates(bool useManual)
        {
            if (useManual)
            {
                // Manual sends the certificates in ClientCertificates; Automatic lets the handler
                // pick one from the user's certificate store.
                clientHandler.ClientCertificateOptions = ClientCertificateOption.Manual;
            }
            else
            {
                clientHandler.ClientCertificateOptions = ClientCertificateOption.Automatic;
            }
        }

        /// <summary>
        /// Not used for HTTP, but provided for interface consistency
        /// </summary>
        public int ReceiveTimeout { get; set; }

        /// <summary>
        /// Only a flag toggled by OpenPort and ClosePort; requests are sent whether or not it is
        /// set.
        /// </summary>
        public bool IsOpen { get; set; }

        /// <summary>
        /// Not used for HTTP, but provided for interface consistency
        /// (this, along with ClosePort, are just used to track the open/close semantics that the
        /// underlying HttpClient hides from us).
        /// </summary>
        /// <param name="timeout">Not used</param>
        public void OpenPort(int timeout)
        {
            IsOpen = true;
        }

        /// <summary>
        /// Marks the pipe as closed.
        /// </summary>
        public void ClosePort()
        {
            IsOpen = false;
        }

        /// <summary>
        /// Not used for HTTP transactions; use RequestData method instead.
        /// </summary>
        /// <param name="buffer">Not used</param>
        /// <param name="start">Not used</param>
        /// <param name="length">Not used</param>
        public void SendData(byte[] buffer, int start, int length)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not used for HTTP transactions; use RequestData method instead.
        /// </summary>
        /// <returns>Not used</returns>
        public byte[] ReceiveData()
        {
            // OK to call using ReceiveTimeout since it should have been set by then
            return ReceiveData(ReceiveTimeout);
        }

        /// <summary>
        /// Not used for HTTP transactions; use RequestData method instead.
        /// </summary>
        /// <param name="timeout">Not used</param>
        /// <returns>Not used</returns>
        public byte[] ReceiveData(int timeout)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not used for HTTP transactions; use RequestData method instead.
        /// </summary>
        /// <param name="buffer">Not used</param>
        /// <param name="start">Not used</param>
        /// <returns>Not used</returns>
        public int ReceiveData(byte[] buffer, int start)
        {
            // Delegates to an overload that always throws, so this throws NotSupportedException
            // too.
            return ReceiveData(buffer, start, ReceiveTimeout);
        }

        /// <summary>
        /// Not used for HTTP transactions; use RequestData method instead.
        /// </summary>
        /// <param name="buffer">Not used</param>
        /// <param name="start">Not used</param>
        /// <param name="timeout">Not used</param>
        /// <returns>Not used</returns>
        public int ReceiveData(byte[] buffer, int start, int timeout)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not used for HTTP transactions; use RequestData method instead.
        /// </summary>
        /// <param name="buffer">Not used</param>
        /// <param name="start">Not used</param>
        /// <param name="timeout">Not used</param>
        /// <param name="expectedlength">Not used</param>
        /// <returns>Not used</returns>
        public int ReceiveData(byte[] buffer, int start, int timeout, int expectedlength)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not used for HTTP transactions; use RequestData method instead.
        /// </summary>
        /// <param name="buffer">Not used</param>
        /// <param name="start">Not used</param>
        /// <param name="length">Not used</param>
        /// <returns>Not used</returns>
        public byte[] RequestData(byte[] buffer, int start, int length)
        {
            // Delegates to an overload that always throws NotSupportedException.
            return RequestData(buffer, start, length, ReceiveTimeout);
        }

        /// <summary>
        /// Not used for HTTP transactions; use RequestData method instead.
        /// </summary>
        /// <param name="buffer">Not used</param>
        /// <param name="start">Not used</param>
        /// <param name="length">Not used</param>
        /// <param name="timeout">Not used</param>
        /// <returns>Not used</returns>
        public byte[] RequestData(byte[] buffer, int start, int length, int timeout)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Perform the specified request (blocking)
        /// </summary>
        /// <param name="request">Request to send</param>
        /// <param name="timeout">Corresponding timeout (milliseconds) to wait for response</param>
        /// <returns>Response object</returns>
        public virtual HttpResponseMessage RequestData(HttpRequestMessage request, int timeout)
        {
            // A fresh source per call, cancelled on timeout so the pending send is abandoned.
            var cancellation = newOneCancellationTokenSource();
            var task = client.SendAsync(request, cancellation.Token);
            bool taskResult = false;
            try
            {
                // Task.Wait(int) returns false on timeout instead of throwing; -1 waits without
                // limit.
                taskResult = task.Wait(timeout);
                CommLog.Instance.WriteVerbose("HTTP async 'send' task finished with result={0}, timeout={1}",
                    taskResult, timeout);
            }
            catch (AggregateException agx)
            {
                // unwind to the caller to have a simple to understand code path
                string stackTraceMessage = GetMessagesFromInnerExceptions(agx);
                CommLog.Instance.WriteVerbose("HTTP async 'send' task ended with exception {0}", stackTraceMessage);
                task.Dispose();
                cancellation.Dispose();
                // Rethrows the first inner exception, for example a TaskCanceledException when the
                // client timeout fires first, so callers do not see the AggregateException
                // wrapper.
                throw agx.InnerException;
            }

            if (taskResult)
            {
                // we have result
                HttpResponseMessage response = task.Result;
                task.Dispose();
                cancellation.Dispose();
                return response;
            }
            else
            {
                // we've timed out
                cancellation.Cancel();
                // The caller gets a CommonCommunicationException here, not the
                // TaskCanceledException the cancelled send would produce.
                throw new CommonCommunicationException(CommonCommunicationErrorCode.ExceptionUnexpectedCommunicationError, "HttpCommPipe RequestData timeout");
            }
        }

        /// <summary>
        /// Generates a stack trace of messages from all the AggregateException's inner expections
        /// </summary>
        /// <param name="ex">The AggregateException to parse</param>
        /// <returns>Message chain</returns>
        private string GetMessagesFromInnerExceptions(AggregateException ex)
        {
            // Follows only the first-inner chain; siblings in InnerExceptions are left out. The
            // result reads "outer -> inner -> innermost", with empty messages skipped.
            string stackTraceMessage = ex.Message;
            Exception innerException = ex.InnerException;
            while (innerException != null)
            {
                if (!string.IsNullOrEmpty(innerException.Message))
                {
                    stackTraceMessage += " -> " + innerException.Message;
                }
                innerException = innerException.InnerException;
            }
            return stackTraceMessage;
        }

        /// <summary>
        /// Not used for HTTP transactions; use RequestData method instead.
        /// </summary>
        /// <param name="length">Not used</param>
        /// <param name="timeOut">Not used</param>
        /// <returns>Not used</returns>
        public byte[] PeekData(int length, int timeOut)
        {
            throw new NotSupportedException();
        }

        public int AvailableReadBytesCount
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Always returns null for HTTP pipes.
        /// SecurityClient can check for null and use low-level method.
        /// </summary>
        /// <returns></returns>
        public System.IO.Stream GetStream()
        {
            // Always null; callers must use RequestData(HttpRequestMessage, int) instead.
            return null;
        }

        #region IDisposable Members
        private readonly HttpClient client;
        private readonly WebRequestHandler clientHandler;
        private bool m_IsDisposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            // Makes repeated Dispose calls no-ops.
            if (!m_IsDisposed)
            {
                if (isDisposing)
                {
                    ClosePort();

                    // Dispose managed resources
                    clientHandler.Dispose();
                    // The client was built over clientHandler, so disposing it disposes the
                    // handler a second time; both types tolerate repeated Dispose.
                    client.Dispose();
                }
                // These are native resources that do not exist in this component.
                // (none)

                m_IsDisposed = true;
            }
        }
        #endregion

        private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }

        private CancellationTokenSource newOneCancellationTokenSource()
        {
            return new CancellationTokenSource();
        }

        /// <summary>
        /// Replaces all default headers with an "Hmac" Authorization header and an x-timestamp
        /// header. The signed string is body, headers and timestamp, each followed by "\n".
        /// </summary>
        public void ForceExtendedAuthentication(string key,
            string body,
            string headers,
            DateTime CMSSTimestamp,
            DateTime timestamp)
        {
            StringBuilder sb = new StringBuilder();
            ClearBasicAuthenticationCredentials();
            // Estimates the server's current time from the last sync. Example: server time
            // 10:00:00 was taken when local UTC was 09:59:50; at local 09:59:55 the result is
            // 10:00:05.
            CMSSTimestamp = UpdateTimestamp(CMSSTimestamp,timestamp);
            sb.Append(body);
            sb.Append("\n");
            sb.Append(headers);
            sb.Append("\n");
            // "R" gives RFC 1123 text ending in "GMT" without converting, so CMSSTimestamp must
            // already hold UTC.
            sb.Append(CMSSTimestamp.ToString("R"));
            sb.Append("\n");
            var input = sb.ToString();

            var encodedCredentials = Encrypt(key, input);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Hmac", encodedCredentials);
            // The exact timestamp text that was signed is sent, so the server can rebuild the
            // signed string. Add appends, so without the Clear above a second call would give the
            // header two values.
            client.DefaultRequestHeaders.Add("x-timestamp", CMSSTimestamp.ToString("R"));
        }

        private DateTime UpdateTimestamp(DateTime CMSSTimestamp,DateTime timestamp)
        {
            // timestamp is compared with DateTime.UtcNow, so it must be a UTC value.
            double timeSpanSinceLastSync = (DateTime.UtcNow - timestamp).TotalSeconds;
            return CMSSTimestamp.AddSeconds(timeSpanSinceLastSync);
        }

        private static string Encrypt(string secretEncryptionKey, string input)
        {
            var secret = Encoding.UTF8.GetBytes(secretEncryptionKey);
            var stringToSign = Encoding.UTF8.GetBytes(input);
  
            using (var sha256 = new HMACSHA256(secret))
            {
                // The 32-byte HMAC-SHA256 becomes 64 lowercase hex characters, and Base64 of those
                // characters is 88 characters long. The server has to apply the same
                // hex-then-Base64 steps.
                return Base64Encode(ByteArrayToString(sha256.ComputeHash(stringToSign)));
            }
        }
 
        public static string Base64Encode(string plainText)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(plainText));
        }
 
        public static string ByteArrayToString(byte[] ba)
        {
            // Two lowercase hex digits per byte: {0x0A, 0xFF} becomes "0aff".
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }
    }
}
