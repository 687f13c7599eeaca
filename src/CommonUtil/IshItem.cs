using System;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The content of one ISH item: its size in bytes and its data. Data may be longer than
    /// ItemSize while the item is being read in chunks; only the first ItemSize bytes count.
    /// </summary>
    [Serializable]
    public class IshItem
    {
        /// <summary>
        /// Size of the item in bytes
        /// </summary>
        public int ItemSize { get; set; }

        /// <summary>
        /// Item data
        /// </summary>
        public byte[] Data { get; set; }
    }
}
