/*
 * Runs a TLS-PSK client session over an ICommunicationPipe. Connect opens the pipe when needed,
 * wraps it in a CommunicationPipeStream and handshakes with the client the factory makes for the
 * stored identity. SendData and both ReceiveData overloads go through the TLS stream and throw
 * NotOpen until a handshake has succeeded. Uninitialize drops the session and closes the pipe
 * whether or not the TLS close throws. The pipe stream is shared state: each receive sets its
 * Timeout before reading, and the value stays until the next receive or Connect.
 */
using System.IO;
using CommonCommunicationError;
using Org.BouncyCastle.Crypto.Tls;
using Org.BouncyCastle.Security;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TLS.TlsPskForAstro
{
    /// <summary>
    /// A TLS 1.2 PSK client session over a pipe with one identity, the client made by the
    /// factory. Each call's timeout is handed to the pipe's reads.
    /// </summary>
    public class TlsHandler : ITlsHandler
    {
        private readonly TlsPskIdentity identity;
        private readonly TlsConnectClientFactory clientFactory;
        private CommunicationPipeStream pipeStream;
        private TlsClientProtocol protocol;

        public TlsHandler(ICommunicationPipe pipe, TlsPskIdentity identity, TlsConnectClientFactory clientFactory)
        {
            Pipe = pipe;
            this.identity = identity;
            this.clientFactory = clientFactory;
        }

        public ICommunicationPipe Pipe { get; }

        public void Connect(int timeout)
        {
            if (!Pipe.IsOpen)
            {
                Pipe.OpenPort(timeout);
            }

            pipeStream = new CommunicationPipeStream(Pipe) { Timeout = timeout };
            var client = new TlsClientProtocol(pipeStream, new SecureRandom());
            client.Connect(clientFactory.Create(identity));
            // Set last, so a handshake that throws does not leave a half-open session behind.
            protocol = client;
        }

        public void Uninitialize()
        {
            // protocol is cleared before Close so later calls get NotOpen even if Close throws;
            // the finally still closes the pipe.
            TlsClientProtocol closing = protocol;
            protocol = null;
            try
            {
                if (closing != null)
                {
                    closing.Close();
                }
            }
            finally
            {
                Pipe.ClosePort();
            }
        }

        public void SendData(byte[] buffer, int start, int length)
        {
            Stream().Write(buffer, start, length);
        }

        public int ReceiveData(byte[] buffer, int start, int timeout)
        {
            Stream stream = Stream();
            pipeStream.Timeout = timeout;
            // Asks for all the room from start to the buffer's end, and Read may return fewer
            // bytes; e.g. a 100-byte buffer with start 20 reads up to 80.
            return stream.Read(buffer, start, buffer.Length - start);
        }

        public int ReceiveData(byte[] buffer, int start, int timeout, int expectedlength)
        {
            Stream stream = Stream();
            pipeStream.Timeout = timeout;
            int received = 0;
            // Loops because one Read may return only part of the data; reads of 6 then 4 with
            // expectedlength 10 return 10. A 0 read stops early with the shorter count, and
            // expectedlength 0 or less returns 0 without reading.
            while (received < expectedlength)
            {
                int read = stream.Read(buffer, start + received, expectedlength - received);
                if (read == 0)
                {
                    break;
                }

                received += read;
            }

            return received;
        }

        private Stream Stream()
        {
            if (protocol == null)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.NotOpen);
            }

            return protocol.Stream;
        }
    }
}
