/*
 * Encrypts and decrypts short passwords by passing a 16-byte key and zero-padded fixed-size
 * buffers to native functions, returning ciphertext as uppercase hex that the matching decrypt
 * method parses back. Every public encrypt and decrypt method widens the caller's 8-byte key to 16
 * bytes with CIPHER_KEY_APPENDIX, so both directions need the same 8 bytes. The plain variants
 * carry UTF-16 text in 48 bytes. The _Ex variants take an encoding code and a block count, and the
 * WiFi wrappers choose ASCII with four blocks. Decrypted text is cut at its first NUL. Private
 * helpers run managed Rijndael with 128-bit blocks instead.
 */
using System;
using System.Text;
using System.Security.Principal;
using System.Security;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using System.IO;

namespace Pritatro.Common.Communication
{
    #region class AESCryptoUtil



    /// <summary>
    /// All members are static, and the key arrays below are shared by every call, so changing their
    /// elements changes the key every later call uses.
    /// </summary>
    internal class AESCryptoUtil
    {
        /// <summary>
        /// Default 8-byte key for the WithDefKey methods; its length matches the 8-byte check in
        /// AESEncrypt and AESDecrypt.
        /// </summary>
        public static readonly byte[] CIPHER_DEF_KEY = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        /// <summary>
        /// Fills bytes 8 to 15 of every 16-byte key built here, so changing it stops earlier
        /// ciphertext from decrypting.
        /// </summary>
        private static readonly byte[] CIPHER_KEY_APPENDIX = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        /// <summary>
        /// Fill value for the unused plaintext bytes; after decoding, these bytes turn into '\0'
        /// characters, which TrimEnd cuts off.
        /// </summary>
        private static readonly byte PADDING = 0x00;
        /// <summary>
        /// AES key size in bytes, which is also the block size that the plaintext and ciphertext
        /// buffer lengths are multiplied by.
        /// </summary>
        private static readonly byte AES_KEY_LENGTH = 16;

        /// <summary>
        /// Output decrypts only with AESDecryptWithDefKey, or with AESDecrypt given CIPHER_DEF_KEY.
        /// </summary>
        public static string AESEncryptWithDefKey(string plainPwd)
        {
            return AESEncrypt(plainPwd, CIPHER_DEF_KEY);
        }

        public static string AESDecryptWithDefKey(string encryptedPwd)
        {
            return AESDecrypt(encryptedPwd, CIPHER_DEF_KEY);
        }

        /// <summary>
        /// Example: "abc" encodes as 6 UTF-16 bytes followed by 42 padding bytes, and the 48
        /// encrypted bytes come back as 96 hex digits. A null argument throws from the Length
        /// checks.
        /// </summary>
        public static string AESEncrypt(string plainPwd, byte[] cipherKeyBytes)
        {
            // 24 UTF-16 code units are exactly 48 bytes, the whole buffer, so a longer password is
            // rejected before the copy loop could overrun it.
            if (plainPwd.Length > 24)
            {
                throw new EncryptionDecrytionFailedException();
            }
            if (cipherKeyBytes.Length != 8)
            {
                throw new EncryptionDecrytionFailedException();
            }
            bool bSucceed = false;
            string strEncryptedPwd = string.Empty;

            byte[] plainPwdBytes = Encoding.Unicode.GetBytes(plainPwd);
            byte[] cipherKeyBytes16Bytes = new byte[AES_KEY_LENGTH]; ;
            byte[] plainPwdBytes48Bytes = new byte[AES_KEY_LENGTH * 3];
            byte[] encryptedPwdBytes48Bytes = new byte[AES_KEY_LENGTH * 3];

            // Zero-fills the whole buffer first, so the bytes after the encoded text are all
            // PADDING.
            for (int i = 0; i < plainPwdBytes48Bytes.Length; ++i)
            {
                plainPwdBytes48Bytes[i] = PADDING;
            }

            for (int i = 0; i < plainPwdBytes.Length; ++i)
            {
                plainPwdBytes48Bytes[i] = plainPwdBytes[i];
            }

            for (int i = 0; i < cipherKeyBytes.Length; ++i)
            {
                cipherKeyBytes16Bytes[i] = cipherKeyBytes[i];
            }
            // Bytes 0-7 come from the caller's key and bytes 8-15 from CIPHER_KEY_APPENDIX, giving
            // the 16-byte key passed to the native call.
            Array.Copy(CIPHER_KEY_APPENDIX, 0, cipherKeyBytes16Bytes/*dest*/, 8, 8);


            // The native function writes into encryptedPwdBytes48Bytes in place; its bool result
            // is the only failure signal checked.
            bSucceed = NativeMethods.encrypt_function(cipherKeyBytes16Bytes/* key */,
              plainPwdBytes48Bytes/* plain password, padded with binary zero, with length of 48 bytes*/,
              encryptedPwdBytes48Bytes/* encrypted passwd */);

            if (!bSucceed)
            {
                throw new EncryptionDecrytionFailedException();
            }
            // Each byte becomes two uppercase hex digits, for example 0x0A becomes "0A", so 48
            // bytes give the 96-character string that AESDecrypt requires.
            foreach (byte encryptedPwdByte in encryptedPwdBytes48Bytes)
            {
                strEncryptedPwd += string.Format("{0:X2}", encryptedPwdByte);
            }

            return strEncryptedPwd;
        }

