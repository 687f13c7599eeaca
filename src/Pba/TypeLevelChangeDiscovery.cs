using System;

namespace Pritatro.Common.Communication.Pba
{
    /// <summary>
    /// Change counter of one ISH type, as the radio reports it in a type level change discovery
    /// (.cmp body: 2-byte type, 4-byte counter, grouped by partition markers).
    /// </summary>
    [Serializable]
    public class TypeLevelChangeDiscovery
    {
        /// <summary>
        /// Partition the type belongs to
        /// </summary>
        public byte IshPartition { get; set; }

        /// <summary>
        /// ISH type
        /// </summary>
        public ushort IshType { get; set; }

        /// <summary>
        /// Change counter of the type
        /// </summary>
        public uint Counter { get; set; }
    }
}
