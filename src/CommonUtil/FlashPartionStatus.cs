namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The health of a radio's flash partitions (PartionHealthState): -1 not read, 0 ready, then
    /// not present, not initialised and corrupt.
    /// </summary>
    public enum FlashPartionStatus
    {
        STATUS_FP_UNDEFINED = -1,
        STATUS_FP_READY = 0,
        STATUS_FP_NONE = 1,
        STATUS_FP_NOT_INITIALIZED = 2,
        STATUS_FP_CORRUPTED = 3
    }
}
