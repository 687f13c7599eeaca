/*
 * Describes the Gemstone flash address map as a fixed table of inclusive address ranges and
 * answers lookups against it, plus a helper that picks the release-ID size for a model and
 * codeplug version. Each address lookup scans the table in order and stops at the first range that
 * contains the address. The last range, the flash-pack area from 0x2000_0000 to 0x5FFF_FFFF, is
 * treated as 128 slots of 8 MiB each, so lookups there report the containing slot rather than the
 * whole area. Addresses in the gaps between ranges fall outside every region.
 */
namespace Pritatro.Common.Communication.SequenceManager
{
    using System.Collections.Generic;

    using Pritatro.Common.Communication.TetraUtility;
    using Pritatro.Common.Communication.CommonUtil;

    /// <summary>
    /// An inclusive address range tagged with its flash type; both startAddr and endAddr belong to
    /// the region.
    /// </summary>
    public struct GemstoneFlashRegion
    {
        private GemstoneFlashType _type;
        private uint _startAddr;
        private uint _endAddr;

        public GemstoneFlashType type { get { return _type; } set { _type = value; } }
        public uint startAddr { get { return _startAddr; } set { _startAddr = value; } }
        public uint endAddr { get { return _endAddr; } set { _endAddr = value; } }

        public GemstoneFlashRegion(GemstoneFlashType t, uint start, uint end)
        {
            _type = t;
            _startAddr = start;
            _endAddr = end;
        }
    }

    public static class GemstoneVMInfo
    {
        #region Release ID Size
        /// <summary>
        /// Maps the release-ID type to a size: TypeFoodfight and TypeAdhoc get
        /// RELEASE_ID_SIZE_WITH_FP, TypeUB gets RELEASE_ID_SIZE_WITHOUT_FP, and any other type
        /// returns 0.
        /// </summary>
        public static uint GetReleaseInfoSize(string commonModelNum, string cpVer)
        {
            ReleaseIDType releaseIdType = default(ReleaseIDType);
            try
            {
                releaseIdType = TetraUtil.GetReleaseIDType(cpVer, commonModelNum);
            }
            catch
            {
                // Any exception while determining the type falls back to TypeFoodfight, so a
                // lookup failure yields the with-FP size instead of throwing.
                releaseIdType = ReleaseIDType.TypeFoodfight;
            }

            uint relIDSize = 0;
            if (releaseIdType == ReleaseIDType.TypeFoodfight || releaseIdType == ReleaseIDType.TypeAdhoc)
            {
                relIDSize = TetraCommConstants.RELEASE_ID_SIZE_WITH_FP;
            }
            else if (releaseIdType == ReleaseIDType.TypeUB)
            {
                relIDSize = TetraCommConstants.RELEASE_ID_SIZE_WITHOUT_FP;
            }

            return relIDSize;
        }
        #endregion

        #region Gemstone flash region
        /// <summary>
        /// Address map VA > 512M
        /// </summary>
        public static readonly uint GEMSTONE_FLASHPACK_REGION_START = 0x2000_0000;//536870912U;
        /// <summary>
        /// Inclusive end of the flash-pack area, which makes the area 0x4000_0000 bytes; the slot
        /// arithmetic below splits it into 128 slots, and it is also the upper bound of the last
        /// table entry.
        /// </summary>
        public static readonly uint GEMSTONE_FLASHPACK_REGION_END = 0x5FFFFFFF;//1610612735U;
        //flash size in byte
        static GemstoneFlashRegion[] _flashRegions =
        {
            //RAM data bank #0
            new GemstoneFlashRegion(GemstoneFlashType.GSTONE_RAM_BANK0, 0x0100_0000, 0x01FF_FFFF),//16777216U, 33554431U),
            //RAM data bank #1
            new GemstoneFlashRegion(GemstoneFlashType.GSTONE_RAM_BANK1, 0x0300_0000, 0x03FF_FFFF),//50331648U, 67108863U),
            //ROM data bank #0
            new GemstoneFlashRegion(GemstoneFlashType.GSTONE_ROM_BANK0, 0x0400_0000, 0x047F_FFFF),//67108864U, 75497471U),
            //System Config #1
            new GemstoneFlashRegion(GemstoneFlashType.GSTONE_HP_SYSCONFIG1, 0x0480_0000, 0x04FF_FFFF),//75497472U, 83886079U),
            //System Config #0
            new GemstoneFlashRegion(GemstoneFlashType.GSTONE_HP_SYSCONFIG0, 0x0500_0000, 0x05FF_FFFF),//83886080U, 100663295U),
            //WPDS
            new GemstoneFlashRegion(GemstoneFlashType.GSTONE_WPDS, 0x0600_0000, 0x06FF_FFFF),//100663296U, 117440511U),
            // Boot 1
            new GemstoneFlashRegion(GemstoneFlashType.GSTONE_BOOT1, 0x0700_0000, 0x07FF_FFFF),//117440512U, 134217727U),
            //Shared Preferences 
            new GemstoneFlashRegion(GemstoneFlashType.GSTONE_SHARED_PREF, 0x0800_0000, 0x08FF_FFFF),//134217728U, 150994943U),
            //Production Test Counter
            new GemstoneFlashRegion(GemstoneFlashType.GSTONE_PT_SECTOR, 0x0900_0000, 0x09FF_FFFF),//150994944U, 167772159U),
            //Boot 2 - start from this address, download boot2
            new GemstoneFlashRegion(GemstoneFlashType.GSTONE_BOOT2, 0x1000_0000, 0x10FF_FFFF),//268435456U, 285212671U),
            //Advanced Command Set 
            new GemstoneFlashRegion(GemstoneFlashType.GSTONE_ACS, 0x1100_0000, 0x11FF_FFFF),//285212672U, 301989887U),
            //IM
            new GemstoneFlashRegion(GemstoneFlashType.GSTONE_IM, 0x1200_0000, 0x12FF_FFFF),//301989888U, 318767103U),
            //SecStore
            new GemstoneFlashRegion(GemstoneFlashType.GSTONE_SECSTORE, 0x1300_0000, 0x13FF_FFFF),//318767104U, 335544319U),
            //PF0
            new GemstoneFlashRegion(GemstoneFlashType.GSTONE_XP0_PF0, 0x1400_0000, 0x14FF_FFFF),//335544320U, 352321535U),
            //PF1
            new GemstoneFlashRegion(GemstoneFlashType.GSTONE_XP0_PF1, 0x1500_0000, 0x15FF_FFFF),//352321536U, 369098751U),
            //PF2
            new GemstoneFlashRegion(GemstoneFlashType.GSTONE_XP0_PF2, 0x1600_0000, 0x167F_FFFF),//369098752U, 377487359U),
            //PF3
            new GemstoneFlashRegion(GemstoneFlashType.GSTONE_XP0_PF3, 0x1680_0000, 0x16FF_FFFF),//377487360U, 385875967U),
            //NH Link Table
            new GemstoneFlashRegion(GemstoneFlashType.GSTONE_XP0_SYS, 0x1700_0000, 0x177F_FFFF),//385875968U, 394264575U),

            // flash paks start from this address
            new GemstoneFlashRegion(GemstoneFlashType.GSTONE_FLASHPACK, GEMSTONE_FLASHPACK_REGION_START, GEMSTONE_FLASHPACK_REGION_END),//536870912U, 1610612735U),
            
        };

