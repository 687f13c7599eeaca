/*
 * Configures a BouncyCastle PSK server for one handshake. It hands the library the stored suites,
 * version range and encrypt-then-MAC permission, and it looks up PSKs through the given identity
 * manager. When the chosen suite uses plain RSA key exchange, both the credentials and the key
 * exchange switch to RSA with the certificate materials. Other suites stay with the base class.
 */
using Org.BouncyCastle.Crypto.Tls;

namespace Pritatro.Common.Communication.TLS
{
    /// <summary>
    /// The server side of a handshake: the given cipher suites and versions, the PSKs of the
    /// materials, and the certificate materials for RSA key exchange (alone or with a PSK).
    /// </summary>
    internal sealed class TransportLayerTlsServer : PskTlsServer
    {
        private readonly int[] cipherSuites;
        private readonly ProtocolVersion minimumVersion;
        private readonly ProtocolVersion maximumVersion;
        private readonly bool encryptThenMac;
        private readonly CertificateMaterials certificate;

        public TransportLayerTlsServer(TlsPskIdentityManager psks, int[] cipherSuites, ProtocolVersion minimumVersion, ProtocolVersion maximumVersion,
            bool encryptThenMac, CertificateMaterials certificate)
            : base(psks)
        {
            this.cipherSuites = cipherSuites;
            this.minimumVersion = minimumVersion;
            this.maximumVersion = maximumVersion;
            this.encryptThenMac = encryptThenMac;
            this.certificate = certificate;
        }

        protected override ProtocolVersion MinimumVersion
        {
            get { return minimumVersion; }
        }

        protected override ProtocolVersion MaximumVersion
        {
            get { return maximumVersion; }
        }

        protected override bool AllowEncryptThenMac
        {
            get { return encryptThenMac; }
        }

        protected override int[] GetCipherSuites()
        {
            return cipherSuites;
        }

        public override TlsCredentials GetCredentials()
        {
            // GetCredentials and GetKeyExchange test the same selected suite, so they switch to
            // RSA together.
            if (TlsUtilities.GetKeyExchangeAlgorithm(mSelectedCipherSuite) == KeyExchangeAlgorithm.RSA)
            {
                return GetRsaEncryptionCredentials();
            }

            return base.GetCredentials();
        }

        public override TlsKeyExchange GetKeyExchange()
        {
            if (TlsUtilities.GetKeyExchangeAlgorithm(mSelectedCipherSuite) == KeyExchangeAlgorithm.RSA)
            {
                return new TlsRsaKeyExchange(mSupportedSignatureAlgorithms);
            }

            return base.GetKeyExchange();
        }

        protected override TlsEncryptionCredentials GetRsaEncryptionCredentials()
        {
            // If an RSA suite is selected without a certificate chain, the handshake ends with an
            // internal_error alert. The base class also asks here for RSA_PSK suites.
            if (certificate == null || certificate.Chain == null)
            {
                throw new TlsFatalAlert(AlertDescription.internal_error);
            }

            return new DefaultTlsEncryptionCredentials(mContext, certificate.Chain, certificate.PrivateKey);
        }
    }
}
