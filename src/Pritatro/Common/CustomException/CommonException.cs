using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Pritatro.Common.CustomException
{
    /// <summary>
    /// Base exception of the library. It carries a numeric error code, which callers compare with
    /// plain numbers and with the CommonErrorCode constants, and a text error ID for the logs.
    /// The communication and general exceptions derive from it, so catching CommonException
    /// catches them all.
    /// </summary>
    [Serializable]
    public class CommonException : Exception
    {
        private const string ErrorCodeSerializedName = "ErrorCode";
        private const string ErrorIdSerializedName = "ErrorId";

        /// <summary>
        /// Creates the exception for a code; the ID is the code's number.
        /// </summary>
        public CommonException(int errorCode)
            : this(errorCode, null, null, null)
        {
        }

        /// <summary>
        /// Creates the exception for a code with a message of the caller's.
        /// </summary>
        public CommonException(int errorCode, string message)
            : this(errorCode, null, message, null)
        {
        }

        /// <summary>
        /// Creates the exception for a code, wrapping the exception that caused it.
        /// </summary>
        public CommonException(int errorCode, Exception innerException)
            : this(errorCode, null, null, innerException)
        {
        }

        /// <summary>
        /// Used by the derived exceptions. A null ID becomes the code's number and a null message
        /// becomes a plain one built from the ID and the code.
        /// </summary>
        protected CommonException(int errorCode, string errorId, string message, Exception innerException)
            : base(message ?? BuildMessage(errorCode, errorId), innerException)
        {
            this.ErrorCode = errorCode;
            this.ErrorId = errorId ?? errorCode.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Restores the code and ID; needed because the WCF contracts in 014 name this type as a
        /// fault detail.
        /// </summary>
        protected CommonException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.ErrorCode = info.GetInt32(ErrorCodeSerializedName);
            this.ErrorId = info.GetString(ErrorIdSerializedName);
        }

        /// <summary>
        /// The numeric error code.
        /// </summary>
        public int ErrorCode { get; private set; }

        /// <summary>
        /// The text error ID, for example the name of the code.
        /// </summary>
        public string ErrorId { get; private set; }

        /// <summary>
        /// Stores the code and ID together with the base exception state.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(ErrorCodeSerializedName, this.ErrorCode);
            info.AddValue(ErrorIdSerializedName, this.ErrorId);
        }

        private static string BuildMessage(int errorCode, string errorId)
        {
            if (string.IsNullOrEmpty(errorId))
            {
                return string.Format(CultureInfo.InvariantCulture, "Error {0}.", errorCode);
            }
            return string.Format(CultureInfo.InvariantCulture, "Error {0} ({1}).", errorId, errorCode);
        }
    }
}
