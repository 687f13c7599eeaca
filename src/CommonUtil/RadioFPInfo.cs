using System.Collections.Generic;
using Pritatro.Common.Communication.TetraUtility;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// What a scan of a Tetra radio's flash pack slots found: the header of the pack in each
    /// occupied slot, by slot address, and the addresses of the empty slots. The sequence
    /// managers cache it in the device info and hand out copies.
    /// </summary>
    public class RadioFPInfo
    {
        /// <summary>
        /// The pack headers by the address of the slot that holds them.
        /// </summary>
        public Dictionary<uint, PackHeader> RadioFlashPack { get; } = new Dictionary<uint, PackHeader>();

        /// <summary>
        /// The addresses of the empty slots, in the order found.
        /// </summary>
        public List<uint> EmptySlots { get; } = new List<uint>();

        /// <summary>
        /// Records the pack found in the slot at the address.
        /// </summary>
        public void AddRadioFPInfo(uint slotAddress, PackHeader header)
        {
            RadioFlashPack[slotAddress] = header;
        }

        /// <summary>
        /// Records an empty slot.
        /// </summary>
        public void AddSlots(uint slotAddress)
        {
            EmptySlots.Add(slotAddress);
        }
    }
}
