using System;

namespace FDISystem
{
    /// <summary>
    /// The causes an FDIException reports; FDIException.GetCustomErrorCode turns each flag name
    /// into the CustomExceptionCode of the same name.
    /// </summary>
    [Flags]
    public enum FDIErrorCodes
    {
        None = 0,
        Failure = 1,
        FDIError = 2,
        CodeplugExceedBlockSize = 4
    }
}
