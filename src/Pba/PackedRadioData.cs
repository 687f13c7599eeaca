using System;
using System.Collections.Generic;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.Pba
{
    /// <summary>
    /// The codeplug of a PBA: its ISH items grouped by data partition (items of partition 0 belong
    /// to no data partition, as the .cmp file gives them no partition marker), the Tetra codeplug
    /// blocks, the change counters of a change discovery, the codeplug version and the archive
    /// session it was read in.
    /// </summary>
    [Serializable]
    public class PackedRadioData
    {
        private IshItemCollection m_UnpartitionedItems = new IshItemCollection();

        /// <summary>
        /// Codeplug version
        /// </summary>
        public string CPVersion { get; set; }

        /// <summary>
        /// ID of the archive session the codeplug was read or written in
        /// </summary>
        public ushort ArchiveSessionID { get; set; }

        /// <summary>
        /// The data partitions holding the ISH items, ordered by partition ID. Removing a
        /// partition removes its items from the codeplug.
        /// </summary>
        public List<DataPartition> DataPartitions { get; private set; }

        /// <summary>
        /// Type change counters of a type level change discovery
        /// </summary>
        public List<TypeLevelChangeDiscovery> TypeCounters { get; private set; }

        /// <summary>
        /// Item change counters of an item level change discovery
        /// </summary>
        public List<ItemLevelChangeDiscovery> IDCounters { get; private set; }

        /// <summary>
        /// Tetra codeplug as (block ID, block data) pairs
        /// </summary>
        internal List<KeyValuePair<ushort, byte[]>> FbiBlocks { get; set; }

        /// <summary>
        /// Constructor of an empty codeplug
        /// </summary>
        public PackedRadioData()
        {
            DataPartitions = new List<DataPartition>();
            TypeCounters = new List<TypeLevelChangeDiscovery>();
            IDCounters = new List<ItemLevelChangeDiscovery>();
            FbiBlocks = new List<KeyValuePair<ushort, byte[]>>();
        }

        /// <summary>
        /// Replaces the ISH items of the codeplug by the given ones, grouping them by partition.
        /// The items themselves are kept (not copied).
        /// </summary>
        public void Initialize(IshItemCollection ishItems)
        {
            m_UnpartitionedItems = new IshItemCollection();
            DataPartitions.Clear();

            foreach (KeyValuePair<IshHeader, IshItem> pair in ishItems)
            {
                if (pair.Key.PartitionNumber == 0)
                {
                    m_UnpartitionedItems.Add(pair.Key, pair.Value);
                    continue;
                }

                DataPartition partition = DataPartitions.Find(p => p.PartitionID == pair.Key.PartitionNumber);
                if (partition == null)
                {
                    partition = new DataPartition { PartitionID = pair.Key.PartitionNumber };
                    DataPartitions.Add(partition);
                }
                partition.Items.Add(pair.Key, pair.Value);
            }

            DataPartitions.Sort((x, y) => x.PartitionID.CompareTo(y.PartitionID));
        }

        /// <summary>
        /// Replaces the type change counters
        /// </summary>
        public void SetTypeCounters(List<TypeLevelChangeDiscovery> typeCounters)
        {
            TypeCounters = typeCounters;
        }

        /// <summary>
        /// Replaces the item change counters
        /// </summary>
        public void SetIDCounters(List<ItemLevelChangeDiscovery> idCounters)
        {
            IDCounters = idCounters;
        }

        /// <summary>
        /// All ISH items of the codeplug in a new collection: the items without partition, then
        /// those of each data partition. The items are the codeplug's own, so a change to their
        /// data changes the codeplug; adding or removing items needs Initialize.
        /// </summary>
        internal IshItemCollection ToIshItemCollection()
        {
            IshItemCollection ishItems = new IshItemCollection();
            foreach (KeyValuePair<IshHeader, IshItem> pair in m_UnpartitionedItems)
            {
                ishItems.Add(pair.Key, pair.Value);
            }
            foreach (DataPartition partition in DataPartitions)
            {
                foreach (KeyValuePair<IshHeader, IshItem> pair in partition.Items)
                {
                    ishItems.Add(pair.Key, pair.Value);
                }
            }
            return ishItems;
        }
    }
}
