/*
 * Represents a connection whose close has begun. Incoming packets are dropped and a repeated Close
 * only logs, while Send and the open methods fall to the base and throw NotImplementedException.
 */
using Pritatro.Common.Communication.CommonUtil;
using CommonCommunicationError;

namespace Pritatro.Common.Communication.RUDP.States
{
    internal class RUDPCloseWaitState : RUDPStateBase
    {
        private static IRUDPState _singleton;

        public static IRUDPState Instance()
        {
            if (_singleton == null)
            {
                _singleton = new RUDPCloseWaitState();
            }
            return _singleton;
        }

        private RUDPCloseWaitState()
        {
            SockState = RUDPSockState.CLOSE_WAIT;
        }

        /// <summary>
        /// Every packet type is discarded without reply.
        /// </summary>
        public override void Receive(RUDPConnection connection, RUDPPacket packet)
        {
        }

        public override void Close(RUDPConnection connection)
        {
            TraceLogger.Instance.WriteVerbose("RUDP: repeat call Close in CLOSE_WAIT state...");
        }
    }
}
