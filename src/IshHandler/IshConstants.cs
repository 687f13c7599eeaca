namespace Pritatro.Common.Communication.IshHandler
{
    public static class IshConstants
    {
        /// <summary>
        /// Equals uint.MaxValue (2^32 − 1 bytes, just under 4 GiB), the largest size a uint can
        /// hold.
        /// </summary>
        internal const uint MaxFileSize = 4294967295; // max file size for NAND or FFS

        #region File Extensions
        /// <summary>
        /// Extension for common file type (actually files with cmp extension contains more than one files
        /// </summary>
        public const string CommonFileExtension = ".cmp";
        #endregion
    }
}
