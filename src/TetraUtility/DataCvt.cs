using System;
using System.Globalization;

namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// Data conversions between hex text and bytes.
    /// </summary>
    public static class DataCvt
    {
        /// <summary>
        /// Parses hex text two digits a byte ("03A0" gives {0x03, 0xA0}). Returns false, with an
        /// empty array, when the text has an odd length or a character that is not a hex digit.
        /// </summary>
        public static bool ConvertHexStringToByteArray(string hex, out byte[] bytes)
        {
            bytes = new byte[0];
            if (hex == null || hex.Length % 2 != 0)
            {
                return false;
            }
            byte[] result = new byte[hex.Length / 2];
            for (int i = 0; i < result.Length; i++)
            {
                if (!byte.TryParse(hex.Substring(i * 2, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out result[i]))
                {
                    return false;
                }
            }
            bytes = result;
            return true;
        }
    }
}
