using System;
using System.Globalization;
using Pritatro.Common.CustomException;

namespace GeneralError
{
    /// <summary>
    /// Exception for argument, data and internal errors. It is a CommonException whose
    /// ErrorCode is the GeneralErrorCode value and whose ErrorId is the code's name.
    /// </summary>
    [Serializable]
    public class GeneralException : CommonException
    {
        /// <summary>
        /// Creates the exception for a code, with a message built from the code.
        /// </summary>
        public GeneralException(GeneralErrorCode errorCode)
            : base((int)errorCode, errorCode.ToString(), BuildMessage(errorCode), null)
        {
        }

        /// <summary>
        /// Creates the exception for a code with a message of the caller's.
        /// </summary>
        public GeneralException(GeneralErrorCode errorCode, string message)
            : base((int)errorCode, errorCode.ToString(), message, null)
        {
        }

        /// <summary>
        /// Creates the exception for a code, wrapping the exception that caused it.
        /// </summary>
        public GeneralException(GeneralErrorCode errorCode, Exception innerException)
            : base((int)errorCode, errorCode.ToString(), BuildMessage(errorCode), innerException)
        {
        }

        /// <summary>
        /// Creates the exception from a message alone; the code is LogicError.
        /// </summary>
        public GeneralException(string message)
            : this(GeneralErrorCode.LogicError, message)
        {
        }

        private static string BuildMessage(GeneralErrorCode errorCode)
        {
            return string.Format(CultureInfo.InvariantCulture, "General error {0} ({1}).", errorCode, (int)errorCode);
        }
    }
}
