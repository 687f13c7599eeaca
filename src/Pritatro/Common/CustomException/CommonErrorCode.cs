namespace Pritatro.Common.CustomException
{
    /// <summary>
    /// Codes of CommonException. They are int constants, not an enum, because callers compare
    /// CommonException.ErrorCode both with these names and with plain numbers (and switch on it
    /// with number labels). They sit in 100-199, apart from the general codes (0, 300 up) and the
    /// communication codes.
    /// </summary>
    public static class CommonErrorCode
    {
        /// <summary>Any other exception wrapped into a CommonException.</summary>
        public const int Default = 100;

        // Arguments and internal state
        public const int InvalidParameter = 101;
        public const int InvalidArgument = 102;
        public const int ARGUMENT_IS_NULL = 103;
        public const int InvalidNULLPoiterReference = 104;
        public const int GeneralInternalError = 105;
        public const int InternalFailure = 106;
        public const int General_Sequence_Exception_Error = 107;

        // Unsupported operations
        public const int NotSupported = 110;
        public const int UnsupportedOperation = 111;
        public const int UNSUPPORT_OPERATION = 112;
        public const int COMM_RC_UNSUPPORTED_OPERATION = 113;
        public const int FunctionNotImplemented = 114;

        // Serial ports and links
        public const int OpenComPortError = 120;
        public const int PortDisabled = 121;
        public const int PortOpened = 122;
        public const int E_COMM_CONNECT_FAIL = 123;
        public const int E_COMM_RX_WAIT_TIMEOUT = 124;
        public const int NoResponse = 125;

        // Devices, sessions and sequence managers
        public const int NoRadioSession = 130;
        public const int NoActiveSequenceManager = 131;
        public const int RadioNotFoundInCache = 132;
        public const int FilelSameIpDiffSerial = 133;
        public const int CommonAstroDeviceInfoNotSetErr = 134;

        // Radio images, configurations and AMP
        public const int MissingRadioImage = 140;
        public const int MissingRadioConfig = 141;
        public const int MultiCodeplugChecksumFailed = 142;
        public const int SuFull = 143;
        public const int AmpHttpBadRequest = 144;
        public const int AmpMaxRetriesExceeded = 145;
        public const int Common_Sequence_Wifi_AMP_UpdatePasswordAfterRead_Failed_Error = 146;
        public const int Common_Sequence_Wifi_AMP_UpdatePasswordBeforeWrite_Failed_Error = 147;
        public const int Common_Sequence_Modem_AMP_UpdatePasswordAfterRead_Failed_Error = 148;
        public const int Common_Sequence_Modem_AMP_UpdatePasswordBeforeWrite_Failed_Error = 149;
    }
}
