/*
 * Hands out 16-bit session ids that are unique among those currently held. It does this through
 * one shared instance whose set of issued ids is guarded by a single static lock.
 * GenerateNewUnqiueID draws random candidates until one is free, records it and returns it.
 * ReturnID takes an id out of the set so it can be issued again.
 */
using System;
using System.Collections.Generic;
using CommonCommunicationError;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.CommunicationManager
{
    public class SessionIdGenerator
    {
        private static readonly SessionIdGenerator generator = new SessionIdGenerator();
        private static readonly Object sync = new Object();
        private const int MaxRetry = 10000;

        private readonly HashSet<UInt16> sessionIDs = new HashSet<UInt16>();
        private readonly Random random = new Random();
        public HashSet<UInt16> GetSessionID { get { return sessionIDs; } }
        private SessionIdGenerator() { }
        public static SessionIdGenerator Instance { get { return generator; } }

        internal UInt16 GenerateNewUnqiueID(UInt16 differentSessionID = 0, UInt16 min = 1)
        {
            lock (sync)
            {
                // Only 1 or 2 are accepted as the lowest id, so 0 is never issued.
                if (min != 1 && min != 2)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.InvalidSessionIdRange);
                }
                UInt16 sessionId = 0;
                int retry = 0;
                do
                {
                    // Random.Next excludes its upper bound, so candidates run from min to 65534,
                    // and 65535 is never issued.
                    sessionId = (ushort)random.Next(min, 65535);
                    retry++;
                    // A candidate equal to differentSessionID is also rejected. For example, with
                    // differentSessionID 7, a draw of 7 is retried even when 7 is free.
                    if (!sessionIDs.Contains(sessionId) && sessionId != differentSessionID)
                    {
                        break;
                    }
                } while (retry < MaxRetry);

                // Using up the retry budget without a free id reports the same error code as an
                // invalid min.
                if (sessionIDs.Contains(sessionId) || sessionId == differentSessionID)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.InvalidSessionIdRange);
                }

                sessionIDs.Add(sessionId);
                return sessionId;
            }
        }

        public void ReturnID(UInt16 ID)
        {
            lock (sync)
            {
                // Returning an id that was never issued, or was already returned, has no effect.
                if (sessionIDs.Contains(ID))
                {
                    sessionIDs.Remove(ID);
                    TraceLogger.Instance.WriteVerbose("Session id {0} returned.", ID);
                }
            }

        }
    }
}
