namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// A unit of the Tetra flash description table (FDT). FDTBase names the units FDT_*, the
    /// physical-address sequencer Radio_*; both spellings of a unit share its value. App is a unit
    /// of its own.
    /// </summary>
    public enum FDTType
    {
        FDT_FDT = 0,
        FDT_FLASHSTRAP,
        FDT_FIRMWARE,
        FDT_CODEPLUG,
        FDT_FLASHPACKS,
        FDT_KEYS,
        FDT_LOG,
        FDT_RELEASEINFO,
        FDT_BADRECORD,
        FDT_FWMETA,
        App,

        Radio_FDT = FDT_FDT,
        Radio_Flashstrap = FDT_FLASHSTRAP,
        Radio_SW = FDT_FIRMWARE,
        Radio_CP = FDT_CODEPLUG,
        Radio_LLP = FDT_FLASHPACKS
    }
}
