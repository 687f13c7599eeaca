namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// One section of a Tetra radio's hardware configuration: its type byte (0 holds the hardware
    /// id), the value bytes as read and the value as a decimal string.
    /// </summary>
    public class HwConfigSection
    {
        public byte SectionType { get; set; }

        /// <summary>
        /// The value bytes, most significant first; null when the value came from the older
        /// hardware id command.
        /// </summary>
        public byte[] RawData { get; set; }

        /// <summary>
        /// The value as an unsigned decimal number.
        /// </summary>
        public string Value { get; set; }
    }
}
