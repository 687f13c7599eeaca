using System;
using System.Collections.Generic;
using Pritatro.Common.Communication.TetraUtility;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The flash packs of a Gemstone radio (ReadRadioFlashPackInfo): the pack in each used slot,
    /// by slot start address, and the start addresses of the empty slots.
    /// </summary>
    [Serializable]
    public class GemstoneFPInfo
    {
        public Dictionary<uint, PackHeader> RadioInfo { get; set; }

        public List<uint> EmptySlots { get; set; }
    }
}
