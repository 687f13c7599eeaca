namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// ISH partition numbers, compared with IshHeader.PartitionNumber after a cast to byte.
    /// </summary>
    public enum IshPartition : byte
    {
        /// <summary>
        /// The codeplug (application) partition, 0x80; the sequence managers also name it
        /// CodeplugPartitionNumber / ApplicationPartitionNumber (128).
        /// </summary>
        LogicalPart = 0x80,

        /// <summary>
        /// The radio's own (tuning) data, read on top of the codeplug and never overwritten from
        /// the PBA.
        /// </summary>
        PhysicalPart = 0x82,
    }
}
