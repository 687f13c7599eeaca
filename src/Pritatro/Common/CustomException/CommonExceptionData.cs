using System.Runtime.Serialization;

namespace Pritatro.Common.CustomException
{
    /// <summary>
    /// Fault detail of the WCF service contracts: the code, error ID and message of the
    /// CommonException that ended an operation.
    /// </summary>
    [DataContract]
    public class CommonExceptionData
    {
        /// <summary>
        /// CommonException.ErrorCode.
        /// </summary>
        [DataMember]
        public int ErrorCode { get; set; }

        /// <summary>
        /// CommonException.ErrorId.
        /// </summary>
        [DataMember]
        public string ErrorId { get; set; }

        /// <summary>
        /// The exception message.
        /// </summary>
        [DataMember]
        public string Message { get; set; }
    }
}
