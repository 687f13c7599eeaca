/*
 * Supplies two fixed byte arrays, the ASCII bytes of two constant strings, which CryptAndZipUtilty
 * passes to every CryptAndZip call. Each getter encodes anew, so callers get a fresh array they
 * may change without affecting later reads.
 */
using System.Text;

namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// StrangeName class
    /// </summary>
    public static class StrangeName
    {
        #region Members

        const string DefStrOne = "PLACEHOLDER_KEY_24_BYTES";
        const string DefStrTwo = "IV_PLCHD";

        #endregion

        #region Interface

        public static byte[] DefOne
        {
            get
            {
                return Encoding.ASCII.GetBytes(StrangeName.DefStrOne);
            }
        }

        public static byte[] DefTwo
        {
            get
            {
                return Encoding.ASCII.GetBytes(StrangeName.DefStrTwo);
            }
        }

        #endregion
    }
}
