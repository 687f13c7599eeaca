using System;

namespace Pritatro.Common.Communication.Extensions
{
    /// <summary>
    /// Represents the StringExtensions class which contains extensions methods for String in the CPS
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Converts the specified string to BCH format.
        /// </summary>
        /// <param name="input">The string.</param>
        /// <returns>Converted string</returns>
        public static byte[] ToBch(this string input)
        {
            // Each output byte takes two hex digits, so odd lengths are rejected. A null string
            // throws NullReferenceException here.
            if (input.Length % 2 != 0)
            {
                throw new ArgumentException("Converted string must have even length.");
            }
            var bytes = new byte[input.Length / 2];
            for (var i = 0; i < input.Length; i += 2)
            {
                // Parsed as base 16, for example "0A1F" gives {0x0A, 0x1F}. Any non-hex pair
                // throws FormatException.
                bytes[i / 2] = Convert.ToByte(input.Substring(i, 2), 16);
            }
            return bytes;
        }
    }
}
