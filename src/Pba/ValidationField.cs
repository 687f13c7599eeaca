using System;

namespace Pritatro.Common.Communication.Pba
{
    /// <summary>
    /// One field of an ISH item that a codeplug image expects in the radio: the item (partition,
    /// type, ID), the field's bit offset and length in it, and the expected content, starting at
    /// the byte that holds the field's first bit. A failing check throws ErrorCodeToThrow and
    /// ErrorIdToThrow when they are set.
    /// </summary>
    [Serializable]
    public class ValidationField
    {
        public byte PartitionID { get; set; }

        public ushort BlockType { get; set; }

        public ushort BlockID { get; set; }

        /// <summary>
        /// Offset of the field's first bit in the item, counted from the most significant bit of
        /// the first byte
        /// </summary>
        public uint OffsetInBits { get; set; }

        public uint LengthInBits { get; set; }

        /// <summary>
        /// Expected bytes, from the byte that holds the field's first bit
        /// </summary>
        public byte[] Content { get; set; }

        /// <summary>
        /// An item shorter than the field is padded with zeros before the compare
        /// </summary>
        public bool AutoFill { get; set; }

        /// <summary>
        /// A missing item or field is only logged as a warning
        /// </summary>
        public bool BypassMissing { get; set; }

        public int ErrorCodeToThrow { get; set; }

        public string ErrorIdToThrow { get; set; }
    }
}
