namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// Codeplug region codes a PCR unit reports (one byte).
    /// </summary>
    public static class CPRegion
    {
        /// <summary>
        /// The region of a unit carrying the Antarctica (placeholder) codeplug, which the tools
        /// refuse to program.
        /// </summary>
        public const byte ANTARCTICA = 0x0F;
    }
}
