namespace Pritatro.Common.Communication.Extensions
{
    using Pritatro.Common.Communication.CommonFile;
    using Pritatro.Common.Communication.Pba;

    /// <summary>
    /// Provides convenient methods for byte arrays conversion.
    /// </summary>
    public static class ByteExtension
    {
        /// <summary>
        /// Converts <see cref="byte[]"/> to <see cref="PbaObject"/>.
        /// </summary>
        /// <param name="cmp">Byte array to convert.</param>
        /// <param name="codeplugVersion">Codeplug version to assign.</param>
        /// <returns><see cref="PbaObject"/> codeplug object.</returns>
        public static PbaObject ToPbaObject(this byte[] cmp, string codeplugVersion)
        {
            // The PartitionCommonFile is built with the same true flag that ToCmpBytes uses, so
            // both conversion directions share one file layout.
            var cmpCommFile = new PartitionCommonFile(true);

            var cp = cmpCommFile.Deserialize(cmp);
            // The version from the deserialized data is overwritten with the caller's value, so
            // the codeplug carries the version the caller supplies.
            cp.CodeplugData.CPVersion = codeplugVersion;

            return cp;
        }
    }
}