        /// <summary>
        /// Reverses AESEncrypt: 96 hex digits are parsed into 48 bytes, decrypted under the same
        /// widened key, decoded as UTF-16 into 24 chars, then cut at the first '\0'. A non-hex
        /// digit makes byte.Parse throw FormatException.
        /// </summary>
        public static string AESDecrypt(string encryptedPwd, byte[] cipherKeyBytes)
        {
            if (encryptedPwd.Length != 96)
            {
                throw new EncryptionDecrytionFailedException();
            }
            if (cipherKeyBytes.Length != 8)
            {
                throw new EncryptionDecrytionFailedException();
            }
            bool bSucceed = false;
            string strPlainTxt;
            byte[] cipherKeyBytes16Bytes = new byte[AES_KEY_LENGTH]; ;
            byte[] plainTxtBytes48Bytes = new byte[AES_KEY_LENGTH * 3];

            byte[] encryptedPwdBytes48Bytes = HexString2Bytes(encryptedPwd);

            for (int i = 0; i < cipherKeyBytes.Length; ++i)
            {
                cipherKeyBytes16Bytes[i] = cipherKeyBytes[i];
            }
            Array.Copy(CIPHER_KEY_APPENDIX, 0, cipherKeyBytes16Bytes/*dest*/, 8, 8);

            bSucceed = NativeMethods.decrypt_function(cipherKeyBytes16Bytes,
                encryptedPwdBytes48Bytes/* result from AESEncrypt */,
                plainTxtBytes48Bytes/* the byte array before encrypt */);
            if (!bSucceed)
            {
                throw new EncryptionDecrytionFailedException();
            }

            // Decodes all 48 bytes, padding included; the zero byte pairs become '\0' chars, which
            // TrimEnd removes, so a short password round-trips.
            strPlainTxt = Encoding.Unicode.GetString(plainTxtBytes48Bytes);
            return TrimEnd(strPlainTxt);
        }

        /// <summary>
        /// Encoding code 0 is ASCII, and 4 blocks make a 64-byte buffer, so up to 64 ASCII chars go
        /// in and 128 hex digits come out.
        /// </summary>
        public static string AESEncryptWithDefKey_ForWiFiPassword(string plainPwd)
        {
            return AESEncrypt_Ex(plainPwd, CIPHER_DEF_KEY, 0, 4);
        }

        /// <summary>
        /// Expects the 128-digit output of AESEncryptWithDefKey_ForWiFiPassword; the same encoding
        /// code and block count decode it.
        /// </summary>
        public static string AESDecryptWithDefKey_ForWiFiPassword(string encryptedPwd)
        {
            return AESDecrypt_Ex(encryptedPwd, CIPHER_DEF_KEY, 0, 4);
        }

