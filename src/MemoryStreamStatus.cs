namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Status of a memory stream transfer
    /// </summary>
    public enum MemoryStreamStatus : byte
    {
        /// <summary>
        /// Only 0 is Success. Every other value is a failure or a transfer still in progress.
        /// </summary>
        Success = 0x00,
        Transfer_failed = 0x01,
        Flash_failed = 0x02,
        Transfer_in_progress = 0x03,
        Flash_in_progress = 0x04,
        STATUS_OUT_OF_RANGE = 0x05,
        STATUS_MALLOC_ERR = 0x06,

        // Other spellings used by the callers
        STATUS_SUCCESS = Success,
        STATUS_WRITE = Transfer_in_progress,
        STATUS_FLASH_WRITE = Flash_in_progress,
    }
}
