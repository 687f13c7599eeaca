namespace Pritatro.Common.Communication.RUDP.Helper
{
    /// <summary>
    /// Bit helpers for the header and payload flag bytes.
    /// </summary>
    internal static class RUDPUtility
    {
        /// <summary>
        /// Sets the bits of mask in flag when value is true, and clears them otherwise.
        /// </summary>
        public static void CombindFlag(ref byte flag, bool value, byte mask)
        {
            if (value)
            {
                flag |= mask;
            }
            else
            {
                flag &= (byte)~mask;
            }
        }
    }
}
