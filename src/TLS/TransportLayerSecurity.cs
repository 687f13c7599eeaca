/*
 * Wraps a communication pipe in a TLS session, as client or server, using BouncyCastle's blocking
 * protocol classes. Callers set versions with SetProtocolVersion and PSK and certificate materials
 * with Initialize, then call Connect or Accept with a bitmask of SecurityCipherMode values. Those
 * settings are read when the handshake runs, so they must be set first. A successful handshake
 * stores the protocol, and every send, receive and copy uses its stream until Uninitialize clears
 * it; before a handshake and after Uninitialize they throw NotOpen. The timed overloads run the
 * blocking call on a task and report whether it finished in time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using CommonCommunicationError;
using GeneralError;
using Org.BouncyCastle.Crypto.Tls;
using Org.BouncyCastle.Security;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.Security;

namespace Pritatro.Common.Communication.TLS
{
    /// <summary>
    /// TLS 1.0 to 1.2 over a communication pipe, as client or server, with PSKs and certificates.
    /// Without SetProtocolVersion it takes TLS 1.0 to 1.2.
    /// </summary>
    internal sealed class TransportLayerSecurity : ITransportLayerSecurity
    {
        /// <summary>
        /// The cipher suite of each SecurityCipherMode value; a mode may hold several.
        /// </summary>
        private static readonly KeyValuePair<SecurityCipherMode, int>[] CipherSuites =
        {
            new KeyValuePair<SecurityCipherMode, int>(SecurityCipherMode.TLS_PSK_WITH_AES256_CBC_SHA, CipherSuite.TLS_PSK_WITH_AES_256_CBC_SHA),
            new KeyValuePair<SecurityCipherMode, int>(SecurityCipherMode.TLS_PSK_WITH_AES128_CBC_SHA, CipherSuite.TLS_PSK_WITH_AES_128_CBC_SHA),
            new KeyValuePair<SecurityCipherMode, int>(SecurityCipherMode.SEC_MODE_PSK_NULL_SHA, CipherSuite.TLS_PSK_WITH_NULL_SHA),
            new KeyValuePair<SecurityCipherMode, int>(SecurityCipherMode.SEC_MODE_CER_AES256_CBC_SHA, CipherSuite.TLS_RSA_WITH_AES_256_CBC_SHA),
            new KeyValuePair<SecurityCipherMode, int>(SecurityCipherMode.TLS_RSA_WITH_AES128_CBC_SHA, CipherSuite.TLS_RSA_WITH_AES_128_CBC_SHA),
            new KeyValuePair<SecurityCipherMode, int>(SecurityCipherMode.TLS_RSA_WITH_EAP_AES128_CBC_SHA, CipherSuite.TLS_RSA_PSK_WITH_AES_128_CBC_SHA)
        };

        private readonly ICommunicationPipe pipe;
        private ProtocolVersion minimumVersion = ProtocolVersion.TLSv10;
        private ProtocolVersion maximumVersion = ProtocolVersion.TLSv12;
        private bool fallback;
        private bool encryptThenMac;
        /// <summary>
        /// Kept non-null: Initialize turns a null list into an empty one, so Certificate() and
        /// PskMaterials always get a list.
        /// </summary>
        private List<AuthenticationMaterials> materials = new List<AuthenticationMaterials>();
        private TlsProtocol protocol;

        public TransportLayerSecurity(ICommunicationPipe pipe)
        {
            this.pipe = pipe;
        }

        public void SetProtocolVersion(TlsProtocolVersion version, bool fallback)
        {
            // One version is used as both minimum and maximum, pinning the session to it, and
            // encrypt-then-MAC stays off; e.g. TlsVersion1_2 allows only TLS 1.2.
            SetProtocolVersion(version, version, fallback, false);
        }

        public void SetProtocolVersion(TlsProtocolVersion minVersion, TlsProtocolVersion maxVersion, bool fallback, bool encryptThenMac)
        {
            minimumVersion = ToProtocolVersion(minVersion);
            maximumVersion = ToProtocolVersion(maxVersion);
            this.fallback = fallback;
            this.encryptThenMac = encryptThenMac;
        }

        public void Initialize(List<AuthenticationMaterials> materials)
        {
            this.materials = materials ?? new List<AuthenticationMaterials>();
        }

        public void Connect(int cipherMode, SecurityExceptionHandler handler)
        {
            Handshake(handler, () =>
            {
                // Each handshake gets a fresh pipe stream and random source. Materials, versions
                // and flags are read here, so settings changed later affect only the next
                // handshake.
                var client = new TlsClientProtocol(new CommunicationPipeStream(pipe), new SecureRandom());
                // The client offers only the suites matched by cipherMode, takes its PSK from the
                // materials, and gets the first certificate material, or null.
                client.Connect(new TransportLayerTlsClient(new PskMaterials(materials), CipherSuitesOf(cipherMode), minimumVersion, maximumVersion,
                    fallback, encryptThenMac, Certificate()));
                return client;
            });
        }

        public void Accept(int cipherMode, SecurityExceptionHandler handler)
        {
            Handshake(handler, () =>
            {
                var server = new TlsServerProtocol(new CommunicationPipeStream(pipe), new SecureRandom());
                // The server takes no fallback flag; it gets the same materials, suites, version
                // range and encrypt-then-MAC setting as a client would.
                server.Accept(new TransportLayerTlsServer(new PskMaterials(materials), CipherSuitesOf(cipherMode), minimumVersion, maximumVersion,
                    encryptThenMac, Certificate()));
                return server;
            });
        }

        public int SendData(byte[] buffer, int length)
        {
            // Returns length as given, because Write either sends all of it or throws.
            Stream().Write(buffer, 0, length);
            return length;
        }

        public int ReceiveData(byte[] buffer, int length)
        {
            // Reads at most length bytes into the start of the buffer; the count returned may be
            // lower.
            return Stream().Read(buffer, 0, length);
        }

        public bool SendData(byte[] buffer, int length, TimeSpan timeout, CancellationToken cancellationToken)
        {
            // On timeout this returns false while the task keeps running. The token only stops a
            // task that has not started yet.
            return Wait(Task.Run(() => SendData(buffer, length), cancellationToken), timeout);
        }

        public Task<int> ReceiveData(byte[] buffer, int length, TimeSpan timeout, CancellationToken cancellationToken, out bool completed)
        {
            // The task is returned even when completed is false, so the caller can still collect
            // the count once it finishes.
            Task<int> read = Task.Run(() => ReceiveData(buffer, length), cancellationToken);
            completed = Wait(read, timeout);
            return read;
        }

        public bool CopyData(HttpContent content, TimeSpan timeout)
        {
            // The content is written straight into the TLS stream, so the call throws NotOpen
            // before the copy starts when there is no session.
            return Wait(content.CopyToAsync(Stream()), timeout);
        }

        public void Uninitialize()
        {
            // protocol is cleared before Close so later calls throw NotOpen even if Close throws;
            // this method makes no call to the pipe itself.
            TlsProtocol closing = protocol;
            protocol = null;
            if (closing != null)
            {
                closing.Close();
            }
        }

        private void Handshake(SecurityExceptionHandler handler, Func<TlsProtocol> handshake)
        {
            try
            {
                // protocol is assigned only when the handshake returns without throwing.
                protocol = handshake();
            }
            catch (Exception ex) when (handler != null)
            {
                // With a handler, any failure is logged and rethrown as the handler's mapped
                // exception. With a null handler the filter does not match, and the original
                // exception propagates unchanged.
                throw handler.Handle(ex);
            }
        }

        private Stream Stream()
        {
            if (protocol == null)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.NotOpen);
            }

            return protocol.Stream;
        }

        /// <summary>
        /// The first certificate among the materials, null when there is none.
        /// </summary>
        private CertificateMaterials Certificate()
        {
            // Only materials of type Certificate count; when there are two, the second is ignored.
            List<AuthenticationMaterials> certificates = materials.Where(m => m.CERTTYPE == AuthenType.Certificate).ToList();
            return certificates.Count > 0 ? new CertificateMaterials(certificates[0]) : null;
        }

        private static int[] CipherSuitesOf(int cipherMode)
        {
            // A mode matches when any of its bits is set in cipherMode, and the suites keep table
            // order, not mask order, so the table decides preference.
            int[] suites = CipherSuites.Where(suite => (cipherMode & (int)suite.Key) != 0).Select(suite => suite.Value).ToArray();
            if (suites.Length == 0)
            {
                // A mask that matches no mode, such as 0, fails here before anything is sent.
                throw new GeneralException(GeneralErrorCode.ValueOutOfRange);
            }

            return suites;
        }

        private static ProtocolVersion ToProtocolVersion(TlsProtocolVersion version)
        {
            // Splits the wire value into its major and minor bytes: eTlsv1_2 = 0x0303 gives 3 and
            // 3, which ProtocolVersion.Get maps to TLS 1.2.
            return ProtocolVersion.Get((int)version >> 8, (int)version & 0xFF);
        }

        /// <summary>
        /// Waits for the task; a failure in it is thrown as it is, not wrapped.
        /// </summary>
        private static bool Wait(Task task, TimeSpan timeout)
        {
            try
            {
                // Returns false on timeout without cancelling the task.
                return task.Wait(timeout);
            }
            catch (AggregateException ex)
            {
                // Rethrows the first inner exception with its original stack trace. The throw
                // after it is never reached but lets the catch block end in a throw.
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }
}
