/*
 * Builds the client side of a TLS 1.2-only PSK handshake. Create wraps the identity in a
 * TransportLayerTlsClient that offers the fixed suite list, with no fallback flag, no
 * encrypt-then-MAC extension and no certificate materials.
 */
using Org.BouncyCastle.Crypto.Tls;

namespace Pritatro.Common.Communication.TLS.TlsPskForAstro
{
    /// <summary>
    /// Makes the TLS 1.2 PSK client a handler connects with.
    /// </summary>
    public class TlsConnectClientFactory
    {
        /// <summary>
        /// PSK suites, with forward secrecy first.
        /// </summary>
        private static readonly int[] PskCipherSuites =
        {
            CipherSuite.TLS_ECDHE_PSK_WITH_AES_256_CBC_SHA384,
            CipherSuite.TLS_ECDHE_PSK_WITH_AES_128_CBC_SHA256,
            CipherSuite.TLS_DHE_PSK_WITH_AES_256_GCM_SHA384,
            CipherSuite.TLS_DHE_PSK_WITH_AES_128_GCM_SHA256,
            CipherSuite.TLS_PSK_WITH_AES_256_GCM_SHA384,
            CipherSuite.TLS_PSK_WITH_AES_128_GCM_SHA256,
            CipherSuite.TLS_PSK_WITH_AES_256_CBC_SHA384,
            CipherSuite.TLS_PSK_WITH_AES_128_CBC_SHA256,
            CipherSuite.TLS_PSK_WITH_AES_256_CBC_SHA,
            CipherSuite.TLS_PSK_WITH_AES_128_CBC_SHA
        };

        public virtual TlsClient Create(TlsPskIdentity identity)
        {
            // Minimum and offered version are both TLS 1.2, so a server that answers with an older
            // version fails the handshake.
            return new TransportLayerTlsClient(identity, PskCipherSuites, ProtocolVersion.TLSv12, ProtocolVersion.TLSv12, false, false, null);
        }
    }
}
