namespace Pritatro.Common.Communication.Extensions
{
    using System;
    using System.Text;

    /// <summary>
    /// Provides convenient methods for <see cref="string"/> conversion.
    /// </summary>
    public static class StringExtension
    {
        /// <summary>
        /// Converts <see cref="string"/> to Base64 <see cref="string"/>.
        /// </summary>
        /// <param name="stringToEncode"><see cref="string"/> to convert.</param>
        /// <returns><see cref="string"/> encoded in Base64.</returns>
        public static string ToEncodedBase64(this string stringToEncode)
        {
            // The text is UTF-8 encoded before Base64, so non-ASCII characters take several bytes.
            // For example, "AB" becomes "QUI=". A null input throws from GetBytes.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(stringToEncode));
        }
    }
}
