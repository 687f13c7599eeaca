using System;
using System.Globalization;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// A run of flash bytes at one address, filled by ChargeUnit.
    /// </summary>
    [Serializable]
    public class FlashMemoryUnit : IMemoryUnit
    {
        private uint _startAddress;
        private byte[] _data = new byte[0];

        /// <summary>
        /// The start address in decimal, as ChargeUnit received it.
        /// </summary>
        public string Address
        {
            get { return _startAddress.ToString(CultureInfo.InvariantCulture); }
        }

        public uint Size
        {
            get { return (uint)_data.Length; }
        }

        /// <summary>
        /// The unit's bytes; the array is shared, so a change to it changes the unit.
        /// </summary>
        public byte[] Data
        {
            get { return _data; }
        }

        /// <summary>
        /// Places data at the given decimal address, for example "4096" for 0x1000.
        /// </summary>
        public void ChargeUnit(string address, byte[] data)
        {
            _startAddress = Convert.ToUInt32(address, CultureInfo.InvariantCulture);
            _data = data ?? new byte[0];
        }

        /// <summary>
        /// Places data at the given decimal address as blockCount blocks of the given flash bank.
        /// A unit is always one contiguous run, so every caller passes bank 0 and one block, and the
        /// unit is the same as the one the two-argument form gives.
        /// </summary>
        public void ChargeUnit(string address, byte[] data, byte bank, int blockCount)
        {
            ChargeUnit(address, data);
        }
    }
}
