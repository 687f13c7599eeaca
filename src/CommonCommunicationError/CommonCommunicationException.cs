using System;
using System.Globalization;
using Pritatro.Common.CustomException;

namespace CommonCommunicationError
{
    /// <summary>
    /// Exception for communication failures. It is a CommonException whose ErrorCode is the
    /// CommonCommunicationErrorCode value (or a number reported by the radio) and whose ErrorId
    /// is the code's name (or the ID given with the number).
    /// </summary>
    [Serializable]
    public class CommonCommunicationException : CommonException
    {
        /// <summary>
        /// Creates the exception with the GeneralFailure code.
        /// </summary>
        public CommonCommunicationException()
            : this(CommonCommunicationErrorCode.GeneralFailure)
        {
        }

        /// <summary>
        /// Creates the exception for a code, with a message built from the code.
        /// </summary>
        public CommonCommunicationException(CommonCommunicationErrorCode errorCode)
            : base((int)errorCode, errorCode.ToString(), BuildMessage(errorCode), null)
        {
        }

        /// <summary>
        /// Creates the exception for a code with a message of the caller's.
        /// </summary>
        public CommonCommunicationException(CommonCommunicationErrorCode errorCode, string message)
            : base((int)errorCode, errorCode.ToString(), message, null)
        {
        }

        /// <summary>
        /// Creates the exception for a code, wrapping the exception that caused it.
        /// </summary>
        public CommonCommunicationException(CommonCommunicationErrorCode errorCode, Exception innerException)
            : base((int)errorCode, errorCode.ToString(), BuildMessage(errorCode), innerException)
        {
        }

        /// <summary>
        /// Creates the exception for a numeric code with its error ID, for codes that are not in
        /// CommonCommunicationErrorCode (numbers from the radio or from validation rules) or that
        /// were already turned into a number and a name.
        /// </summary>
        public CommonCommunicationException(int errorCode, string errorId)
            : base(errorCode, errorId, null, null)
        {
        }

        private static string BuildMessage(CommonCommunicationErrorCode errorCode)
        {
            return string.Format(CultureInfo.InvariantCulture, "Communication error {0} ({1}).", errorCode, (int)errorCode);
        }
    }
}