        public static readonly uint GEMSTONE_BOOT2_REGION_SIZE = 0x20000; //128K
        /// <summary>
        /// Flash-pack slot size, so slot n starts at 0x2000_0000 + n * 0x0080_0000.
        /// </summary>
        static uint GEMSTONE_FLASHPACK_SLOT_SIZE = 0x0080_0000;// 8M
        /// <summary>
        /// Evaluates to 0x80 = 128, the same as the area size 0x4000_0000 divided by the slot size,
        /// so slot indexes run from 0 to 127.
        /// </summary>
        static uint GEMSTONE_FLASHPACK_SLOT_NUM   = 0x0080_0000 / 0x00010_000;// 128

        /// <summary>
        /// Returns true only for addresses inside a table entry; gap addresses such as 0x0A00_0000
        /// return false.
        /// </summary>
        public static bool AddressInGemstoneFlashRegion(uint flashAddress)
        {
            foreach (GemstoneFlashRegion r in _flashRegions)
            {
                if (flashAddress >= r.startAddr && flashAddress <= r.endAddr)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the start of the containing region, or of the 8 MiB slot for flash-pack
        /// addresses; addresses outside the table fall back to their 16 MiB boundary instead of
        /// failing.
        /// </summary>
        public static uint GetRegionStartAddress(uint flashAddress)
        { 
            foreach (GemstoneFlashRegion r in _flashRegions)
            {
                if (flashAddress >= r.startAddr && flashAddress <= r.endAddr)
                {
                    if (r.type == GemstoneFlashType.GSTONE_FLASHPACK)
                    {
                        // Example: 0x2123_4567 is 0x0123_4567 past the area start, and dividing
                        // that by 0x0080_0000 gives slot 2, so the result is 0x2100_0000.
                        uint slotNum = (flashAddress - r.startAddr) / GEMSTONE_FLASHPACK_SLOT_SIZE;
                        uint slotStartAddr = r.startAddr + GEMSTONE_FLASHPACK_SLOT_SIZE * slotNum;
                        return slotStartAddr;

                    }
                    return r.startAddr;
                }
            }
            // Masking keeps the top byte, so the gap address 0x0A12_3456 returns 0x0A00_0000, and
            // an address above the flash-pack area such as 0x6000_0001 returns 0x6000_0000.
            return (flashAddress & 0xFF000000U);// return base address = 0x02000000 + 0x01000000 * n
        }
        /// <summary>
        /// Same lookup as GetRegionStartAddress, but it also reports the type; addresses outside
        /// the table return false with regionStart 0 and GSTONE_INVALID, and there is no masking
        /// fallback.
        /// </summary>
        public static bool GetGemstoneFlashRegionInfo(uint flashAddress, out uint regionStart, out GemstoneFlashType type)
        {
            regionStart = 0;
            type = GemstoneFlashType.GSTONE_INVALID;
            foreach (GemstoneFlashRegion r in _flashRegions)
            {
                if (flashAddress >= r.startAddr && flashAddress <= r.endAddr)
                {
                    type = r.type;
                    if (type == GemstoneFlashType.GSTONE_FLASHPACK)
                    {
                        uint slotNum = (flashAddress - r.startAddr) / GEMSTONE_FLASHPACK_SLOT_SIZE;
                        uint slotStartAddr = r.startAddr + GEMSTONE_FLASHPACK_SLOT_SIZE * slotNum;
                        regionStart = slotStartAddr;
                    }
                    else
                    {
                        regionStart = r.startAddr;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first entry of the given type, and for GSTONE_FLASHPACK that is the whole
        /// area rather than one slot. An unmatched type leaves both outputs at 0 and returns false.
        /// </summary>
        public static bool GetRegionStartEndAddByType(GemstoneFlashType type, out uint regionStart, out uint regionEnd)
        {
            bool found = false;
            regionStart = regionEnd = 0;
            foreach (GemstoneFlashRegion r in _flashRegions)
            {
                if (r.type == type)
                {
                    regionStart = r.startAddr;
                    regionEnd = r.endAddr;
                    found = true;
                    break;
                }
            }

            return found;
        }

        /// <summary>
        /// Outside the flash-pack area, the next start is that of the following table entry, so
        /// gaps are skipped: an address in RAM bank 0 yields 0x0300_0000, and the GSTONE_XP0_SYS
        /// entry yields 0x2000_0000. This depends on the table staying in ascending order with the
        /// flash-pack entry last, because i + 1 is read without a bound check.
        /// </summary>
        public static bool JumpToNextRegionStart(uint currentAdd, out uint nextStartAdd)
        {
            for (int i = 0; i < _flashRegions.Length; i++)
            {
                GemstoneFlashRegion flashRegion = _flashRegions[i];
                if (currentAdd >= flashRegion.startAddr && currentAdd <= flashRegion.endAddr)
                {
                    if (flashRegion.type != GemstoneFlashType.GSTONE_FLASHPACK)
                    {
                        nextStartAdd = _flashRegions[i + 1].startAddr;
                        return true;
                    }
                    else
                    {
                        uint slotNum = (currentAdd - flashRegion.startAddr) / GEMSTONE_FLASHPACK_SLOT_SIZE;
                        // Slot 127 is the last one and has no next start, so uint.MaxValue and
                        // false are returned.
                        if (slotNum + 1 == GEMSTONE_FLASHPACK_SLOT_NUM) //last slot
                        {
                            nextStartAdd = uint.MaxValue;
                            return false;
                        }
                        else
                        {
                            uint slotStartAddr = flashRegion.startAddr + GEMSTONE_FLASHPACK_SLOT_SIZE * slotNum;
                            // Otherwise the result is the start of the following slot; for
                            // example, an address in slot 0 gives 0x2080_0000.
                            nextStartAdd = slotStartAddr + GEMSTONE_FLASHPACK_SLOT_SIZE;
                            return true;
                        }
                    }
                }
            }
            // Addresses in no region, including gap addresses, give false rather than the start of
            // the next region above them.
            nextStartAdd = uint.MaxValue;
            return false;
        }

        /// <summary>
        /// Get a list of flashpack's start address in given address region;
        /// </summary>
        /// <param name="startAddr"></param>
        /// <param name="endAddr"></param>
        /// <param name="slotsAddr"></param>
        /// <returns></returns>
        public static bool GetFlashpackSlotsInAddress(uint startAddr, uint endAddr, List<uint> slotsAddr)
        {
            // Both bounds must lie in the flash-pack area, or false is returned with slotsAddr
            // untouched. Otherwise the start of each slot the inclusive range touches is appended
            // to the caller's list, which is not cleared first.
            if (endAddr < startAddr)
                return false;
            foreach (GemstoneFlashRegion r in _flashRegions)
            {
                if ( r.type == GemstoneFlashType.GSTONE_FLASHPACK)
                {
                    if (startAddr < r.startAddr || startAddr > r.endAddr)
                        return false;//startAddr does not intersect the 0x2000_0000 - 0x5FFF_FFFF
                    if (endAddr < r.startAddr || endAddr > r.endAddr)
                        return false;//endAddr does not intersect the 0x2000_0000 - 0x5FFF_FFFF
                    uint startSlot = (startAddr - r.startAddr) / GEMSTONE_FLASHPACK_SLOT_SIZE;
                    uint endSlot = (endAddr - r.startAddr) / GEMSTONE_FLASHPACK_SLOT_SIZE;
                    // Example: the range 0x2010_0000 to 0x2090_0000 covers slots 0 and 1,
                    // appending 0x2000_0000 and 0x2080_0000.
                    for (uint i = startSlot; i <= endSlot; i++)
                    {
                        uint slotStart = r.startAddr + i * GEMSTONE_FLASHPACK_SLOT_SIZE;
                        slotsAddr.Add(slotStart);
                    }
                    return true;
                }
            }
            // Reached only if the table has no flash-pack entry.
            return false;
        }
        #endregion
    }
}
