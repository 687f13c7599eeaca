#region Using Directives

using System;

using CommonCommunicationError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.Rcmp;

#endregion

namespace Pritatro.Common.Communication.IshHandler
{
    /// <summary>
    /// this class adapt rcmpmessage to communication services 
    /// </summary>
    public class RcmpMessageExecutor : MessageExecutorBase, IDisposable
    {
        #region Fields
        /// <summary>
        /// The default communication time out
        /// </summary>
        private const int DefaultCommTimeout = 90000;

        /// <summary>
        /// indicate whether this object has been releases
        /// </summary>
        private Boolean m_IsDisposed = false;
        #endregion

        #region Constuctor & Destruction
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="commPipe"></param>
        public RcmpMessageExecutor(ICommunicationPipe commPipe)
        {
            // The pipe is only stored here; nothing in this class closes or disposes it.
            CommPipe = commPipe;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~RcmpMessageExecutor()
        {
            // Runs only when Dispose() was never called, because Dispose() suppresses
            // finalization.
            Dispose(false);
        }

        /// <summary>
        /// Disposes this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization after Dispose(true) keeps the finalizer from running a
            // second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose this instance. 
        /// </summary>
        /// <param name="isDisposing">if set to <c>true</c> [is disposing].</param>
        protected virtual void Dispose(Boolean isDisposing)
        {
            // Repeated calls are no-ops. Only the flag is set, so nothing else is released here.
            if(!m_IsDisposed)
            {
                m_IsDisposed = true;
            }
        } // Dispose(bool isDisposing)
        #endregion

        protected override void validateSendBuffer(byte[] sendBuffer, int length)
        {
            // Only the length is checked: zero or negative is rejected with a format error, and
            // the buffer contents are not inspected.
            if( length <= 0 )
                throw new CommonCommunicationException(CommonCommunicationErrorCode.ASTRORCMPMESSAGE_GETREQUESTLEN_FORMAT);
        }

        protected override void preSendMessage(IMessage msg)
        {
            if ( null == msg ) throw new ArgumentNullException("msg", "preSendASTRORcmpMessage");

            // A ReadTimeout of 0 counts as unset and becomes 90000 ms (90 s). Any other value the
            // caller set, including a negative one, is left as is.
            if (msg.ReadTimeout == 0)
            {
                msg.ReadTimeout = DefaultCommTimeout;
            }
        }
    }
}
