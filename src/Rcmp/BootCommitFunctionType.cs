namespace Pritatro.Common.Communication.Rcmp
{
    /// <summary>
    /// Boot commit functions
    /// </summary>
    public enum BootCommitFunctionType : byte
    {
        /// <summary>
        /// None is 0. QueryStatus reads state, while the commit values write.
        /// </summary>
        None = 0x00,
        QueryStatus = 0x01,
        CommitToFlash = 0x02,
        CommitToControllerFPGA = 0x03,
        CommitToWirelineFPGA = 0x04,

        // Other spellings used by the callers
        Commit = CommitToFlash,
    }
}
