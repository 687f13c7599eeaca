namespace Pritatro.Common.Communication.Extensions
{
    using Pritatro.Common.Communication.CommonFile;
    using Pritatro.Common.Communication.Pba;

    /// <summary>
    /// Provides convenient methods for enhancing <see cref="PbaObject"/> object.
    /// </summary>
    public static class PbaExtension
    {
        /// <summary>
        /// Converts <see cref="PbaObject"/> to <see cref="byte[]"/>.
        /// </summary>
        /// <param name="pba">Codeplug object.</param>
        /// <returns>Serialized <see cref="PbaObject"/> in <see cref="byte[]"/>.</returns>
        public static byte[] ToCmpBytes(this PbaObject pba)
        {
            // The header is fixed at 0x10, a full codeplug and partition level, so the output is
            // always a full codeplug, never a delta.
            var commonFileHeader = new CodeplugCommFileHeader
            {
                HeaderVer = CommFileConstants.CommonFileVersion,
                FullDelta = FullDeltaCodeplug.Full,
                Level = InfoLevel.Partitions,
            };

            PartitionCommonFile cmpCommFile = new PartitionCommonFile(true);

            return cmpCommFile.Serialize(commonFileHeader, pba);
        }
    }
}
