using System;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.Pba
{
    /// <summary>
    /// One partition of a codeplug (PackedRadioData.DataPartitions) with the ISH items stored in it.
    /// </summary>
    [Serializable]
    public class DataPartition
    {
        /// <summary>
        /// Partition number, as in IshHeader.PartitionNumber and XcmpFlashPartition
        /// </summary>
        public ushort PartitionID { get; set; }

        /// <summary>
        /// ISH items of the partition
        /// </summary>
        internal IshItemCollection Items { get; private set; }

        /// <summary>
        /// Constructor of an empty partition
        /// </summary>
        public DataPartition()
        {
            Items = new IshItemCollection();
        }
    }
}
