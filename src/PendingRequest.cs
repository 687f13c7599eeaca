/*
 * Tracks one outstanding request packet while a caller waits for its acknowledgement and its
 * response, each signalled through its own auto-reset event. The pool creates one per transaction
 * ID. Receive-side code stores each arriving packet and sets the event, and the waiting caller
 * reads the packet before the entry is removed and disposed.
 */
using CommonCommunicationError;
using System;
using System.Threading;

namespace Pritatro.Common.Communication
{
    using TransactionID = UInt16;
    internal class PendingRequest : IDisposable
    {
        private bool disposed = false;

        public AutoResetEvent RequestAckWaitHandle { get; private set; }
        public AutoResetEvent ResponseWaitHandle { get; private set; }
        public XnlPacket RequestPacket { get; private set; }
        public XnlPacket RequestAckPacket { get; set; }
        public XnlPacket ResponsePacket { get; set; }

        /// <summary>
        /// This comes from the request packet's transaction ID, which the pool uses as its
        /// dictionary key.
        /// </summary>
        public ushort TransactionID
        {
            get { return RequestPacket.transactionID; }
        }

        public PendingRequest(XnlPacket requestPacket)
        {
            this.RequestAckWaitHandle = new AutoResetEvent(false);
            this.ResponseWaitHandle = new AutoResetEvent(false);
            this.RequestAckPacket = null;
            this.ResponsePacket = null;

            this.RequestPacket = requestPacket;
        }

        ~PendingRequest()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer passes false, so only an explicit Dispose releases the two wait handles.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    RequestAckWaitHandle.Dispose();
                    ResponseWaitHandle.Dispose();
                }
                // Flag us as disposed.
                this.disposed = true;
            }
        }
    }
}
