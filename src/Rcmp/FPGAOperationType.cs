namespace Pritatro.Common.Communication.Rcmp
{
    using System;

    /// <summary>
    /// FPGA operation types
    /// </summary>
    [FlagsAttribute]
    public enum FPGAOperationType : byte
    {
        /// <summary>
        /// Erase and EraseStatus are single bits. Reconfigure is 0, meaning no bit is set.
        /// </summary>
        Reconfigure = 0x00,
        Erase = 0x20,
        EraseStatus = 0x40,
        ReleaseReset = 0x10,
        ResetFPGA = 0x80,

        // Other spellings used by the callers
        OperationSuccessfulRequest = EraseStatus,
    }
}
