/*
 * Configures a BouncyCastle PSK client for one handshake and serves as its own TlsAuthentication.
 * The overrides hand the library the stored version range, cipher suites and fallback flag, and
 * add the encrypt-then-MAC extension when asked. The client switches to plain RSA key exchange
 * when the server picks an RSA suite. Certificate materials, when given, check the server's
 * certificate and supply the RSA signing credentials sent on a certificate request.
 */
using System.Collections;
using System.Linq;
using Org.BouncyCastle.Crypto.Tls;

namespace Pritatro.Common.Communication.TLS
{
    /// <summary>
    /// The client side of a handshake: the given cipher suites and versions, a PSK from the
    /// identity, RSA key exchange as well as the PSK ones, and the certificate materials (if any)
    /// to check the server's certificate and to answer a certificate request.
    /// </summary>
    internal sealed class TransportLayerTlsClient : PskTlsClient, TlsAuthentication
    {
        private readonly int[] cipherSuites;
        private readonly ProtocolVersion minimumVersion;
        private readonly ProtocolVersion maximumVersion;
        private readonly bool fallback;
        private readonly bool encryptThenMac;
        private readonly CertificateMaterials certificate;

        public TransportLayerTlsClient(TlsPskIdentity pskIdentity, int[] cipherSuites, ProtocolVersion minimumVersion, ProtocolVersion maximumVersion,
            bool fallback, bool encryptThenMac, CertificateMaterials certificate)
            : base(pskIdentity)
        {
            this.cipherSuites = cipherSuites;
            this.minimumVersion = minimumVersion;
            this.maximumVersion = maximumVersion;
            this.fallback = fallback;
            this.encryptThenMac = encryptThenMac;
            this.certificate = certificate;
        }

        public override ProtocolVersion MinimumVersion
        {
            get { return minimumVersion; }
        }

        /// <summary>
        /// The maximum is what the ClientHello proposes; the server may answer lower, down to
        /// MinimumVersion.
        /// </summary>
        public override ProtocolVersion ClientVersion
        {
            get { return maximumVersion; }
        }

        public override bool IsFallback
        {
            get { return fallback; }
        }

        public override int[] GetCipherSuites()
        {
            return cipherSuites;
        }

        public override IDictionary GetClientExtensions()
        {
            IDictionary extensions = base.GetClientExtensions();
            if (encryptThenMac)
            {
                // The base may return null, so the dictionary is created before the extension is
                // added.
                extensions = TlsExtensionsUtilities.EnsureExtensionsInitialised(extensions);
                TlsExtensionsUtilities.AddEncryptThenMacExtension(extensions);
            }

            return extensions;
        }

        public override TlsKeyExchange GetKeyExchange()
        {
            // The library sets mSelectedCipherSuite from the ServerHello before it asks for the
            // key exchange. E.g. TLS_RSA_WITH_AES_128_CBC_SHA takes this branch, while
            // TLS_RSA_PSK_WITH_AES_128_CBC_SHA is RSA_PSK and stays with the PSK base.
            if (TlsUtilities.GetKeyExchangeAlgorithm(mSelectedCipherSuite) == KeyExchangeAlgorithm.RSA)
            {
                return new TlsRsaKeyExchange(mSupportedSignatureAlgorithms);
            }

            return base.GetKeyExchange();
        }

        public override TlsAuthentication GetAuthentication()
        {
            return this;
        }

        public void NotifyServerCertificate(Certificate serverCertificate)
        {
            // Without certificate materials, the server's certificate goes unexamined here.
            if (certificate != null)
            {
                certificate.Verify(serverCertificate);
            }
        }

        public TlsCredentials GetClientCredentials(CertificateRequest certificateRequest)
        {
            // Returning null makes the library send an empty certificate, which leaves it to the
            // server whether to go on.
            if (certificate == null || certificate.Chain == null)
            {
                return null;
            }

            // From TLS 1.2 the server lists the signatures it takes: sign with RSA under one of them.
            SignatureAndHashAlgorithm algorithm = null;
            // Before TLS 1.2 the request has no list and algorithm stays null. A 1.2 list without
            // any RSA entry gives no credentials.
            if (certificateRequest.SupportedSignatureAlgorithms != null)
            {
                algorithm = certificateRequest.SupportedSignatureAlgorithms.Cast<SignatureAndHashAlgorithm>()
                    .FirstOrDefault(a => a.Signature == SignatureAlgorithm.rsa);
                if (algorithm == null)
                {
                    return null;
                }
            }

            return new DefaultTlsSignerCredentials(mContext, certificate.Chain, certificate.PrivateKey, algorithm);
        }
    }
}