        /// <summary>
        /// Works like AESEncrypt, but with a buffer of 16 * block_num bytes, a caller-chosen
        /// encoding (0 ASCII, 1 UTF-16) and no length checks, so the encoded text must fit the
        /// buffer. Only the first 8 key bytes matter, because bytes 8-15 are overwritten by the
        /// appendix. Example: block_num 2 with ASCII gives a 32-byte buffer, up to 32 chars in, and
        /// 64 hex digits out.
        /// </summary>
        public static string AESEncrypt_Ex(string plainPwd, byte[] cipherKeyBytes, int encoding, int block_num)
        {
            bool bSucceed = false;
            string strEncryptedPwd = string.Empty;

            byte[] plainPwdBytes = null;
            if (0 == encoding)
            {
                // ASCII maps each char to one byte; chars outside ASCII become '?' and do not
                // round-trip.
                plainPwdBytes = Encoding.ASCII.GetBytes(plainPwd);
            }
            else if (1 == encoding)
            {
                plainPwdBytes = Encoding.Unicode.GetBytes(plainPwd);
            }
            byte[] cipherKeyBytes16Bytes = new byte[AES_KEY_LENGTH]; ;
            byte[] plainPwdBytes48Bytes = new byte[AES_KEY_LENGTH * block_num];
            byte[] encryptedPwdBytes48Bytes = new byte[AES_KEY_LENGTH * block_num];

            for (int i = 0; i < plainPwdBytes48Bytes.Length; ++i)
            {
                plainPwdBytes48Bytes[i] = PADDING;
            }

            for (int i = 0; i < plainPwdBytes.Length; ++i)
            {
                plainPwdBytes48Bytes[i] = plainPwdBytes[i];
            }

            for (int i = 0; i < cipherKeyBytes.Length; ++i)
            {
                cipherKeyBytes16Bytes[i] = cipherKeyBytes[i];
            }
            Array.Copy(CIPHER_KEY_APPENDIX, 0, cipherKeyBytes16Bytes/*dest*/, 8, 8);

            bSucceed = NativeMethods.encrypt_function_ex(cipherKeyBytes16Bytes/* key */,
              plainPwdBytes48Bytes/* plain password, padded with binary zero, with length of 48 bytes*/,
              encryptedPwdBytes48Bytes/* encrypted passwd */,
              block_num);

            if (!bSucceed)
            {
                throw new EncryptionDecrytionFailedException();
            }
            foreach (byte encryptedPwdByte in encryptedPwdBytes48Bytes)
            {
                strEncryptedPwd += string.Format("{0:X2}", encryptedPwdByte);
            }

            return strEncryptedPwd;
        }

        /// <summary>
        /// Mirror of AESEncrypt_Ex. encryptedPwd should be the 32 * block_num hex digits it
        /// produced, and encoding and block_num must match the encrypting call. An encoding other
        /// than 0 or 1 leaves strPlainTxt empty, so the result is an empty string.
        /// </summary>
        public static string AESDecrypt_Ex(string encryptedPwd, byte[] cipherKeyBytes, int encoding, int block_num)
        {
            bool bSucceed = false;
            string strPlainTxt = string.Empty;
            byte[] cipherKeyBytes16Bytes = new byte[AES_KEY_LENGTH]; ;
            byte[] plainTxtBytes48Bytes = new byte[AES_KEY_LENGTH * block_num];

            byte[] encryptedPwdBytes48Bytes = HexString2Bytes(encryptedPwd);

            for (int i = 0; i < cipherKeyBytes.Length; ++i)
            {
                cipherKeyBytes16Bytes[i] = cipherKeyBytes[i];
            }
            Array.Copy(CIPHER_KEY_APPENDIX, 0, cipherKeyBytes16Bytes/*dest*/, 8, 8);

            bSucceed = NativeMethods.decrypt_function_ex(cipherKeyBytes16Bytes,
                encryptedPwdBytes48Bytes/* result from AESEncrypt */,
                plainTxtBytes48Bytes/* the byte array before encrypt */,
                block_num);
            if (!bSucceed)
            {
                throw new EncryptionDecrytionFailedException();
            }

            // ASCII turns each zero padding byte into a '\0', while UTF-16 needs a zero byte pair;
            // either way TrimEnd cuts at the first one.
            if (0 == encoding)
            {
                strPlainTxt = Encoding.ASCII.GetString(plainTxtBytes48Bytes);
            }
            else if (1 == encoding)
            {
                strPlainTxt = Encoding.Unicode.GetString(plainTxtBytes48Bytes);
            }
            return TrimEnd(strPlainTxt);
        }

        /// <summary>
        /// Formats each nibble separately, high nibble first, so byte 0x3A gives "3" then "A",
        /// making "3A". The result matches the {0:X2} output above and HexString2Bytes reads it
        /// back; an empty array gives an empty string.
        /// </summary>
        public static string HEXString(byte[] bytes)
        {
            string resultStr = string.Empty;

            foreach (byte aByte in bytes)
            {
                string byte4 = string.Format("{0:X}", ((aByte & 0XF0) >> 4));
                string byte0 = string.Format("{0:X}", (aByte & 0X0F));
                resultStr += byte4 + byte0;
            }

            return resultStr;
        }



