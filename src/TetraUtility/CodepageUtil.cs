/*
 * Maps code page numbers to Encoding objects, with 9999 served by TetraRussianEncoding, and tests
 * whether characters fit printable Windows-1252.
 */
using System;
using System.Text;

namespace Pritatro.Common.Communication.TetraUtility
{
    public static class CodepageUtil
    {
		#region Members
        private static Encoding _russianEncoding = null;
		#endregion

        #region Interface
        public static Encoding GetEncoding(int codepage)
        {
            if (codepage == 9999)
            {
                if (_russianEncoding == null)
                {
                    // Created on first request and reused by later calls.
                    _russianEncoding = new TetraRussianEncoding();
                }
                return _russianEncoding;
            }
            return Encoding.GetEncoding(codepage);
        }

        public static bool IsLatin1Char(char c)
        {
            byte[] buffer = GetEncoding(1252).GetBytes(c.ToString());
            if (buffer.Length != 1)
            {
				// A char whose encoding is not exactly one byte throws instead of returning false.
				throw new CCustomException("Invalid char: " + c.ToString());
            }

            if (GetEncoding(1252).GetString(buffer) != new String(c, 1))
            {
                return false;
            }

            // Rejects the byte ranges 0x00-0x1F and 0x7F-0x9F, so 'A' (0x41) passes while tab
            // (0x09) and '€' (0x80 in Windows-1252) fail.
            if ((buffer[0] >= 0x7f && buffer[0] <= 0x9f) || (buffer[0] >= 0x00 && buffer[0] <= 0x1f))
            {
                return false;
            }

            return true;
        }

        public static bool IsLatin1String(string s)
        {
            // Null or empty strings count as Latin-1.
            if (String.IsNullOrEmpty(s))
            {
                return true;
            }
            foreach (char c in s.ToCharArray())
            {
                if (!CodepageUtil.IsLatin1Char(c))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion
    }
}
