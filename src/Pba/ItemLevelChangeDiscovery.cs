using System;

namespace Pritatro.Common.Communication.Pba
{
    /// <summary>
    /// Change counter of one ISH item, as the radio reports it in an item level change discovery
    /// (.cmp body: 2-byte type, 2-byte ID, 4-byte counter, grouped by partition markers).
    /// </summary>
    [Serializable]
    public class ItemLevelChangeDiscovery
    {
        /// <summary>
        /// Partition the item belongs to
        /// </summary>
        public byte IshPartition { get; set; }

        /// <summary>
        /// ISH type
        /// </summary>
        public ushort IshType { get; set; }

        /// <summary>
        /// ISH ID
        /// </summary>
        public ushort IshID { get; set; }

        /// <summary>
        /// Change counter of the item
        /// </summary>
        public uint Counter { get; set; }
    }
}
