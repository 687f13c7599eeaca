/*
 * Matches incoming acknowledgement and response packets to the requests waiting for them, keyed by
 * transaction ID. A sender registers its packet with Add. Receive-side code calls
 * RequestAckReceived or ResponseReceived to store the packet and set the matching event. The
 * sender blocks in GetRequestAck or GetResponse until that event fires or the timeout ends.
 * Dictionary access goes through one lock, while the waits run outside it so the receive side can
 * take the lock and deliver; an entry whose wait times out stays until Remove is called.
 */
using CommonCommunicationError;
using System;
using System.Collections.Generic;

namespace Pritatro.Common.Communication
{
    using TransactionID = UInt16;
    internal class PendingRequestsPool : IDisposable
    {
        private bool disposed = false;

        /// <summary>
        /// Holds at most one pending request per transaction ID; a second Add with the same ID is
        /// ignored and the first entry is kept.
        /// </summary>
        private readonly Dictionary<TransactionID, PendingRequest> pool
            = new Dictionary<TransactionID, PendingRequest>();

        private readonly object sync = new object();

        public PendingRequestsPool()
        {
        }

        ~PendingRequestsPool()
        {
            Dispose(false);
        }

        public void Add(XnlPacket request)
        {
            lock (sync)
            {
                // add only if no request with this id is pending.
                if (pool.ContainsKey(request.transactionID) == false)
                {
                    PendingRequest pendingRequest = null;

                    try
                    {
                        pendingRequest = new PendingRequest(request);
                        XnlTrace.WriteLine("Pending request " + request.ToString() + " added!");
                        // Clearing the local after the dictionary takes ownership means the
                        // finally block disposes the new entry only when logging or Dictionary.Add
                        // throws.
                        pool.Add(pendingRequest.TransactionID, pendingRequest);
                        pendingRequest = null;
                    }
                    finally
                    {
                        if (pendingRequest != null)
                        {
                            pendingRequest.Dispose();
                        }
                    }
                }
            }
        }

        public void Remove(TransactionID id)
        {
            lock (sync)
            {
                if (pool.ContainsKey(id))
                {
                    PendingRequest pendingRequest = pool[id];
                    pool.Remove(id);
                    pendingRequest.Dispose();
                    XnlTrace.WriteLine("Pending request " + id.ToString() + " removed!");
                }
            }
        }

        public void ResponseReceived(XnlPacket response)
        {
            lock (sync)
            {
                XnlTrace.WriteLine("Pending request recieve response:  " + response.ToString());
                PendingRequest request = Get(response.transactionID);

                // Only the first response is kept; a later packet with the same ID, or one whose
                // ID has no registered request, is dropped.
                if ((request != null) && (request.ResponsePacket == null))
                {
                    request.ResponsePacket = response;
                    XnlTrace.WriteLine("Pending request recieve response set: " + response.ToString());
                    request.ResponseWaitHandle.Set();
                }
            }
        }

        public void RequestAckReceived(XnlPacket ack)
        {
            lock (sync)
            {
                XnlTrace.WriteLine("Pending request recieve request ack:  " + ack.ToString());
                PendingRequest request = Get(ack.transactionID);

                // The ack is accepted only once, only for XCMP requests, and only when it is
                // addressed back to the request's source address; any other ack is ignored.
                if ((request != null)
                    && (request.RequestAckPacket == null)
                    && (request.RequestPacket.protocolID == XnlProtocol.Xcmp)
                    && (request.RequestPacket.sourceAddress == ack.destinationAddr)
                    )
                {
                    XnlTrace.WriteLine("Pending request recieve request ack set:  " + ack.ToString());
                    request.RequestAckPacket = ack;
                    if (!request.RequestAckWaitHandle.Set())
                    {
                        throw new CommonCommunicationException(CommonCommunicationErrorCode.WaitableEventFailedToSet);
                    }
                }
            }
        }

        /// <summary>
        /// The lookup is locked but the wait is not, so ResponseReceived can take the lock and set
        /// the event meanwhile. The auto-reset event stays signalled until a wait consumes it, so a
        /// response that arrived before this call still returns at once; a timeout of -1 waits
        /// without limit. On timeout this returns null and leaves the entry registered. On success
        /// the entry is removed and its handles disposed, so a second call for the same ID throws
        /// XnlNoReturnData.
        /// </summary>
        public XnlPacket GetResponse(UInt16 requireTransitionID, int timeout)
        {
            PendingRequest request = null;

            lock (sync)
            {
                XnlTrace.WriteLine("Main thread getResponse:  " + requireTransitionID.ToString());
                request = Get(requireTransitionID);

                if (request == null)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.XnlNoReturnData);
                }
            }

            XnlPacket response = null;

            if ((request.ResponseWaitHandle.WaitOne(timeout) == true)
                && (request.ResponsePacket != null)
                )
            {
                response = request.ResponsePacket;
                Remove(requireTransitionID);
            }

            return response;
        }

        /// <summary>
        /// Waits the same way as GetResponse but never removes the entry, so the caller can go on
        /// to wait for the response on the same transaction ID; returns null if the wait times out.
        /// </summary>
        public XnlPacket GetRequestAck(UInt16 requireTransitionID, int timeout)
        {
            PendingRequest request = null;

            lock (sync)
            {
                XnlTrace.WriteLine("Main thread GetRequestAck:  " + requireTransitionID.ToString());
                request = Get(requireTransitionID);

                if (request == null)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.XnlNoReturnData);
                }
            }

            XnlPacket requestAck = null;

            if ((request.RequestAckWaitHandle.WaitOne(timeout) == true)
                && (request.RequestAckPacket != null))
            {
                XnlTrace.WriteLine("Main thread GetRequestAck done!:  " + request.RequestAckPacket.ToString());
                requestAck = request.RequestAckPacket;
            }

            return requestAck;
        }

        private void Clear()
        {
            lock (sync)
            {
                foreach (PendingRequest request in pool.Values)
                {
                    request.Dispose();
                }

                pool.Clear();
            }
        }

        /// <summary>
        /// Callers that already hold the lock can call this because Monitor locks are reentrant.
        /// </summary>
        private PendingRequest Get(TransactionID id)
        {
            lock (sync)
            {

                if (pool.ContainsKey(id))
                {
                    return pool[id];
                }

                return null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose clears the pool and disposes every pending entry; the finalizer
        /// path just sets the flag.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    Clear();
                }
                // Flag us as disposed.
                this.disposed = true;
            }
        }
    }

}
