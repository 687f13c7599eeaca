using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;

namespace Pritatro.Common.Communication.CommunicationPipe
{
    /// <summary>
    /// Generate and parse HTTP protocol requests and responses
    /// </summary>
    internal static class HttpMessageService
    {
        private const string TransferEncoding = "transfer-encoding";
        private const string TransferEncodingChunked = "chunked";
        private const string ContentLength = "content-length";
        private const string IncorrectFormatMessage = "Incorrect HTTP response message format";
        private const int MinStatusLineLength = 12; // e.g. HTTP/d.d ddd
        private const int MaxHeaderLineLength = 4096;

        private static readonly byte[] _httpNewLine = new byte[] {0x0D, 0x0A};
                                   
        /// <summary>
        /// Produce raw data from http request message
        /// </summary>
        /// <param name="request">
        /// Request message with headers and content
        /// </param>
        /// <param name="host">
        /// Send to address
        /// </param>
        /// <returns>
        /// Message header in binary. The message content will be added later afterwards.
        /// </returns>
        internal static Byte[] GetRequestMessageHeader(HttpRequestMessage request, Uri host)
        {
            var sb = new StringBuilder();
            // The leading slash is trimmed because the format already writes one.
            sb.Append(string.Format("{0} /{1} HTTP/{2}\r\n", request.Method, request.RequestUri.ToString().TrimStart('/'), request.Version));
            sb.Append(string.Format("Accept: {0}\r\n", request.Headers.Accept));
            // The port is always written, even when it is the default for the scheme.
            sb.Append(string.Format("Host: {0}:{1}\r\n", host.Host, host.Port));
            if (request.Content != null)
            {
                sb.Append(string.Format("Content-Type: {0}\r\n", request.Content.Headers.ContentType));
                sb.Append(string.Format("Content-Length: {0}\r\n", request.Content.Headers.ContentLength));
            }

            sb.Append("\r\n");
            // Only the header is encoded here, so the body bytes must follow it.
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        /// <summary>
        /// Parse received raw data and build HttpResponseMessage if it is correct and complete HTTP message.
        /// If the message was indeed HTTP, but incorrect by some reason, it fails with exception
        /// </summary>
        /// <param name="responseData">
        /// A whole block of data received from HTTP peer via TcpConnection
        /// </param>
        /// <param name="message">
        /// a partially received and parsed HTTP message 
        /// </param>
        internal static Boolean TryGetResponseMessage(Byte[] responseData, out HttpResponseMessage message)
        {
            // This is set before any return, so the out value is never null, even when the result
            // is false.
            message = new HttpResponseMessage();

            if (responseData.Length == 0)
            {
                return false;
            }

            // Index 8 is the space after a "HTTP/d.d" version token, and the length check runs
            // first so that index is always in range.
            if (responseData.Length < MinStatusLineLength ||
                responseData[8] != 0x20)
            {
                throw new HttpRequestException(IncorrectFormatMessage);
            }

            try
            {
                // parse message header
                int offset, statusCode;
                Dictionary<string, string> headers;
                offset = ParseMessageHeader(responseData, out statusCode, out headers);
                // Zero means the header is not complete; nothing is kept, so the caller must retry
                // later with the whole buffer.
                if (offset == 0)
                {
                    return false; // not received complete header
                }

                // parse message body
                byte[] content = (statusCode == (int)HttpStatusCode.NoContent || statusCode == (int)HttpStatusCode.NotModified)
                    ? new byte[0]
                    : ParseBody(responseData, offset, headers);
                // A null body means not all data has arrived. 204 and 304 responses never carry a
                // body, so they get an empty one.
                if (content == null)
                {
                    return false;
                }

                message.StatusCode = (HttpStatusCode)statusCode;
                message.Content = new StreamContent(new MemoryStream(content.ToArray()));
              }
            catch (Exception ex)
            {
                // Every parse failure, including a bad number, a duplicate header or an
                // unsupported encoding, reaches the caller as HttpRequestException.
                throw new HttpRequestException(IncorrectFormatMessage, ex);
            }

            return true;
        }

        internal static Byte[] CopyLine(Byte[] data, Int32 start = 0)
        {
            var line = new List<byte>();
            // The loop ends at Length - 1 so data[i+1] stays in range; a CR in the last byte
            // counts as an unfinished line.
            for (int i = start; i < data.Length - 1; i++)
            {
                if (data[i] == _httpNewLine[0] &&
                    data[i+1] == _httpNewLine[1])
                {
                    return line.ToArray();
                }
                // With start 0 this throws at i = 4097, so a line may hold at most 4097 bytes
                // before its CRLF.
                if (i > start + MaxHeaderLineLength)
                {
                    throw new HttpRequestException("Incorrect HTTP response message format: max line size exceeded");
                }
                line.Add(data[i]);
            }
            // Null means no CRLF yet; an empty array means a blank line, which ends the header.
            return null;
        }

        /// <summary>
        /// Parse message body. It is called after message header was parsed. Function return body only in case if all
        /// data were received. In other cases if the function can not parse the response message because some data has not been
        /// received yet the function return false and has no result.
        /// </summary>
        /// <param name="data">
        /// HTTP message
        /// </param>
        /// <param name="offset">
        /// Zero-base offset of the first body byte. The function calculates it while it parses message header.
        /// </param>
        /// <param name="headers">
        /// Header items which are already parsed
        /// </param>
        /// <returns>
        /// Parsed content or null if it is still not all data
        /// </returns>
        private static Byte[] ParseBody(Byte[] data, Int32 offset, Dictionary<string, string> headers)
        {
            Byte[] content;
            if (headers.ContainsKey(TransferEncoding))
            {
                // HTTP Chunked transfer encoding
                if (headers[TransferEncoding] == TransferEncodingChunked)
                {
                    var chunks = new List<byte>();
                    int chunkSize;
                    do
                    {
                        chunkSize = ParseChunk(data, ref offset, chunks);
                        // An unfinished chunk drops every chunk parsed so far; the next call
                        // parses the body again from the start.
                        if (chunkSize == -1) return null;
                    } while (chunkSize != 0);
                    content = chunks.ToArray();
                }
                else
                {
                    throw new ArgumentException("Transfer-Encoding not supported");
                }

            }
            else if (headers.ContainsKey(ContentLength))
            {
                // HTTP Content-Length tranfer encoding
                var length = int.Parse(headers[ContentLength]);
                // Too few bytes means the body is incomplete; bytes past the given length are
                // ignored.
                if (length > data.Length - offset) return null;
                content = new Byte[length];
                Array.Copy(data, offset, content, 0, length);
            }
            else
            {
                // A body with neither header is refused rather than read until the connection
                // closes.
                throw new ArgumentException("Content-Length is missing");
            }

            return content;
        }

       /// <summary>
        /// HTTP Chunked transfer encoding
        /// </summary>
        /// <param name="data">
        /// Received data
        /// </param>
        /// <param name="offset">
        /// Zero-base offset of the first body byte. It should be calculated in the function. It will be defined to the
        /// first byte after parsed chunk inside of this function if it is correct.
        /// </param>
        /// <param name="chunks">
        /// Here all received after previous time parsed body bytes will be added to.
        /// </param>
        /// <returns>
        /// Size of parsed data
        /// </returns>
        private static Int32 ParseChunk(Byte[] data, ref int offset, List<byte> chunks)
        {
            var chunkSizeBytes = CopyLine(data, offset);
            if (chunkSizeBytes == null) return -1;
            // The size line is read as hex only, e.g. "1A" gives 26.
            int size = int.Parse(Encoding.ASCII.GetString(chunkSizeBytes, 0, chunkSizeBytes.Length), NumberStyles.HexNumber);
            var chunkBytes = new byte[size];
            // With offset 100 and "1A", data starts at 100 + 2 + 2 = 104.
            int start = offset + chunkSizeBytes.Length + _httpNewLine.Length;
            if (size > data.Length - start)
            {
                return -1;
            }
            Array.Copy(data, start, chunkBytes, 0, size);
            chunks.AddRange(chunkBytes);
            // With the same chunk the next offset is 100 + 26 + 2 + 4 = 132. The zero-size chunk
            // stops the loop without advancing, and trailers after it are not read.
            if (size != 0) // not last chunk
            {
                // Next time start from next chunk
                offset += size + chunkSizeBytes.Length + 2 * _httpNewLine.Length;
            }
            return size;
        }

        /// <summary>
        /// Parse message header
        /// </summary>
        /// <param name="data">
        /// Received data
        /// </param>
        /// <param name="statusCode">
        /// Parsed response status code will be added here
        /// </param>
        /// <param name="headers">
        /// Parsed header items will be added here
        /// </param>
        /// <returns>
        /// Zero-base offset of body or zero if HTTP data was not received yet
        /// </returns>
        private static Int32 ParseMessageHeader(Byte[] data, out int statusCode, out Dictionary<string, string> headers)
        {
            statusCode = 0;
            headers = new Dictionary<string, string>();
            var statusLine = CopyLine(data);
            if (statusLine == null) return 0;
            var words = Encoding.ASCII.GetString(statusLine, 0, statusLine.Length).Split(' ');
            statusCode = int.Parse(words[1]);

            Byte[] headerLineBytes;
            int start = statusLine.Length + _httpNewLine.Length;
            do
            {
                headerLineBytes = CopyLine(data, start);
                if (headerLineBytes == null) return 0;
                if (headerLineBytes.Length > 0)
                {
                    ParseHeaderLine(headers, headerLineBytes);
                }
                start += headerLineBytes.Length + _httpNewLine.Length;
            } while (headerLineBytes.Length > 0);
            // This points past the blank line's CRLF at the first body byte. A complete header
            // always gives a value above zero, so zero is free to mean "incomplete".
            return start;
        }

        /// <summary>
        /// parse single header line
        /// the header bytes was received
        /// </summary>
        private static void ParseHeaderLine(Dictionary<string, string> headers, Byte[] headerLineBytes)
        {
            // The whole line is lowercased, so keys match the lowercase constants and values such
            // as "Chunked" still compare equal. A repeated header name makes Dictionary.Add throw.
            var headerKeyWords = Encoding.ASCII.GetString(headerLineBytes, 0, headerLineBytes.Length).ToLower()
                .Split(' ').ToList();
                var headerKey = headerKeyWords[0].TrimEnd(':');
                headerKeyWords.RemoveAt(0);
                var headerValue = string.Join(" ", headerKeyWords);
                headers.Add(headerKey, headerValue);
        }
    }
}
