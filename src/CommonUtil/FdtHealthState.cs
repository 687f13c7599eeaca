namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// Flags of PartionHealthState, set for each FDT unit that is not ready: the codeplug, the
    /// software and the flash packs (SE). 0 is a healthy radio.
    /// </summary>
    [System.Flags]
    public enum FdtHealthState
    {
        HEALTHY = 0,
        INCORRECT_CODEPLUG = 1,
        INCORRECT_SW = 2,
        INCORRECT_SE = 4
    }
}
