using System;
using System.Net;
using System.Net.Http;
using System.Text;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// An HTTP request to a unit, at a URL relative to the pipe's root, with an optional JSON body,
    /// and the status and text of the unit's answer once HttpMessageExecutor has exchanged it.
    /// </summary>
    public class HttpMessage : IMessage
    {
        /// <summary>
        /// Default time to wait for the answer, in milliseconds.
        /// </summary>
        public const int DefaultTimeout = 30000;

        public HttpMessage(HttpMethod method, string relativeUrl, string jsonContent = null)
        {
            RequestMessage = new HttpRequestMessage(method, new Uri(relativeUrl, UriKind.Relative));
            if (jsonContent != null)
            {
                RequestMessage.Content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
            }
            ReadTimeout = DefaultTimeout;
            hasReply = true;
        }

        public HttpRequestMessage RequestMessage { get; private set; }

        public int ReadTimeout { get; set; }

        public bool hasReply { get; set; }

        public HttpStatusCode StatusCode { get; protected set; }

        /// <summary>
        /// The text of the answer's body.
        /// </summary>
        public string ResponseContent { get; private set; }

        /// <summary>
        /// HTTP messages travel as HttpRequestMessage, not as bytes.
        /// </summary>
        public int BuildCommandMessage(byte[] sendBuffer)
        {
            throw new NotSupportedException();
        }

        public void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            throw new NotSupportedException();
        }

        public virtual void DecodeResponse(HttpResponseMessage response)
        {
            StatusCode = response.StatusCode;
            ResponseContent = response.Content == null ? string.Empty : response.Content.ReadAsStringAsync().Result;
        }
    }
}
