using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Pritatro.Common.CustomException;

namespace Pritatro.Common.Communication.AmpRequest
{
    /// <summary>
    /// An HTTP request to an AMP radio, carried as bytes by the AMP executor over an IHttpPipe. The
    /// command is the request line and headers (the content goes to the pipe on its own); the
    /// reply is the raw HTTP response, chunked bodies joined, which becomes ResponseMessage.
    /// </summary>
    public abstract class HttpAmpMessageBase : BaseMessage
    {
        /// <summary>
        /// Wait for the reply, in milliseconds.
        /// </summary>
        public const int DefaultReadTimeout = 30000;

        /// <summary>
        /// Wait before a retry the radio asked for without naming one.
        /// </summary>
        public static readonly TimeSpan DefaultRetryAfter = TimeSpan.FromSeconds(5);

        private static readonly byte[] HeaderEnd = Encoding.ASCII.GetBytes("\r\n\r\n");

        protected HttpAmpMessageBase(HttpMethod method, string relativeUri)
        {
            RequestMessage = new HttpRequestMessage(method, new Uri(relativeUri, UriKind.Relative));
            ReadTimeout = DefaultReadTimeout;
        }

        public HttpRequestMessage RequestMessage { get; private set; }

        public HttpResponseMessage ResponseMessage { get; protected set; }

        public bool HasContent
        {
            get { return RequestMessage.Content != null; }
        }

        /// <summary>
        /// When to send the request again; null once no retry is wanted. DecodeReplyMessage sets
        /// it from the reply's Retry-After header, HandleResponse from the status.
        /// </summary>
        public TimeSpan? RetryAfter { get; set; }

        /// <summary>
        /// Writes the request line and the headers (with the content's type and length) as ASCII.
        /// </summary>
        public override int BuildCommandMessage(byte[] sendBuffer)
        {
            Uri uri = RequestMessage.RequestUri;
            var head = new StringBuilder();
            head.Append(RequestMessage.Method.Method).Append(' ')
                .Append(uri.IsAbsoluteUri ? uri.PathAndQuery : uri.OriginalString).Append(" HTTP/1.1\r\n");
            if (uri.IsAbsoluteUri)
            {
                head.Append("Host: ").Append(uri.Authority).Append("\r\n");
            }
            IEnumerable<KeyValuePair<string, IEnumerable<string>>> headers = RequestMessage.Headers;
            if (HasContent)
            {
                // Reading ContentLength has the content work it out, so it is among the headers.
                _ = RequestMessage.Content.Headers.ContentLength;
                headers = headers.Concat(RequestMessage.Content.Headers);
            }
            foreach (KeyValuePair<string, IEnumerable<string>> header in headers)
            {
                head.Append(header.Key).Append(": ").Append(string.Join(", ", header.Value)).Append("\r\n");
            }
            head.Append("\r\n");
            return Encoding.ASCII.GetBytes(head.ToString(), 0, head.Length, sendBuffer, 0);
        }

        /// <summary>
        /// Reads the status line, the headers and the body (by Content-Length, or its chunks) into
        /// ResponseMessage, and Retry-After into RetryAfter.
        /// </summary>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            int headerEnd = IndexOf(replyBuffer, offset, length, HeaderEnd);
            if (headerEnd < 0)
            {
                throw new CommonException(CommonErrorCode.AmpHttpBadRequest, "The HTTP reply has no end of headers.");
            }
            string[] lines = Encoding.ASCII.GetString(replyBuffer, offset, headerEnd - offset).Split(new[] { "\r\n" }, StringSplitOptions.None);
            string[] status = lines[0].Split(new[] { ' ' }, 3);
            int code;
            if (status.Length < 2 || !status[0].StartsWith("HTTP/", StringComparison.Ordinal) || !int.TryParse(status[1], out code))
            {
                throw new CommonException(CommonErrorCode.AmpHttpBadRequest, "The HTTP reply has no status line.");
            }

