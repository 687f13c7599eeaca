namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// Class representing a Radio Security 
    /// </summary>
    class RadioSecurity
    {
        /// <summary>
        /// Constructor of a Radio Security 
        /// </summary>
        private RadioSecurity() { }

        /// <summary>
        /// Encrypt Radio Key
        /// </summary>
        /// <param name="radioKey">the buffer of Radio Key</param>
        /// <returns>the buffer of encrypted Radio Key</returns>
        public static byte[] EncryptRadioKey(byte[] radioKey)
        {
            //create byte array of crypted text
            int i;              // index for secure Radio Key
            int j;              // loop variable for Scanning Code
            int bit10;          // encryption/ decryption bit
            int keyLength = 32; // length of the key

            byte[] cText = new byte[keyLength];

            byte data = 0;

            // loop for calculating encryption
            uint LFSR = 0x51E88D21;
            // Exactly 32 bytes of radioKey are read, so a shorter buffer throws
            // IndexOutOfRangeException.
            for (i = 0; i < keyLength; i++)
            {
                data = radioKey[i];

                for (j = 7; j > 0; j--)
                {
                    // Each feedback bit mixes bit 9 of the register with a bit of the key byte
                    // mirrored from the other end. Output byte i therefore also depends on byte 31
                    // - i.
                    bit10 = (int)(((LFSR >> 9) & 1) ^ ((radioKey[keyLength - i - 1] >> j) & 1));
                    // The shift drops the top bit of the 32-bit register at every step.
                    LFSR = (LFSR << 1) + (uint)bit10;
                    data ^= (byte)(bit10 << j);
                }

                cText[i] = data;
            }
            return cText;
        }

    }
}
