namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// Error code  ref. FDT_Error.h
    /// </summary>
    public enum ErrorReason
    {
        /// <summary>
        /// Values are implicit, counting from 0 in declaration order, and must match FDT_Error.h,
        /// so add members only at the end.
        /// </summary>
        InvalidAddress,
        NoImageHead,
        InvalidRegionSize,
        Unknown,
    }
}

namespace Pritatro.Common.Communication.FDT
{
    /// <summary>
    /// State of field device ref. FDT_State.h
    /// </summary>
    public enum FDTState
    {
        /// <summary>
        /// Numbering follows declaration order as in FDT_State.h; reordering changes what each
        /// value means.
        /// </summary>
        FDT_READY,
        FDT_CORRUPTED,
        FDT_DELETED,
        FDT_UPDATED,
        FDT_UNINITIAL,
    }

    /// <summary>
    /// State of FDT Table ref. FDT_State.h
    /// </summary>
    public enum FDTTableState
    {
        /// <summary>
        /// Position fixes the numeric value shared with FDT_State.h.
        /// </summary>
        FDTTABLE_INTEGRITY,             //The entire FDT Table is integrity (readable)
        FDTTABLE_HAS_CORRUPTED_SECTION,      //There are some corruped sections in the FDT Table
        FDTTABLE_CORRUPTED,         //The entire FDT Table is damaged and unreadable
        FDTTABLE_UNSUPPORT,         //FDT Table format is unsupport(ex: Phraser 2.0 FDT image for WAVE5000)
    }
}
