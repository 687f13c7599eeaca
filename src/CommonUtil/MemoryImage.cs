using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// An image of radio memory: memory units, each a run of bytes at its own address. The image
    /// is good while no two units overlap; CompactUnits sorts the units and joins the ones that
    /// touch.
    /// </summary>
    [Serializable]
    public class MemoryImage
    {
        private readonly List<IMemoryUnit> _units = new List<IMemoryUnit>();

        public int Count
        {
            get { return _units.Count; }
        }

        public IMemoryUnit this[int index]
        {
            get { return _units[index]; }
        }

        /// <summary>
        /// Total number of bytes in all units.
        /// </summary>
        public uint Size
        {
            get
            {
                uint size = 0;
                foreach (IMemoryUnit unit in _units)
                {
                    size += unit.Size;
                }
                return size;
            }
        }

        public void AddItem(IMemoryUnit unit)
        {
            _units.Add(unit);
        }

        public void RemoveAll()
        {
            _units.Clear();
        }

        /// <summary>
        /// True when every unit holds data and no two units share an address.
        /// </summary>
        public bool IsGood()
        {
            foreach (IMemoryUnit unit in _units)
            {
                if (unit == null || unit.Data == null)
                {
                    return false;
                }
            }

            List<IMemoryUnit> sorted = SortedByAddress().Where(unit => unit.Size != 0).ToList();
            for (int i = 1; i < sorted.Count; i++)
            {
                if (StartOf(sorted[i]) <= EndOf(sorted[i - 1]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sorts the units by address and joins each run of units that touch or overlap into one
        /// flash unit; where units overlap, the one with the higher address wins. Empty units are
        /// dropped.
        /// For example, 16 bytes at 0x100 and 16 bytes at 0x110 become 32 bytes at 0x100.
        /// </summary>
        public void CompactUnits()
        {
            List<IMemoryUnit> sorted = SortedByAddress().Where(unit => unit.Size != 0).ToList();
            List<IMemoryUnit> compacted = new List<IMemoryUnit>();
            int first = 0;
            while (first < sorted.Count)
            {
                uint start = StartOf(sorted[first]);
                uint end = EndOf(sorted[first]);
                int last = first;
                while (last + 1 < sorted.Count && StartOf(sorted[last + 1]) <= end + 1)
                {
                    last++;
                    end = Math.Max(end, EndOf(sorted[last]));
                }

                if (last == first)
                {
                    compacted.Add(sorted[first]);
                }
                else
                {
                    byte[] data = new byte[end - start + 1];
                    for (int i = first; i <= last; i++)
                    {
                        Array.Copy(sorted[i].Data, 0, data, StartOf(sorted[i]) - start, sorted[i].Size);
                    }

                    FlashMemoryUnit joined = new FlashMemoryUnit();
                    joined.ChargeUnit(start.ToString(CultureInfo.InvariantCulture), data);
                    compacted.Add(joined);
                }
                first = last + 1;
            }

            _units.Clear();
            _units.AddRange(compacted);
        }

        /// <summary>
        /// Copies up to size bytes starting at address out of the unit that holds that address.
        /// The copy stops at the end of the unit, so data can be shorter than size; the result is
        /// false, with data null, when no unit holds the address.
        /// </summary>
        public bool GetData(uint address, uint size, out byte[] data)
        {
            data = null;
            foreach (IMemoryUnit unit in _units)
            {
                if (unit.Size == 0)
                {
                    continue;
                }
                uint start = StartOf(unit);
                if (address >= start && address <= EndOf(unit))
                {
                    uint offset = address - start;
                    uint length = Math.Min(size, unit.Size - offset);
                    data = new byte[length];
                    Array.Copy(unit.Data, offset, data, 0, length);
                    return true;
                }
            }
            return false;
        }

        private IEnumerable<IMemoryUnit> SortedByAddress()
        {
            // OrderBy is stable, so units at one address keep the order they were added in.
            return _units.OrderBy(StartOf);
        }

        private static uint StartOf(IMemoryUnit unit)
        {
            return Convert.ToUInt32(unit.Address, CultureInfo.InvariantCulture);
        }

        private static uint EndOf(IMemoryUnit unit)
        {
            return StartOf(unit) + unit.Size - 1;
        }
    }
}
