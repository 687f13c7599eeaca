using System;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// Identifies one ISH item: partition, type and ID. Two headers with the same three values are
    /// equal, so a header works as a dictionary key, and headers sort by partition, type, then ID.
    /// </summary>
    [Serializable]
    public class IshHeader : IEquatable<IshHeader>, IComparable<IshHeader>
    {
        /// <summary>
        /// Partition the item is stored in
        /// </summary>
        public byte PartitionNumber { get; set; }

        /// <summary>
        /// ISH type of the item
        /// </summary>
        public ushort IshType { get; set; }

        /// <summary>
        /// ISH ID of the item within its type
        /// </summary>
        public ushort IshID { get; set; }

        /// <summary>
        /// Constructor of an empty header (partition 0, type 0, ID 0)
        /// </summary>
        public IshHeader()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public IshHeader(byte partitionNumber, ushort ishType, ushort ishID)
        {
            PartitionNumber = partitionNumber;
            IshType = ishType;
            IshID = ishID;
        }

        public bool Equals(IshHeader other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            return PartitionNumber == other.PartitionNumber && IshType == other.IshType && IshID == other.IshID;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IshHeader);
        }

        public override int GetHashCode()
        {
            return (PartitionNumber << 24) ^ (IshType << 8) ^ IshID;
        }

        public int CompareTo(IshHeader other)
        {
            if (ReferenceEquals(other, null))
            {
                return 1;
            }
            int result = PartitionNumber.CompareTo(other.PartitionNumber);
            if (result == 0)
            {
                result = IshType.CompareTo(other.IshType);
            }
            if (result == 0)
            {
                result = IshID.CompareTo(other.IshID);
            }
            return result;
        }

        public override string ToString()
        {
            return string.Format("Partition 0x{0:X2} Type 0x{1:X4} ID 0x{2:X4}", PartitionNumber, IshType, IshID);
        }
    }
}
