using System;
using System.IO;
using System.Security.Cryptography;

namespace Pritatro.Common.EncryptDecryptStreamHelper
{
    /// <summary>
    /// Reads and writes local files that the application keeps encrypted (packages, packs,
    /// manifests). An encrypted file starts with a marker and the IV, followed by the content
    /// encrypted with AES (CBC, PKCS7) under the application's key. A file without the marker is
    /// plain and is read as it is.
    /// </summary>
    public class EnDecryptStreamHelper
    {
        /// <summary>
        /// Marks a file encrypted by this helper
        /// </summary>
        private static readonly byte[] Marker = { 0x50, 0x52, 0x54, 0x45, 0x4E, 0x43, 0x30, 0x31 };

        /// <summary>
        /// The application's file key (a placeholder)
        /// </summary>
        private static readonly byte[] FileKey = new byte[32];

        private const int IvSize = 16;

        private static readonly EnDecryptStreamHelper instance = new EnDecryptStreamHelper();

        private EnDecryptStreamHelper()
        {
        }

        public static EnDecryptStreamHelper Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Opens a file as a stream of its plain content. For reading, an encrypted file is
        /// decrypted as it is read and a plain file is read as it is; for writing, the file is
        /// created and what is written is encrypted into it.
        /// </summary>
        public Stream CreateCryptoFlStream(string path, FileAccess access)
        {
            if (access == FileAccess.Read)
            {
                FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                try
                {
                    byte[] iv;
                    if (!ReadHeader(file, out iv))
                    {
                        file.Position = 0;
                        return file;
                    }
                    return new CryptoStream(file, CreateAes(iv).CreateDecryptor(), CryptoStreamMode.Read);
                }
                catch
                {
                    file.Dispose();
                    throw;
                }
            }

            FileStream target = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
            try
            {
                using (Aes aes = CreateAes(null))
                {
                    target.Write(Marker, 0, Marker.Length);
                    target.Write(aes.IV, 0, aes.IV.Length);
                    return new CryptoStream(target, aes.CreateEncryptor(), CryptoStreamMode.Write);
                }
            }
            catch
            {
                target.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Reads the rest of a stream into an array.
        /// </summary>
        public byte[] GetBytesFromStream(Stream stream)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        /// <summary>
        /// Whether the file exists and was encrypted by this helper.
        /// </summary>
        public bool IsEncryptedByMe(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return false;
            }
            using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                byte[] iv;
                return ReadHeader(file, out iv);
            }
        }

        /// <summary>
        /// Writes the plain content of an encrypted file to another file.
        /// </summary>
        public void DecryptFileToFile(string sourcePath, string targetPath)
        {
            using (Stream source = CreateCryptoFlStream(sourcePath, FileAccess.Read))
            using (FileStream target = new FileStream(targetPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                source.CopyTo(target);
            }
        }

        private static bool ReadHeader(Stream file, out byte[] iv)
        {
            iv = null;
            byte[] header = new byte[Marker.Length + IvSize];
            int read = 0;
            while (read < header.Length)
            {
                int count = file.Read(header, read, header.Length - read);
                if (count <= 0)
                {
                    return false;
                }
                read += count;
            }
            for (int i = 0; i < Marker.Length; i++)
            {
                if (header[i] != Marker[i])
                {
                    return false;
                }
            }
            iv = new byte[IvSize];
            Buffer.BlockCopy(header, Marker.Length, iv, 0, IvSize);
            return true;
        }

        /// <summary>
        /// AES under the file key; a null IV takes a new random one.
        /// </summary>
        private static Aes CreateAes(byte[] iv)
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = FileKey;
            if (iv != null)
            {
                aes.IV = iv;
            }
            else
            {
                aes.GenerateIV();
            }
            return aes;
        }
    }
}
