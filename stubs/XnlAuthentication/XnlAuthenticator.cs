// Stand-in for the XNL authentication library (outside code, not served by a registry): the keyed
// transform of the 8-byte XNL authentication challenge. The key is a placeholder.
using System;

namespace XnlAuthentication
{
    /// <summary>
    /// Encrypts an XNL authentication value with XTEA under a placeholder key, and checks that a
    /// peer answered a value with its encryption under the same key.
    /// </summary>
    public static class XnlAuthenticator
    {
        private const int ValueLength = 8;
        private const int Rounds = 32;
        private const uint Delta = 0x9E3779B9;

        // Placeholder key; a real deployment supplies its own.
        private static readonly uint[] Key = { 0x01234567, 0x89ABCDEF, 0xFEDCBA98, 0x76543210 };

        /// <summary>
        /// Returns the 8-byte value encrypted under the key.
        /// </summary>
        public static byte[] EncryptAuthKey(byte[] value)
        {
            if (value == null || value.Length != ValueLength)
            {
                throw new ArgumentException("The authentication value must be 8 bytes.", "value");
            }

            uint v0 = ReadWord(value, 0);
            uint v1 = ReadWord(value, 4);
            uint sum = 0;
            for (int i = 0; i < Rounds; i++)
            {
                v0 += (((v1 << 4) ^ (v1 >> 5)) + v1) ^ (sum + Key[sum & 3]);
                sum += Delta;
                v1 += (((v0 << 4) ^ (v0 >> 5)) + v0) ^ (sum + Key[(sum >> 11) & 3]);
            }

            byte[] result = new byte[ValueLength];
            WriteWord(result, 0, v0);
            WriteWord(result, 4, v1);
            return result;
        }

        /// <summary>
        /// True when reply is the encryption of sent under the key.
        /// </summary>
        public static bool ValidateEncryptedAuthKey(byte[] reply, byte[] sent)
        {
            if (reply == null || sent == null || reply.Length != ValueLength || sent.Length != ValueLength)
            {
                return false;
            }

            byte[] expected = EncryptAuthKey(sent);
            int difference = 0;
            for (int i = 0; i < ValueLength; i++)
            {
                difference |= expected[i] ^ reply[i];
            }
            return difference == 0;
        }

        private static uint ReadWord(byte[] bytes, int start)
        {
            return ((uint)bytes[start] << 24) | ((uint)bytes[start + 1] << 16) | ((uint)bytes[start + 2] << 8) | bytes[start + 3];
        }

        private static void WriteWord(byte[] bytes, int start, uint word)
        {
            bytes[start] = (byte)(word >> 24);
            bytes[start + 1] = (byte)(word >> 16);
            bytes[start + 2] = (byte)(word >> 8);
            bytes[start + 3] = (byte)word;
        }
    }
}
