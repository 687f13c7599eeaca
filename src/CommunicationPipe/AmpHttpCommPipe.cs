using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using CommonCommunicationError;

namespace Pritatro.Common.Communication.CommunicationPipe
{
    /// <summary>
    /// The IHttpPipe the AMP executor talks through: HTTP/1.1 over another pipe (the TLS-PSK pipe to
    /// the radio, or a raw TCP pipe to its address and port). A request is its head and then its content; a reply with a
    /// Content-Length comes back whole, a chunked reply as its head and then, from ReceiveData,
    /// its body up to the last chunk. When the radio closes the connection after a reply, the next
    /// request opens it again. The other pipe calls go to the pipe underneath.
    /// </summary>
    public class AmpHttpCommPipe : IHttpPipe, ICommunicationPipe
    {
        private static readonly byte[] HeaderEnd = Encoding.ASCII.GetBytes("\r\n\r\n");

        private readonly ICommunicationPipe pipe;
        private readonly byte[] readBuffer = new byte[65536];

        // Bytes read from the pipe and not yet handed out.
        private readonly List<byte> pending = new List<byte>();
        private int replyTimeout;
        private int openTimeout;

        // The radio said it closes the connection after its last reply.
        private bool connectionClosed;

        public AmpHttpCommPipe(ICommunicationPipe pipe)
        {
            this.pipe = pipe;
        }

        /// <summary>
        /// HTTP straight over TCP to the radio's address and port.
        /// </summary>
        public AmpHttpCommPipe(IPAddress address, int port)
            : this(new TcpClientCommPipe(address, port, true) { needExtractHeader = false })
        {
        }

        public int ReceiveTimeout
        {
            get { return pipe.ReceiveTimeout; }
            set { pipe.ReceiveTimeout = value; }
        }

        public bool IsOpen
        {
            get { return pipe.IsOpen; }
            set { pipe.IsOpen = value; }
        }

        public int AvailableReadBytesCount
        {
            get { return pending.Count + pipe.AvailableReadBytesCount; }
        }

        public void OpenPort(int timeout)
        {
            pending.Clear();
            openTimeout = timeout;
            connectionClosed = false;
            pipe.OpenPort(timeout);
        }

        public void ClosePort()
        {
            pipe.ClosePort();
        }

        public void SendData(byte[] buffer, int start, int length)
        {
            pipe.SendData(buffer, start, length);
        }

        public byte[] RequestData(byte[] buffer, int start, int length)
        {
            return RequestData(buffer, null, start, length, ReceiveTimeout);
        }

        public byte[] RequestData(byte[] buffer, int start, int length, int timeout)
        {
            return RequestData(buffer, null, start, length, timeout);
        }

        public byte[] RequestData(byte[] buffer, HttpContent content, int start, int length, int timeout)
        {
            if (connectionClosed)
            {
                pipe.ClosePort();
                OpenPort(openTimeout);
            }
            pending.Clear();
            replyTimeout = timeout;
            pipe.SendData(buffer, start, length);
            if (content != null)
            {
                byte[] body = content.ReadAsByteArrayAsync().Result;
                pipe.SendData(body, 0, body.Length);
            }

            int headerEnd;
            while ((headerEnd = IndexOf(pending, HeaderEnd, 0)) < 0)
            {
                Read(timeout);
            }
            int bodyStart = headerEnd + HeaderEnd.Length;
            string head = Encoding.ASCII.GetString(pending.Take(headerEnd).ToArray());
            connectionClosed = HeaderValue(head, "Connection").Equals("close", StringComparison.OrdinalIgnoreCase);
            if (HeaderValue(head, "Transfer-Encoding").IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return Take(bodyStart);
            }

            int contentLength;
            int.TryParse(HeaderValue(head, "Content-Length"), NumberStyles.Integer, CultureInfo.InvariantCulture, out contentLength);
            while (pending.Count < bodyStart + contentLength)
            {
                Read(timeout);
            }
            return Take(bodyStart + contentLength);
        }

        /// <summary>
        /// The chunked body of the last reply, read up to its chunk of size 0; null when the radio
        /// sent nothing more in time.
        /// </summary>
        public byte[] ReceiveData()
        {
            try
            {
                int end;
                while ((end = ChunkedBodyEnd()) < 0)
                {
                    Read(replyTimeout);
                }
                return Take(end);
            }
            catch (CommonCommunicationException)
            {
                return null;
            }
        }

        public byte[] ReceiveData(int timeout)
        {
            return pipe.ReceiveData(timeout);
        }

        public int ReceiveData(byte[] buffer, int start)
        {
            return pipe.ReceiveData(buffer, start);
        }

        public int ReceiveData(byte[] buffer, int start, int timeout)
        {
            return pipe.ReceiveData(buffer, start, timeout);
        }

        public int ReceiveData(byte[] buffer, int start, int timeout, int expectedlength)
        {
            return pipe.ReceiveData(buffer, start, timeout, expectedlength);
        }

        public byte[] PeekData(int length, int timeOut)
        {
            return pipe.PeekData(length, timeOut);
        }

        public Stream GetStream()
        {
            return pipe.GetStream();
        }

        /// <summary>
        /// Adds what the pipe has to the pending bytes, waiting for one byte when it has nothing.
        /// </summary>
        private void Read(int timeout)
        {
            int count = pipe.AvailableReadBytesCount > 0
                ? pipe.ReceiveData(readBuffer, 0, timeout)
                : pipe.ReceiveData(readBuffer, 0, timeout, 1);
            pending.AddRange(readBuffer.Take(count));
        }

        private byte[] Take(int count)
        {
            byte[] taken = pending.Take(count).ToArray();
            pending.RemoveRange(0, count);
            return taken;
        }

        /// <summary>
        /// The length of the chunked body in the pending bytes, through the CRLF after the chunk of
        /// size 0; -1 while it is not all there.
        /// </summary>
        private int ChunkedBodyEnd()
        {
            int position = 0;
            while (true)
            {
                int lineEnd = IndexOf(pending, new byte[] { 0x0D, 0x0A }, position);
                if (lineEnd < 0)
                {
                    return -1;
                }
                string sizeText = Encoding.ASCII.GetString(pending.Skip(position).Take(lineEnd - position).ToArray()).Split(';')[0].Trim();
                int size = int.Parse(sizeText, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                if (size == 0)
                {
                    int end = IndexOf(pending, HeaderEnd, lineEnd);
                    return end < 0 ? -1 : end + HeaderEnd.Length;
                }
                position = lineEnd + 2 + size + 2;
                if (position > pending.Count)
                {
                    return -1;
                }
            }
        }

        private static string HeaderValue(string head, string name)
        {
            foreach (string line in head.Split(new[] { "\r\n" }, StringSplitOptions.None))
            {
                int colon = line.IndexOf(':');
                if (colon > 0 && line.Substring(0, colon).Trim().Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(colon + 1).Trim();
                }
            }
            return string.Empty;
        }

        private static int IndexOf(List<byte> bytes, byte[] pattern, int start)
        {
            for (int i = start; i <= bytes.Count - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && bytes[i + j] == pattern[j])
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
