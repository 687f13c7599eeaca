namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// Why an RP radio is reset, sent as one byte: into normal mode or into data (programming)
    /// mode.
    /// </summary>
    public enum RpResetReason : byte
    {
        RP_RESET_NORMAL = 0,
        RP_RESET_DATA = 1
    }
}
