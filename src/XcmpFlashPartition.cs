namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Flash partitions of an Astro radio that a codeplug's data partitions may name besides the
    /// device partitions (AstroPartition).
    /// </summary>
    public enum XcmpFlashPartition : ushort
    {
        /// <summary>
        /// Scratch RAM: working data the radio keeps, never written back from a codeplug.
        /// </summary>
        FpScratchRam1 = 0x00F1,
    }
}
