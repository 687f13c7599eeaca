/*
 * Names the one-byte update control actions. They are numbered 0x00 to 0x18 with no gaps, and the
 * aliases after the blank line reuse three of those values.
 */
namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Update control actions
    /// </summary>
    public enum UpdateControlAction : byte
    {
        /// <summary>
        /// None is zero, so it is also the value of a default or uninitialized UpdateControlAction.
        /// </summary>
        None = 0x00,
        RadioFirmwareActive = 0x01,
        RadioCodeplugActive = 0x02,
        RadioUpdateFirmware = 0x03,
        RadioUpdateCodeplug = 0x04,
        RadioValidateFirmware = 0x05,
        RadioValidateCodeplug = 0x06,
        RadioDefaultAddrMode = 0x07,
        RadioAbsAddrMode = 0x08,
        StopBGEraser = 0x09,
        UpdateStatus = 0x0A,
        SetDecomp = 0x0B,
        SetChecksum = 0x0C,
        CHBootAppUpdate = 0x0D,
        OBBootAppUpdate = 0x0E,
        COBootAppUpdate = 0x0F,
        CommitUpdate = 0x10,
        StartImageTransferOperation = 0x11,
        OverwriteActivePartition = 0x12,
        ImageWriteComplete = 0x13,
        GetDownloadProgress = 0x14,
        SetDownloadTGVersion = 0x15,
        AckRemoteUpdate = 0x16,
        GoingForground = 0x17,
        ResetDspPassword = 0x18,

        // Other spellings used by the callers
        WriteDowmloadingFWVersion = SetDownloadTGVersion,
        /// <summary>
        /// RP_COMPRESSION_FLAG is 0x0B, the same byte as SetDecomp, so the two names send the same
        /// action.
        /// </summary>
        RP_COMPRESSION_FLAG = SetDecomp,
        /// <summary>
        /// RP_SYMMETRY_STAGE_SWITCH is 0x10, the same byte as CommitUpdate.
        /// </summary>
        RP_SYMMETRY_STAGE_SWITCH = CommitUpdate,
    }
}
