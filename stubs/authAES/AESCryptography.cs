// Stand-in for the authAES library (outside code, not served by a registry): the AES encryption of
// the passwords a codeplug keeps. The vendor library hands the work to its native authAES.dll; here
// the framework's AES does it. The default key and the key appendix are placeholders.
using System;
using System.Security.Cryptography;
using System.Text;

namespace authAES
{
    /// <summary>
    /// Encrypts and decrypts passwords with AES-128 (CBC, zero IV, zero fill to whole blocks). The
    /// key is an 8-byte key completed to 16 bytes by a fixed appendix. Cipher text travels as a hex
    /// string.
    /// </summary>
    public static class AESCryptography
    {
        /// <summary>
        /// The default 8-byte key (a placeholder).
        /// </summary>
        public static readonly byte[] CIPHER_DEF_KEY = { 0x50, 0x4C, 0x41, 0x43, 0x45, 0x48, 0x4F, 0x4C };

        // Placeholder bytes that complete an 8-byte key to the 16 bytes of AES-128.
        private static readonly byte[] CipherKeyAppendix = { 0x44, 0x45, 0x52, 0x2D, 0x4B, 0x45, 0x59, 0x21 };

        private const int BlockLength = 16;

        // A PIN or password is at most 24 UTF-16 characters, three blocks.
        private const int PinBlocks = 3;
        private const int MaxPinLength = 24;

        /// <summary>
        /// Encrypts a PIN/password (UTF-16, three blocks) under an 8-byte key; 96 hex characters.
        /// </summary>
        public static string AESEncrypt(string plainPwd, byte[] cipherKey)
        {
            if (plainPwd == null || plainPwd.Length > MaxPinLength || cipherKey == null || cipherKey.Length != 8)
            {
                throw new CryptographicException("The password or the key does not fit.");
            }
            return HEXString(Transform(true, cipherKey, Encoding.Unicode.GetBytes(plainPwd), PinBlocks));
        }

        /// <summary>
        /// Decrypts the 96 hex characters of AESEncrypt under the same key.
        /// </summary>
        public static string AESDecrypt(string encryptedPwd, byte[] cipherKey)
        {
            if (encryptedPwd == null || encryptedPwd.Length != PinBlocks * BlockLength * 2 || cipherKey == null || cipherKey.Length != 8)
            {
                throw new CryptographicException("The cipher text or the key does not fit.");
            }
            return TrimAtZero(Encoding.Unicode.GetString(Transform(false, cipherKey, HexString2Bytes(encryptedPwd), PinBlocks)));
        }

        public static string AESEncryptWithDefKey(string plainPwd)
        {
            return AESEncrypt(plainPwd, CIPHER_DEF_KEY);
        }

        public static string AESDecryptWithDefKey(string encryptedPwd)
        {
            return AESDecrypt(encryptedPwd, CIPHER_DEF_KEY);
        }

        /// <summary>
        /// The Wi-Fi form: ASCII over four blocks under the default key.
        /// </summary>
        public static string AESEncryptWithDefKey_ForWiFiPassword(string plainPwd)
        {
            return AESEncrypt_Ex(plainPwd, CIPHER_DEF_KEY, 0, 4);
        }

        /// <summary>
        /// Encrypts text (encoding 0 ASCII, 1 UTF-16) over the given number of blocks; the hex string
        /// is blocks * 32 characters.
        /// </summary>
        public static string AESEncrypt_Ex(string plainPwd, byte[] cipherKey, int encoding, int blocks)
        {
            return HEXString(Transform(true, cipherKey, GetEncoding(encoding).GetBytes(plainPwd), blocks));
        }

        /// <summary>
        /// Decrypts AESEncrypt_Ex cipher text. A shortened cipher text (a field that keeps only the
        /// first bytes) is zero-filled; the blocks it holds whole still decrypt.
        /// </summary>
        public static string AESDecrypt_Ex(string encryptedPwd, byte[] cipherKey, int encoding, int blocks)
        {
            return TrimAtZero(GetEncoding(encoding).GetString(Transform(false, cipherKey, HexString2Bytes(encryptedPwd), blocks)));
        }

        /// <summary>
        /// Upper-case hex of the bytes, two characters a byte.
        /// </summary>
        public static string HEXString(byte[] bytes)
        {
            var text = new StringBuilder(bytes.Length * 2);
            foreach (byte value in bytes)
            {
                text.Append(value.ToString("X2"));
            }
            return text.ToString();
        }

        public static byte[] HexString2Bytes(string hexString)
        {
            byte[] bytes = new byte[hexString.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        private static Encoding GetEncoding(int encoding)
        {
            return encoding == 1 ? Encoding.Unicode : Encoding.ASCII;
        }

        /// <summary>
        /// The data zero-filled (or cut) to blocks * 16 bytes, encrypted or decrypted.
        /// </summary>
        private static byte[] Transform(bool encrypt, byte[] cipherKey, byte[] data, int blocks)
        {
            byte[] key = new byte[BlockLength];
            Array.Copy(cipherKey, key, Math.Min(cipherKey.Length, 8));
            Array.Copy(CipherKeyAppendix, 0, key, 8, 8);
            byte[] input = new byte[blocks * BlockLength];
            Array.Copy(data, input, Math.Min(data.Length, input.Length));

            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.None;
                aes.Key = key;
                aes.IV = new byte[BlockLength];
                using (ICryptoTransform transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                {
                    return transform.TransformFinalBlock(input, 0, input.Length);
                }
            }
        }

        /// <summary>
        /// The text up to its first zero character.
        /// </summary>
        private static string TrimAtZero(string text)
        {
            int end = text.IndexOf('\0');
            return end < 0 ? text : text.Substring(0, end);
        }
    }
}
