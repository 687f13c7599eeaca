namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Result byte of an RCMP/XCMP reply (the byte after the reply opcode). 0 is success.
    /// </summary>
    public enum RcmpReplyResult : byte
    {
        Success = 0x00,
        FirmwareError = 0x01,
        OpcodeNotSupported = 0x02,
        ParameterError = 0x03,
        RequestedModeInvalid = 0x04,
        UnrecognizedValue = 0x05,
        Pending = 0x07,
        LockSequenceFailure = 0x08,
        SessionMismatch = 0x09,
        MultiTypeIshHeadersDetected = 0x0A,
        LTONotExist = 0x0B,
        MoreDataRequested = 0x0C,
        TransferComplete = 0x0D,
        EndOfReadInformationFile = 0x0E,
        BCPRejectReplied = 0x0F,
        SuFull = 0x10,
        ProxyRejectInvalidSecuritykeyLength = 0x11,
        ProxyRejectMissingCmpPbaData = 0x12,
        /// <summary>
        /// Not sent by the radio; set when a result cannot be read.
        /// </summary>
        Undefined = 0xFF,

        // Other spellings used by the callers
        Ok = Success,
        OK = Success,
        NoError = Success,
        RPLY_SUCCESS = Success,
        ReplyMessageSuccess = Success,
        // The Astro session fallbacks test these after IOController.ComponentSession, which
        // keeps a refused reply only when it is UnrecognizedValue.
        NotSupported = UnrecognizedValue,
        REFUSED = UnrecognizedValue,
        Operation_Not_Allowed = UnrecognizedValue,
    }
}
