namespace FDISystem
{
    /// <summary>
    /// The three-digit numbers of the FDI custom error codes ("RD4" + number + "_FDI_" + name):
    /// one per FDIErrorCodes cause, 997 for a code that names no cause, 998 for a plain FDI error
    /// and 999 for an exception of the framework.
    /// </summary>
    public enum CustomExceptionCode
    {
        None = 0,
        Failure = 1,
        CodeplugExceedBlockSize = 4,
        InvalidErrorCode = 997,
        FDIError = 998,
        DotFXException = 999
    }
}
