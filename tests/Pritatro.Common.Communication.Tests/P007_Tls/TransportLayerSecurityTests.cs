/*
 * Runs the library's TLS layer as a client against an EchoServer that runs the same layer in
 * server mode, on its own task over loopback. Connect prepares the client in a fixed order: open a
 * SocketPipe, create the layer, set the version, load the authentication materials, then handshake
 * with a cipher mode and an exception handler. Receive gathers echoed bytes over several reads,
 * while Hex and SelfSigned build the PSK and certificate materials. The server's Session task and
 * Ended let a test check that the server side finished and inspect why it failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CommonCommunicationError;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Tls;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.Security;
using Pritatro.Common.Communication.TLS;
using Pritatro.Common.Communication.TLS.TlsPskForAstro;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P007_Tls
{
    /// <summary>
    /// The TLS layer as the secure pipes drive it, client against the layer's own server over
    /// loopback TCP.
    /// </summary>
    public class TransportLayerSecurityTests
    {
        /// <summary>
        /// Kept as int because Connect and EchoServer take the cipher mode as an int.
        /// </summary>
        private const int Psk256 = (int)SecurityCipherMode.TLS_PSK_WITH_AES256_CBC_SHA;
        private const int Rsa128 = (int)SecurityCipherMode.TLS_RSA_WITH_AES128_CBC_SHA;

        [Fact]
        public async Task PskClientOnTls10ExchangesDataWithAPskServer()
        {
            // The HTTPS pipe's setting: TLS 1.0, PSK with AES256; a server reads its key as text,
            // a client as hex.
            using (var server = new EchoServer(Psk256, new AuthenticationMaterials(SecurityEndpointMode.endpoint_server, "radio", "key-of-the-radio")))
            {
                // Hex turns the same ASCII text into hex, so the client and the server end up
                // holding the same key bytes.
                ITransportLayerSecurity tls = Connect(server, TlsProtocolVersion.eTlsv1, Psk256,
                    new AuthenticationMaterials(SecurityEndpointMode.eClient, "radio", Hex("key-of-the-radio")));

                byte[] request = Encoding.ASCII.GetBytes("GET / HTTP/1.1\r\n\r\n");
                // Sends all 18 request bytes with a 5 s limit and no cancellation, and returns
                // true on success.
                Assert.True(tls.SendData(request, request.Length, TimeSpan.FromSeconds(5), CancellationToken.None));
                var reply = new byte[64];
                bool completed;
                // The call returns a task and also reports through completed, which must be true
                // before the task is awaited.
                Task<int> read = tls.ReceiveData(reply, reply.Length, TimeSpan.FromSeconds(5), CancellationToken.None, out completed);
                Assert.True(completed);
                // TLS 1.0 with CBC sends the first byte of each write in a record of its own.
                int count = await read;
                // The first read may return only part of the request; for example, a count of 1
                // leaves 17 bytes for Receive to collect.
                Assert.Equal(request, reply.Take(count).Concat(Receive(tls, request.Length - count)));

                // CopyData sends the bytes of an HttpContent through the layer, and the server
                // echoes them back.
                Assert.True(tls.CopyData(new ByteArrayContent(new byte[] { 1, 2, 3 }), TimeSpan.FromSeconds(5)));
                Assert.Equal(new byte[] { 1, 2, 3 }, Receive(tls, 3));

                // close_notify ends the server's session as well.
                tls.Uninitialize();
                // The server's session task completes only after its ReceiveData returns 0; Ended
                // allows this 5 s.
                Assert.True(server.Ended());
            }
        }

        [Fact]
        public void AFailedHandshakeGivesTheHandlersErrorOrTheAlert()
        {
            // A wrong key: the handler turns the failure into the pipes' exception.
            using (var server = new EchoServer(Psk256, new AuthenticationMaterials(SecurityEndpointMode.endpoint_server, "radio", "key-of-the-radio")))
            {
                // The exception comes out of tls.Connect inside the helper, after
                // MkzSecurityExceptionHandler has converted the failure.
                var error = Assert.Throws<CommonCommunicationException>(() => Connect(server, TlsProtocolVersion.eTlsv1, Psk256,
                    new AuthenticationMaterials(SecurityEndpointMode.eClient, "radio", Hex("another-key"))));
                Assert.Equal((int)CommonCommunicationErrorCode.ConnectTransportSecurityLayerFailed, error.ErrorCode);
                Assert.True(server.Ended());
                // Session.Exception is the task's AggregateException, and its InnerException is
                // the server's own error.
                Assert.IsAssignableFrom<IOException>(server.Session.Exception.InnerException);
            }

            // No common cipher suite: a server with no handler fails with the alert's text, which
            // the P2P pipe looks for.
            using (var server = new EchoServer(Psk256, new AuthenticationMaterials(SecurityEndpointMode.endpoint_server, "radio", "key-of-the-radio")))
            {
                // The client offers only the PSK AES128 suite on TLS 1.2, while the server accepts
                // only the AES256 PSK suite.
                Assert.Throws<CommonCommunicationException>(() => Connect(server, TlsProtocolVersion.eTlsv1_2, (int)SecurityCipherMode.TLS_PSK_WITH_AES128_CBC_SHA,
                    new AuthenticationMaterials(SecurityEndpointMode.eClient, "radio", Hex("key-of-the-radio"))));
                Assert.True(server.Ended());
                // The server was given a null handler in Accept, so its error reaches the task
                // unconverted and carries the alert's name.
                Assert.Equal("handshake_failure(40)", server.Session.Exception.InnerException.Message);
            }
        }

        [Fact]
        public void CertificateHandshakeChecksTheServerAgainstThePublicKeyMaterial()
        {
            // A unique temporary folder keeps the generated files apart from other runs, and the
            // finally block deletes it recursively.
            string folder = Path.Combine(Path.GetTempPath(), "p007tls-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string pfx = Path.Combine(folder, "radio.pfx");
                string trusted = Path.Combine(folder, "radio.cer");
                string other = Path.Combine(folder, "other.cer");
                // radio.cer holds the same certificate whose key is in radio.pfx, while other.cer
                // is an unrelated self-signed certificate.
                File.WriteAllBytes(trusted, SelfSigned("radio", pfx, "pfx-password"));
                File.WriteAllBytes(other, SelfSigned("other", Path.Combine(folder, "other.pfx"), "x"));

                // The P2P pipe's certificate form on the server, the upgrade pipe's on the client.
                var serverCertificate = new AuthenticationMaterials(SecurityEndpointMode.endpoint_server, AuthenticationType.Certificate, pfx, "pfx-password");
                using (var server = new EchoServer(Rsa128, serverCertificate))
                {
                    ITransportLayerSecurity tls = Connect(server, TlsProtocolVersion.eTlsv1_2, Rsa128,
                        new AuthenticationMaterials(SecurityEndpointMode.eClient, AuthenticationType.Certificate, StreamType.TcpStream, null, trusted, null));
                    // This SendData overload takes no timeout and returns the number of bytes
                    // sent.
                    Assert.Equal(2, tls.SendData(new byte[] { 7, 8 }, 2));
                    Assert.Equal(new byte[] { 7, 8 }, Receive(tls, 2));
                    tls.Uninitialize();
                }

                using (var server = new EchoServer(Rsa128, serverCertificate))
                {
                    var error = Assert.Throws<CommonCommunicationException>(() => Connect(server, TlsProtocolVersion.eTlsv1_2, Rsa128,
                        new AuthenticationMaterials(SecurityEndpointMode.eClient, AuthenticationType.Certificate, StreamType.TcpStream, null, other, null)));
                    // Trusting other.cer makes the client reject the server's certificate. The
                    // inner exception must be a TlsFatalAlert, or the cast throws.
                    Assert.Equal(AlertDescription.bad_certificate, ((TlsFatalAlert)error.InnerException).AlertDescription);
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AstroHandlerOpensThePipeHandshakesOnTls12AndClosesThePipe()
        {
            // The client handler takes raw key bytes, which match the server's text key under the
            // identity "astro".
            byte[] key = Encoding.ASCII.GetBytes("key-of-the-radio");
            using (var server = new EchoServer(Psk256, new AuthenticationMaterials(SecurityEndpointMode.endpoint_server, "astro", "key-of-the-radio")))
            {
                // The pipe is left unopened because the handler's Connect opens it, as the next
                // assertion checks.
                var pipe = new SocketPipe(server.EndPoint);
                ITlsHandler handler = new TlsHandler(pipe, new BasicTlsPskIdentity("astro", key), new TlsConnectClientFactory());
                handler.Connect(5000);
                Assert.True(pipe.IsOpen);

                // Offset 1 and length 3 send {9, 8, 7}.
                handler.SendData(new byte[] { 0, 9, 8, 7 }, 1, 3);
                var reply = new byte[4];
                // The echo is written at offset 1, so reply[0] stays 0 and the array reads {0, 9,
                // 8, 7}.
                Assert.Equal(3, handler.ReceiveData(reply, 1, 5000, 3));
                Assert.Equal(new byte[] { 0, 9, 8, 7 }, reply);

                // Uninitialize on this handler also closes the pipe it was given.
                handler.Uninitialize();
                Assert.False(pipe.IsOpen);
            }
        }

        private static ITransportLayerSecurity Connect(EchoServer server, TlsProtocolVersion version, int cipherMode, AuthenticationMaterials materials)
        {
            var pipe = new SocketPipe(server.EndPoint);
            pipe.OpenPort(5000);
            ITransportLayerSecurity tls = TransportLayerSecurityFactory.Create(pipe);
            tls.SetProtocolVersion(version, false);
            tls.Initialize(new List<AuthenticationMaterials> { materials });
            // If the handshake fails, the throw happens here, so the helper returns only a
            // connected layer.
            tls.Connect(cipherMode, new MkzSecurityExceptionHandler());
            return tls;
        }

        /// <summary>
        /// Reads until count bytes have come or the peer closed.
        /// </summary>
        private static byte[] Receive(ITransportLayerSecurity tls, int count)
        {
            var received = new List<byte>();
            var buffer = new byte[64];
            // Starting at 1 makes the loop run at least once. The loop stops once count bytes are
            // in or a read returns 0, and it can return more than count if one read brings extra
            // bytes.
            int read = 1;
            while (received.Count < count && read > 0)
            {
                read = tls.ReceiveData(buffer, buffer.Length);
                received.AddRange(buffer.Take(read));
            }

            return received.ToArray();
        }

        private static string Hex(string text)
        {
            // BitConverter writes bytes as dash-separated uppercase hex, for example "ab" as
            // "61-62", and removing the dashes gives "6162".
            return BitConverter.ToString(Encoding.ASCII.GetBytes(text)).Replace("-", string.Empty);
        }

        /// <summary>
        /// Writes a self-signed RSA certificate with its key to a PKCS#12 file and returns the
        /// certificate's encoding.
        /// </summary>
        private static byte[] SelfSigned(string name, string pfx, string password)
        {
            var keyGenerator = new RsaKeyPairGenerator();
            // A fresh 1024-bit RSA key pair is made on each call.
            keyGenerator.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            AsymmetricCipherKeyPair keys = keyGenerator.GenerateKeyPair();
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.One);
            // The issuer is the same as the subject, which makes the certificate self-signed.
            generator.SetIssuerDN(new X509Name("CN=" + name));
            generator.SetSubjectDN(new X509Name("CN=" + name));
            // The validity runs from one day before to one day after now, so a small clock
            // difference does not invalidate it.
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(1));
            generator.SetPublicKey(keys.Public);
            // The certificate is signed with its own private key using SHA256WithRSA.
            X509Certificate certificate = generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", keys.Private));

            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            // The key is stored under the alias name, with a chain of that one certificate.
            store.SetKeyEntry(name, new AsymmetricKeyEntry(keys.Private), new[] { new X509CertificateEntry(certificate) });
            using (FileStream file = File.Create(pfx))
            {
                // The password here must match the one EchoServer is given for the same file.
                store.Save(file, password.ToCharArray(), new SecureRandom());
            }

            // Returns the DER encoding, which the caller writes out as the .cer file.
            return certificate.GetEncoded();
        }

        /// <summary>
        /// The layer as a server (as the P2P pipe sets it) on a loopback port, for one client:
        /// it echoes what comes until the client closes.
        /// </summary>
        private sealed class EchoServer : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system choose a port, and EndPoint reads it back after Start.
            /// </summary>
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

            public EchoServer(int cipherMode, AuthenticationMaterials materials)
            {
                listener.Start();
                // The session accepts exactly one client. Any exception from the handshake or the
                // echo faults this task, which the tests read through Session.Exception.
                Session = Task.Run(() =>
                {
                    using (TcpClient accepted = listener.AcceptTcpClient())
                    {
                        ITransportLayerSecurity tls = TransportLayerSecurityFactory.Create(new SocketPipe(accepted));
                        // Accepting TLS 1.0 through 1.2 lets one server serve both the TLS 1.0 and
                        // the TLS 1.2 clients.
                        tls.SetProtocolVersion(TlsProtocolVersion.TlsVersion1_0, TlsProtocolVersion.TlsVersion1_2, false, true);
                        tls.Initialize(new List<AuthenticationMaterials> { materials });
                        // A null handler leaves failures unconverted, which the no-common-suite
                        // case relies on.
                        tls.Accept(cipherMode, null);
                        var buffer = new byte[4096];
                        int read;
                        // Each chunk is echoed as it arrives until ReceiveData returns 0 when the
                        // client's session ends.
                        while ((read = tls.ReceiveData(buffer, buffer.Length)) > 0)
                        {
                            tls.SendData(buffer, read);
                        }

                        tls.Uninitialize();
                    }
                });
            }

            public IPEndPoint EndPoint => (IPEndPoint)listener.LocalEndpoint;

            public Task Session { get; }

            /// <summary>
            /// Whether the session ended within 5 s.
            /// </summary>
            public bool Ended() => SpinWait.SpinUntil(() => Session.IsCompleted, 5000);

            /// <summary>
            /// Only the listener is stopped; the session task is not awaited here.
            /// </summary>
            public void Dispose()
            {
                listener.Stop();
            }
        }
    }
}
