namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The regions of a Gemstone radio's virtual flash map (GemstoneVMInfo). The virtual-address
    /// sequencer names the Boot 2 region BOOT2 and an unknown region UNKNOWN; those spellings share
    /// the values of GSTONE_BOOT2 and GSTONE_INVALID. RELINFO, the release info region, has no
    /// entry in the map.
    /// </summary>
    public enum GemstoneFlashType
    {
        GSTONE_INVALID = 0,
        GSTONE_RAM_BANK0,
        GSTONE_RAM_BANK1,
        GSTONE_ROM_BANK0,
        GSTONE_HP_SYSCONFIG1,
        GSTONE_HP_SYSCONFIG0,
        GSTONE_WPDS,
        GSTONE_BOOT1,
        GSTONE_SHARED_PREF,
        GSTONE_PT_SECTOR,
        GSTONE_BOOT2,
        GSTONE_ACS,
        GSTONE_IM,
        GSTONE_SECSTORE,
        GSTONE_XP0_PF0,
        GSTONE_XP0_PF1,
        GSTONE_XP0_PF2,
        GSTONE_XP0_PF3,
        GSTONE_XP0_SYS,
        GSTONE_FLASHPACK,
        RELINFO,

        UNKNOWN = GSTONE_INVALID,
        BOOT2 = GSTONE_BOOT2
    }
}
