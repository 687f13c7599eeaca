using System;
using System.Net.Http;
using CommonCommunicationError;

namespace Pritatro.Common.Communication.PCR
{
    /// <summary>
    /// An HTTP request to a PCR unit and the decoding of its response. The request goes to a URL
    /// relative to the pipe's root; a response outside 2xx becomes an error unless the message
    /// takes it as an answer.
    /// </summary>
    public abstract class HttpPcrMessageBase : HttpMessage
    {
        /// <summary>
        /// Default time to wait for the response, in milliseconds.
        /// </summary>
        public new const int DefaultTimeout = 60000;

        protected HttpPcrMessageBase(HttpMethod method, string relativeUrl)
            : base(method, relativeUrl)
        {
            ReadTimeout = DefaultTimeout;
        }

        public override void DecodeResponse(HttpResponseMessage response)
        {
            StatusCode = response.StatusCode;
            if (!response.IsSuccessStatusCode && !AcceptsStatus(response))
            {
                throw CreateError(response);
            }

            DecodeResponseContent(response);
        }

        /// <summary>
        /// Whether a response outside 2xx is still an answer this message decodes.
        /// </summary>
        protected virtual bool AcceptsStatus(HttpResponseMessage response)
        {
            return false;
        }

        protected virtual Exception CreateError(HttpResponseMessage response)
        {
            return new CommonCommunicationException(CommonCommunicationErrorCode.xnl_operation_failed,
                string.Format("HTTP {0} {1}: {2}", (int)response.StatusCode, RequestMessage.RequestUri, response.ReasonPhrase));
        }

        protected abstract void DecodeResponseContent(HttpResponseMessage response);
    }
}
