using System;
using System.Globalization;
using System.Text;
using Pritatro.Common.CustomException;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// Small shared helpers: argument checks, hex text and codeplug version rules.
    /// </summary>
    public static class UtilityMethods
    {
        /// <summary>
        /// Throws a CommonException with the given code when the parameter is null.
        /// </summary>
        public static void CheckIfParameterIsNull(object parameter, int errorCode)
        {
            if (parameter == null)
            {
                throw new CommonException(errorCode);
            }
        }

        /// <summary>
        /// Two uppercase hex digits per byte of data[start .. start + length). With withSpace the
        /// bytes are separated by one space ("0A FF"), otherwise they are joined ("0AFF").
        /// </summary>
        public static string ToHexString(byte[] data, int start, int length, bool withSpace)
        {
            StringBuilder builder = new StringBuilder(length * 3);
            for (int i = start; i < start + length; i++)
            {
                if (withSpace && i > start)
                {
                    builder.Append(' ');
                }
                builder.Append(data[i].ToString("X2", CultureInfo.InvariantCulture));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Parses hex text two digits a byte, so "0A1B" gives {0x0A, 0x1B}.
        /// </summary>
        public static byte[] HexString2ByteArray(string hex)
        {
            byte[] result = new byte[hex.Length / 2];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            return result;
        }

        /// <summary>
        /// The codeplug releases that stored their tuning files in the wrong folder lie strictly
        /// between the two good releases "0904" and "1000" (the versions the correct folder holds).
        /// Only the first four digits count, so both "090500" and "0905" match.
        /// </summary>
        public static bool CheckIfParadiseTuningPathFixupVersions(string version)
        {
            int release;
            if (string.IsNullOrEmpty(version) || version.Length < 4
                || !int.TryParse(version.Substring(0, 4), NumberStyles.None, CultureInfo.InvariantCulture, out release))
            {
                return false;
            }
            return release > 904 && release < 1000;
        }
    }
}
