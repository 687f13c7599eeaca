using System;
using CommonCommunicationError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.CustomException;

namespace Pritatro.Common.Communication.TLS
{
    /// <summary>
    /// Turns a failed handshake into the exception a pipe throws: the project's own exceptions
    /// pass as they are, any other becomes ConnectTransportSecurityLayerFailed with it inside.
    /// </summary>
    public abstract class SecurityExceptionHandler
    {
        /// <summary>
        /// The link named in the log.
        /// </summary>
        protected abstract string LinkName { get; }

        public virtual Exception Handle(Exception exception)
        {
            TraceLogger.Instance.WriteError("{0} TLS handshake failed: {1}", LinkName, exception.Message);
            if (exception is CommonException)
            {
                return exception;
            }

            return new CommonCommunicationException(CommonCommunicationErrorCode.ConnectTransportSecurityLayerFailed, exception);
        }
    }
}