        /// <summary>
        /// Reads two characters per step into byte i/2, so "0AFF" gives {0x0A, 0xFF}. Both upper-
        /// and lowercase digits parse, and a non-hex pair throws FormatException.
        /// </summary>
        public static byte[] HexString2Bytes(string hexString)
        {
            byte[] resultBytes = new byte[hexString.Length / 2];

            for (int i = 0; i < hexString.Length; i++, i++)
            {
                resultBytes[i / 2] = byte.Parse(hexString.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
            }

            return resultBytes;
        }

        /// <summary>
        /// Turns each byte b into the pair {0, b}, which big-endian UTF-16 reads as the char with
        /// code b; for example, 0x41 becomes 00 41, read as 'A'.
        /// </summary>
        private static byte[] ASCII2BigEndianUnicodeBytes(byte[] asiiBytes)
        {
            byte[] bigEndianByteArray = new byte[asiiBytes.Length * 2];

            for (int i = 0; i < asiiBytes.Length; ++i)
            {
                bigEndianByteArray[i * 2] = 0;
                bigEndianByteArray[i * 2 + 1] = asiiBytes[i];
            }

            return bigEndianByteArray;
        }



        /// <summary>
        /// Inverse of ASCII2BigEndianUnicodeBytes: it keeps the second (low) byte of each pair and
        /// drops the first, so chars above U+00FF lose their high byte.
        /// </summary>
        private static byte[] BigEndianUnicode2ASCIIBytes(byte[] bigEndianUnicodeBytes)
        {
            byte[] asiiBytes = new byte[bigEndianUnicodeBytes.Length / 2];

            for (int i = 0; i < bigEndianUnicodeBytes.Length; ++i, ++i)
            {
                asiiBytes[i / 2] = bigEndianUnicodeBytes[i + 1];
            }

            return asiiBytes;
        }

        /// <summary>
        /// Cuts at the first '\0': "ab\0\0" gives "ab", a leading '\0' gives "", and a string with
        /// no '\0' comes back unchanged. Any text after an embedded NUL is lost.
        /// </summary>
        private static string TrimEnd(string strPassedIn)
        {
            int endPosition = strPassedIn.IndexOf('\0');

            if (endPosition == 0)
            {
                strPassedIn = "";
            }
            else if (endPosition > 0)
            {
                strPassedIn = strPassedIn.Substring(0, endPosition);
            }

            return strPassedIn;
        }

        #region not in use
        /// <summary>
        /// Encrypts the ASCII bytes with managed Rijndael under DefKey and DefIV, then carries each
        /// cipher byte as one char, so the string has as many chars as the ciphertext has bytes.
        /// </summary>
        private static string EncryptWithDefaultKey(string plainText)
        {
            byte[] plain_Bytes = (new ASCIIEncoding()).GetBytes(plainText);

            byte[] encBytes_ASCII_STYLE = Encrypt(plain_Bytes, DefKey, DefIV);

            byte[] encBytes_UNICODE_STYLE = ASCII2BigEndianUnicodeBytes(encBytes_ASCII_STYLE);

            return new System.Text.UnicodeEncoding(true/* code Endianness*/, false/* with byte order mark*/).GetString(encBytes_UNICODE_STYLE);
        }

        /// <summary>
        /// cipherText must come from EncryptWithDefaultKey, since each char is read back as exactly
        /// one byte.
        /// </summary>
        private static string DecryptWithDefaultKey(string cipherText)
        {
            byte[] cipherBytes_UNICODE_STYLE = ((new UnicodeEncoding(true, false))).GetBytes(cipherText);

            byte[] cipherBytes_ASCII_STYLE = BigEndianUnicode2ASCIIBytes(cipherBytes_UNICODE_STYLE);
            byte[] Plain_Bytes = Decrypt(cipherBytes_ASCII_STYLE, DefKey, DefIV);

            return (new ASCIIEncoding()).GetString(Plain_Bytes);
        }

        /// <summary>
        /// Uses the ASCII bytes of key, which must be 16, 24 or 32 bytes long or setting rijAlg.Key
        /// throws; the IV is still DefIV.
        /// </summary>
        private static string Encrypt(string plainText, string key)
        {
            byte[] plain_Bytes = (new ASCIIEncoding()).GetBytes(plainText);

            byte[] encBytes_ASCII_STYLE = Encrypt(plain_Bytes, (new ASCIIEncoding()).GetBytes(key), DefIV);

            byte[] encBytes_UNICODE_STYLE = ASCII2BigEndianUnicodeBytes(encBytes_ASCII_STYLE);

            return new System.Text.UnicodeEncoding(true, false).GetString(encBytes_UNICODE_STYLE);
        }

        /// <summary>
        /// Needs the same key string as Encrypt; a different key usually fails padding removal and
        /// throws.
        /// </summary>
        private static string Decrypt(string cipherText, string key)
        {
            byte[] cipherBytes_UNICODE_STYLE = ((new UnicodeEncoding(true, false))).GetBytes(cipherText);

            byte[] cipherBytes_ASCII_STYLE = BigEndianUnicode2ASCIIBytes(cipherBytes_UNICODE_STYLE);
            byte[] Plain_Bytes = Decrypt(cipherBytes_ASCII_STYLE, (new ASCIIEncoding()).GetBytes(key), DefIV);

            return (new ASCIIEncoding()).GetString(Plain_Bytes);
        }
        #endregion not in use

        /// <summary>
        /// IV shared by every managed Rijndael call here; the default CBC mode needs the same IV to
        /// decrypt.
        /// </summary>
        private static byte[] DefIV = { 0XFF, 0XFF, 0XFF, 0XFF, 0XFF, 0XFF, 0XFF, 0XFF, 0XFF, 0XFF, 0XFF, 0XFF, 0XFF, 0XFF, 0XFF, 0XFF };
        private static byte[] DefKey = { 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00 };

        /// <summary>
        /// RijndaelManaged with 128-bit blocks is AES, run in its default CBC mode with PKCS7
        /// padding, so the output is the input rounded up to the next multiple of 16: 5 bytes give
        /// 16, and 16 bytes give 32.
        /// </summary>
        private static byte[] Encrypt(byte[] plain_Bytes, byte[] Key, byte[] IV)
        {
            byte[] encrypted;

            // Create an RijndaelManaged object
            // with the specified key and IV.
            System.Security.Cryptography.RijndaelManaged rijAlg = null;
            System.Security.Cryptography.ICryptoTransform encryptor = null;
            try
            {
                rijAlg = new System.Security.Cryptography.RijndaelManaged();
                rijAlg.KeySize = 128;
                rijAlg.BlockSize = 128;
                rijAlg.Key = Key;
                rijAlg.IV = IV;

                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);
                    // Create the streams used for encryption.
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor,
                    System.Security.Cryptography.CryptoStreamMode.Write))
                    {
                        csEncrypt.Write(plain_Bytes, 0, plain_Bytes.Length);
                        // Writes the padded final block; without it, ToArray would miss the last
                        // block.
                        csEncrypt.FlushFinalBlock();

                        encrypted = msEncrypt.ToArray();
                    }
                }
                