            var headers = new List<KeyValuePair<string, string>>();
            foreach (string line in lines.Skip(1))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    headers.Add(new KeyValuePair<string, string>(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim()));
                }
            }

            int bodyStart = headerEnd + HeaderEnd.Length;
            int bodyLength = offset + length - bodyStart;
            bool chunked = headers.Any(h => h.Key.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase)
                && h.Value.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0);
            byte[] body = chunked ? Dechunk(replyBuffer, bodyStart, bodyLength) : replyBuffer.Skip(bodyStart).Take(bodyLength).ToArray();

            var response = new HttpResponseMessage((HttpStatusCode)code)
            {
                ReasonPhrase = status.Length > 2 ? status[2] : null,
                RequestMessage = RequestMessage,
                Content = new ByteArrayContent(body),
            };
            foreach (KeyValuePair<string, string> header in headers)
            {
                if (header.Key.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase)
                    || header.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (!response.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    response.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            ResponseMessage = response;
            RetryAfter = ReadRetryAfter(response.Headers.RetryAfter);
        }

        /// <summary>
        /// A success ends the retries and hands the reply to DecodeResponseContent; 503, 504 and
        /// 409 ask for a retry (after the radio's Retry-After, or DefaultRetryAfter); any other
        /// status fails with AmpHttpBadRequest.
        /// </summary>
        public virtual void HandleResponse(HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
            {
                RetryAfter = null;
                DecodeResponseContent(response);
            }
            else if (response.StatusCode == HttpStatusCode.ServiceUnavailable
                || response.StatusCode == HttpStatusCode.GatewayTimeout
                || response.StatusCode == HttpStatusCode.Conflict)
            {
                RetryAfter = ReadRetryAfter(response.Headers.RetryAfter) ?? DefaultRetryAfter;
            }
            else
            {
                RetryAfter = null;
                throw new CommonException(CommonErrorCode.AmpHttpBadRequest,
                    string.Format(CultureInfo.InvariantCulture, "{0} answered {1}", this, (int)response.StatusCode));
            }
        }

        /// <summary>
        /// Reads the body of a successful reply; a request with a result overrides it.
        /// </summary>
        protected virtual void DecodeResponseContent(HttpResponseMessage response)
        {
        }

        public override string ToString()
        {
            return RequestMessage.Method + " " + RequestMessage.RequestUri;
        }

        private static TimeSpan? ReadRetryAfter(RetryConditionHeaderValue retryAfter)
        {
            if (retryAfter == null)
            {
                return null;
            }
            if (retryAfter.Delta.HasValue)
            {
                return retryAfter.Delta.Value;
            }
            TimeSpan wait = retryAfter.Date.Value - DateTimeOffset.UtcNow;
            return wait > TimeSpan.Zero ? wait : TimeSpan.Zero;
        }

        /// <summary>
        /// The data of a chunked body: each chunk is its hex size, CRLF, the data and CRLF, up to the
        /// chunk of size 0.
        /// </summary>
        private static byte[] Dechunk(byte[] buffer, int start, int length)
        {
            var body = new MemoryStream();
            int position = start;
            int end = start + length;
            while (position < end)
            {
                int lineEnd = IndexOf(buffer, position, end - position, new byte[] { 0x0D, 0x0A });
                if (lineEnd < 0)
                {
                    break;
                }
                string sizeText = Encoding.ASCII.GetString(buffer, position, lineEnd - position).Split(';')[0].Trim();
                int size = int.Parse(sizeText, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                position = lineEnd + 2;
                if (size == 0 || position + size > end)
                {
                    break;
                }
                body.Write(buffer, position, size);
                position += size + 2;
            }
            return body.ToArray();
        }

        private static int IndexOf(byte[] buffer, int start, int length, byte[] pattern)
        {
            for (int i = start; i <= start + length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && buffer[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
