using System;
using System.Collections;
using System.Collections.Generic;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// ISH items keyed by their header. Each header is held once; enumeration gives the pairs in
    /// the order they were added.
    /// </summary>
    [Serializable]
    public class IshItemCollection : IEnumerable<KeyValuePair<IshHeader, IshItem>>
    {
        private readonly Dictionary<IshHeader, IshItem> m_Items = new Dictionary<IshHeader, IshItem>();
        private readonly List<IshHeader> m_Order = new List<IshHeader>();

        /// <summary>
        /// Number of items
        /// </summary>
        public int Count
        {
            get { return m_Items.Count; }
        }

        /// <summary>
        /// Headers of all items, in the order they were added (a copy, so the collection may be
        /// changed while it is walked)
        /// </summary>
        public IEnumerable<IshHeader> Headers
        {
            get { return new List<IshHeader>(m_Order); }
        }

        /// <summary>
        /// The item with the given header; throws KeyNotFoundException when there is none
        /// </summary>
        public IshItem this[IshHeader header]
        {
            get { return m_Items[header]; }
        }

        /// <summary>
        /// Whether an item with the given header is held
        /// </summary>
        public bool ContainsHeader(IshHeader header)
        {
            return header != null && m_Items.ContainsKey(header);
        }

        /// <summary>
        /// Adds an item; throws ArgumentException when the header is already held
        /// </summary>
        public void Add(IshHeader header, IshItem item)
        {
            m_Items.Add(header, item);
            m_Order.Add(header);
        }

        /// <summary>
        /// Builds a header and an item from the values and adds them
        /// </summary>
        public void AddItem(byte partitionNumber, ushort ishType, ushort ishID, int itemSize, byte[] data)
        {
            Add(new IshHeader(partitionNumber, ishType, ishID), new IshItem { ItemSize = itemSize, Data = data });
        }

        /// <summary>
        /// Replaces the item of a header that is held; throws KeyNotFoundException otherwise
        /// </summary>
        public void Update(IshHeader header, IshItem item)
        {
            if (!m_Items.ContainsKey(header))
            {
                throw new KeyNotFoundException(header.ToString());
            }
            m_Items[header] = item;
        }

        /// <summary>
        /// Removes the item of a header; returns false when it is not held
        /// </summary>
        public bool Remove(IshHeader header)
        {
            if (!m_Items.Remove(header))
            {
                return false;
            }
            m_Order.Remove(header);
            return true;
        }

        /// <summary>
        /// Orders two pairs by partition, type, ID and then item size
        /// </summary>
        public static int IshPairCompare(KeyValuePair<IshHeader, IshItem> x, KeyValuePair<IshHeader, IshItem> y)
        {
            int result = Comparer<IshHeader>.Default.Compare(x.Key, y.Key);
            if (result == 0)
            {
                int xSize = x.Value == null ? 0 : x.Value.ItemSize;
                int ySize = y.Value == null ? 0 : y.Value.ItemSize;
                result = xSize.CompareTo(ySize);
            }
            return result;
        }

        public IEnumerator<KeyValuePair<IshHeader, IshItem>> GetEnumerator()
        {
            foreach (IshHeader header in m_Order)
            {
                yield return new KeyValuePair<IshHeader, IshItem>(header, m_Items[header]);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
