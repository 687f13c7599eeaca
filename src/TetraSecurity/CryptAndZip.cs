using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace Pritatro.Common.Communication.TetraSecurity
{
    /// <summary>
    /// The "compressed and mixed" form of the Tetra data files (configuration tables, the model
    /// table, user options, encrypted S19 files): the content deflated, then encrypted with
    /// TripleDES in CBC mode under the 24-byte key and 8-byte IV the caller gives (StrangeName's).
    /// Reading reverses the two steps.
    /// </summary>
    public static class CryptAndZip
    {
        /// <summary>
        /// The marker an encrypted S19 file starts with, ahead of the mixed content; a plain S19
        /// file starts with 'S'.
        /// </summary>
        public static byte[] S19EncryptionHeader
        {
            get { return Encoding.ASCII.GetBytes("#S19MIX#"); }
        }

        /// <summary>
        /// Replaces the content of sourceFile by its mixed form, written to destFile (which may be
        /// the same file).
        /// </summary>
        public static void CompressMixFile(string sourceFile, string destFile, bool compress, byte[] key, byte[] iv)
        {
            byte[] output = null;
            CompressMixFile(File.ReadAllBytes(sourceFile), ref output, compress, key, iv);
            File.WriteAllBytes(destFile, output);
        }

        /// <summary>
        /// Deflates input (when compress is set) and encrypts it into output.
        /// </summary>
        public static void CompressMixFile(byte[] input, ref byte[] output, bool compress, byte[] key, byte[] iv)
        {
            byte[] plain = input;
            if (compress)
            {
                using (MemoryStream packed = new MemoryStream())
                {
                    using (DeflateStream deflate = new DeflateStream(packed, CompressionMode.Compress))
                    {
                        deflate.Write(input, 0, input.Length);
                    }
                    plain = packed.ToArray();
                }
            }
            using (TripleDES cipher = CreateCipher(key, iv))
            using (ICryptoTransform encryptor = cipher.CreateEncryptor())
            {
                output = encryptor.TransformFinalBlock(plain, 0, plain.Length);
            }
        }

        /// <summary>
        /// Decrypts input and inflates it (when compress is set) into output. Content that was not
        /// mixed under this key fails with a CryptographicException or an InvalidDataException.
        /// </summary>
        public static void UnmixDecompressFile(byte[] input, ref byte[] output, bool compress, byte[] key, byte[] iv)
        {
            byte[] plain;
            using (TripleDES cipher = CreateCipher(key, iv))
            using (ICryptoTransform decryptor = cipher.CreateDecryptor())
            {
                plain = decryptor.TransformFinalBlock(input, 0, input.Length);
            }
            if (!compress)
            {
                output = plain;
                return;
            }
            using (DeflateStream inflate = new DeflateStream(new MemoryStream(plain), CompressionMode.Decompress))
            using (MemoryStream unpacked = new MemoryStream())
            {
                inflate.CopyTo(unpacked);
                output = unpacked.ToArray();
            }
        }

        private static TripleDES CreateCipher(byte[] key, byte[] iv)
        {
            TripleDES cipher = TripleDES.Create();
            cipher.Mode = CipherMode.CBC;
            cipher.Padding = PaddingMode.PKCS7;
            cipher.Key = key;
            cipher.IV = iv;
            return cipher;
        }
    }
}