                // Nulled after disposing so the finally block skips it on success; on an
                // exception, the finally block does the cleanup.
                rijAlg.Dispose();
                rijAlg = null;
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                if (rijAlg != null)
                {
                    rijAlg.Dispose();
                    rijAlg.Clear();
                }
            }

            // Return the encrypted bytes from the memory stream.
            return encrypted;

        }

        /// <summary>
        /// Reverses Encrypt with the same key and IV. A wrong key or damaged data usually fails
        /// padding removal and throws CryptographicException, which reaches the caller unchanged.
        /// </summary>
        private static byte[] Decrypt(byte[] Cipher_Text, byte[] Key, byte[] IV)
        {
       
            // Declare the streams used
            // to decrypt to an in memory
            // array of bytes.
            System.Security.Cryptography.RijndaelManaged rijAlg = null;
            System.Security.Cryptography.ICryptoTransform decryptor = null;
            System.Security.Cryptography.CryptoStream csDecrypt = null;

            byte[] plain_Bytes;
            try
            {
                // Create an RijndaelManaged object
                // with the specified key and IV.

                rijAlg = new System.Security.Cryptography.RijndaelManaged();
                rijAlg.KeySize = 128;
                rijAlg.BlockSize = 128;
                rijAlg.Key = Key;
                rijAlg.IV = IV;

                // Create a decrytor to perform the stream transform.
                //ICryptoTransform will be using a 128-bit key with a 128-bit initialization vector, 
                //and AES is used by setting the properties as shown in the code. 
                using (MemoryStream msDecrypt = new MemoryStream())
                {
                    decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);
                    csDecrypt = new CryptoStream(msDecrypt, decryptor, System.Security.Cryptography.CryptoStreamMode.Write);

                    csDecrypt.Write(Cipher_Text, 0, Cipher_Text.Length);
                    // Close flushes the final block and strips the padding before the bytes are
                    // read; MemoryStream.ToArray still works after the stream has been closed.
                    csDecrypt.Close();

                    plain_Bytes = msDecrypt.ToArray();
                }
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                if (rijAlg != null)
                {
                    rijAlg.Dispose();
                    rijAlg.Clear();
                }
            }

            // Return the decrypted bytes from the memory stream.
            return plain_Bytes;
        }
    }
    #endregion class AESCryptoUtil
}
