namespace Pritatro.Common.Communication
{
    /// <summary>
    /// This class serves to encrypt a radio key for storing in the console software, or for sending to radio security
    /// </summary>
    internal class RadioSecurity
    {
        private RadioSecurity()
        {
        }
        /// <summary>
        /// This method Encrypts the key into a non-readable format
        /// </summary>
        /// <param name="radioKey"> This is the key that needs to be encrypted</param>
        /// <returns>Returns the encrypted radio key</returns>
        public static byte[] EncryptRadioKey(byte[] radioKey)
        {
            int i;
            int j;
            // The length is fixed, not taken from radioKey. Fewer than 32 bytes throws
            // IndexOutOfRangeException, and bytes past index 31 are ignored.
            int keyLength = 32;
            byte[] encryptedKey = new byte[keyLength];
            byte temp = 0;

            // The seed is fixed, so the same key always gives the same output.
            uint shiftRegister = 2260377433u;
            for (i = 0; i < keyLength; ++i)
            {
                temp = radioKey[i];
                // j stops at 1, so bit 0 of each byte is copied unchanged.
                for (j = 7; j > 0; --j)
                {
                    int feedback = ((int)(shiftRegister >> 9) & 1) ^ ((radioKey[keyLength - i - 1] >> j) & 1);
                    shiftRegister = (shiftRegister << 1) + ((uint)feedback);
                    temp ^= (byte)(feedback << j);
                }
                encryptedKey[i] = temp;
            }
            return encryptedKey;
        }
    }
}
