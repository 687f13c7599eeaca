namespace GeneralError
{
    /// <summary>
    /// Codes of GeneralException. ErrorNone (0) means no error; callers cast it to int as the
    /// "no error" key. The error codes start at 300, apart from the CommonErrorCode constants
    /// (100-199) and the communication codes, because GeneralException is a CommonException and
    /// all of them meet in CommonException.ErrorCode.
    /// </summary>
    public enum GeneralErrorCode
    {
        ErrorNone = 0,

        // Null arguments and references
        ParameterIsNull = 300,
        ParameterNull,
        NullParameter,
        NullArgument,
        InputParameterIsNull,
        EmptyParameter,
        NullReference,
        NULL_REF,
        GEN_ERR_ARGUMENTS_NULL,
        GEN_ERR_INTERNAL_DATA_NULL,
        GeneralExceptionCode_ObjectNull,
        CodePlugAPI_InvalidNullParameter,

        // Invalid arguments and values
        InvalidParameters,
        InvalidArgument,
        InvalidParameterValue,
        ErrorInvalidParam,
        ERR_PARAM_INVALID,
        CodePlugAPI_InvalidParameter,
        GeneralExceptionCode_BadArgument,
        InavlidPrameterDefaultTo0,
        ParameterValueMustBeBigger,
        INTERNAL_PARAMETER_ERROR,
        INAPPROPRIATE_OBJECT,
        InvalidPath,
        InvalidLength,
        ValueOutOfRange,
        OutOfRange,
        ArgumentOutOfRange,

        // Data checks
        DataError,
        InValidData,
        NotMatchedData,
        InvalidChecksum,
        InvalidVersion,
        DecompressionFailed,
        GEN_ERROR_IMAGE_INVALID,
        CommonGeneralEOFException,

        // Unsupported and unimplemented
        NotSupport,
        ErrorNotSupport,
        OperationNotSupported,
        CommandNotSupported,
        UNSUPPORTED_COMMAND,
        NotImplemented,
        UNIMPLEMENTED_COMMAND,
        ERROR_FUNCTION_NOT_IMPLEMENTED,

        // Internal failures
        LogicError,
        Arithmetic,
        OutOfMemory,
        InsufficientMemory,
        GEN_ERR_MEMORY_OPERATION,
        StaticConstructorFailed,

        // Other spellings of the codes above
        Successful = ErrorNone,
        InvalidParameter = InvalidParameters,
        ARGUMENT_OUT_OF_RANGE = ArgumentOutOfRange,
    }
}
