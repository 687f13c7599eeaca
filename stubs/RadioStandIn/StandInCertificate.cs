// Part of the radio stand-in (a plain stand-in for the radio device, which cannot be had here).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using BcX509Certificate = Org.BouncyCastle.X509.X509Certificate;
using X509V3CertificateGenerator = Org.BouncyCastle.X509.X509V3CertificateGenerator;

namespace RadioStandIn
{
    /// <summary>
    /// The TLS certificate a unit's HTTPS side presents: self-signed, for the stand-in's address only
    /// (not a CA), made the same every time from a placeholder seed, as a unit's factory certificate
    /// is. The PC trusts it as it trusts its units' certificates: <see cref="Trust"/> puts it in the
    /// current user's Mono trust store (where the TLS layer on Mono looks, by subject hash) or, on
    /// other runtimes, in the user's root store.
    /// </summary>
    public static class StandInCertificate
    {
        private const string Organisation = "Radio stand-in";
        private const string Seed = "PLACEHOLDER-STANDIN-UNIT-KEY";

        private static readonly object create = new object();
        private static X509Certificate2 certificate;
        private static string certificateAddress;

        /// <summary>
        /// The certificate, with its private key, for the address (an IP address).
        /// </summary>
        public static X509Certificate2 For(string address)
        {
            lock (create)
            {
                if (certificate == null || certificateAddress != address)
                {
                    certificate = Create(address);
                    certificateAddress = address;
                }
                return certificate;
            }
        }

        /// <summary>
        /// Makes the PC trust the certificate; what is already there is left as it is.
        /// </summary>
        public static void Trust(X509Certificate2 cert)
        {
            if (Type.GetType("Mono.Runtime") == null)
            {
                var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                store.Add(new X509Certificate2(cert.RawData));
                store.Close();
                return;
            }
            string trust = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "new-certs", "Trust");
            Directory.CreateDirectory(trust);
            string pem = "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(cert.RawData, Base64FormattingOptions.InsertLineBreaks).Replace("\r\n", "\n")
                + "\n-----END CERTIFICATE-----\n";
            string file = Path.Combine(trust, SubjectHash(cert) + ".0");
            if (!File.Exists(file) || File.ReadAllText(file) != pem)
            {
                File.WriteAllText(file, pem);
            }
        }

        private static X509Certificate2 Create(string address)
        {
            SecureRandom random = SecureRandom.GetInstance("SHA1PRNG", false);
            random.SetSeed(Encoding.ASCII.GetBytes(Seed + address));
            var keys = new RsaKeyPairGenerator();
            keys.Init(new KeyGenerationParameters(random, 2048));
            AsymmetricCipherKeyPair pair = keys.GenerateKeyPair();

            X509Name name = Name(address);
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.One);
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            generator.SetNotBefore(new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            generator.SetNotAfter(new DateTime(2049, 12, 31, 0, 0, 0, DateTimeKind.Utc));
            generator.SetPublicKey(pair.Public);
            generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(false));
            generator.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(new GeneralName(GeneralName.IPAddress, address)));
            BcX509Certificate bcCertificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", pair.Private, random));

            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("unit", new AsymmetricKeyEntry(pair.Private), new[] { new X509CertificateEntry(bcCertificate) });
            using (var pfx = new MemoryStream())
            {
                store.Save(pfx, Seed.ToCharArray(), random);
                return new X509Certificate2(pfx.ToArray(), Seed, X509KeyStorageFlags.Exportable);
            }
        }

        /// <summary>
        /// The unit's name: its address as the common name (which the TLS layer on Mono checks the
        /// host against) and the stand-in as the organisation.
        /// </summary>
        private static X509Name Name(string address)
        {
            return new X509Name(new[] { X509Name.CN, X509Name.O }, new[] { address, Organisation });
        }

        /// <summary>
        /// OpenSSL's hash of the subject name, which names a certificate in a hashed trust directory:
        /// the first four bytes (little-endian) of the SHA-1 of the name's canonical encoding, the
        /// encoded attribute sets in order, each value a lower-case UTF8String.
        /// </summary>
        private static string SubjectHash(X509Certificate2 cert)
        {
            X509Name name = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(cert).SubjectDN;
            var canonical = new MemoryStream();
            for (int i = 0; i < name.GetOidList().Count; i++)
            {
                var attribute = new DerSequence((DerObjectIdentifier)name.GetOidList()[i], new DerUtf8String(((string)name.GetValueList()[i]).ToLowerInvariant()));
                byte[] set = new DerSet(attribute).GetDerEncoded();
                canonical.Write(set, 0, set.Length);
            }
            using (SHA1 sha1 = SHA1.Create())
            {
                byte[] digest = sha1.ComputeHash(canonical.ToArray());
                return BitConverter.ToUInt32(digest, 0).ToString("x8");
            }
        }
    }
}
