using System;
using System.IO;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Tls;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
using Pritatro.Common.Communication.Security;

namespace Pritatro.Common.Communication.TLS
{
    /// <summary>
    /// A certificate material read for a handshake: the chain and private key of the PKCS#12 file
    /// CERT_FILE names, opened with CERT_PSWD, and the certificate PUBLIC_KEY gives (a file, or
    /// the certificate itself in PEM or DER) which the peer's certificate must be or be signed by.
    /// With no PUBLIC_KEY the peer's certificate is taken as it comes.
    /// </summary>
    internal sealed class CertificateMaterials
    {
        private readonly X509Certificate trusted;

        public CertificateMaterials(AuthenticationMaterials materials)
        {
            string file = Text(materials.CERT_FILE);
            if (file.Length > 0)
            {
                using (FileStream stream = File.OpenRead(file))
                {
                    var store = new Pkcs12Store(stream, Text(materials.CERT_PSWD).ToCharArray());
                    string alias = store.Aliases.Cast<string>().First(store.IsKeyEntry);
                    PrivateKey = store.GetKey(alias).Key;
                    Chain = new Certificate(store.GetCertificateChain(alias).Select(entry => entry.Certificate.CertificateStructure).ToArray());
                }
            }

            string publicKey = Text(materials.PUBLIC_KEY);
            if (publicKey.Length > 0)
            {
                byte[] encoded = File.Exists(publicKey) ? File.ReadAllBytes(publicKey) : Encoding.ASCII.GetBytes(publicKey);
                trusted = new X509CertificateParser().ReadCertificate(encoded);
                if (trusted == null)
                {
                    throw new InvalidDataException("The public key material holds no certificate.");
                }
            }
        }

        /// <summary>
        /// Own chain, null without a certificate file.
        /// </summary>
        public Certificate Chain { get; }

        public AsymmetricKeyParameter PrivateKey { get; }

        /// <summary>
        /// Fails the handshake with bad_certificate when the peer's certificate is not the trusted
        /// one or signed by it.
        /// </summary>
        public void Verify(Certificate peer)
        {
            if (trusted == null)
            {
                return;
            }

            if (peer == null || peer.IsEmpty)
            {
                throw new TlsFatalAlert(AlertDescription.bad_certificate);
            }

            var leaf = new X509Certificate(peer.GetCertificateAt(0));
            try
            {
                if (!leaf.Equals(trusted))
                {
                    leaf.Verify(trusted.GetPublicKey());
                }

                leaf.CheckValidity();
            }
            catch (Exception ex)
            {
                throw new TlsFatalAlert(AlertDescription.bad_certificate, ex);
            }
        }

        private static string Text(byte[] bytes)
        {
            return bytes == null ? string.Empty : Encoding.ASCII.GetString(bytes);
        }
    }
}
