using System;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.Pba;
using GeneralError;
using Compression;
namespace Pritatro.Common.Communication.CommonFile
{
    /// <summary>
    /// Little-endian readers for file fields, independent of host byte order.
    /// </summary>
    internal class Utilities
    {
        /// <summary>
        /// Construct
        /// </summary>
        private Utilities()
        { }
        #region Functions for Type change conversion
        /// <summary>
        /// Convert 2 bytes to Unit16
        /// <param name="data">array that hold bytes</param>
        /// <param name="startIndex">start Index</param>
        /// <returns>converted ushort</returns>
        /// </summary>
        public static ushort ToUInt16(byte[] data, int startIndex)
        {
            // Throws when fewer than two bytes remain; e.g. bytes 34 12 give 0x1234.
            if (startIndex + 2 > data.Length)
            {
                throw new GeneralException(GeneralErrorCode.StaticConstructorFailed);
            }
            return (ushort)(data[startIndex + 1] << 8 |
                data[startIndex]);
        }
        /// <summary>
        /// Convert 4 bytes to UInt32
        /// <param name="data">array that hold bytes</param>
        /// <param name="startIndex">start Index</param>
        /// <returns>converted uint</returns>
        /// </summary>
        public static uint ToUInt32(byte[] data, int startIndex)
        {
            // Throws when fewer than four bytes remain; e.g. bytes 78 56 34 12 give 0x12345678.
            if (startIndex + 4 > data.Length)
            {
                throw new GeneralException(GeneralErrorCode.StaticConstructorFailed);
            }  
            return ((uint) data[startIndex + 3] << 24) |
                ((uint) data[startIndex + 2] << 16) |
                ((uint) data[startIndex + 1] << 8) | data[startIndex];
        }
        #endregion
    }
}
