/*
 * Only tags a connection with SYN_RCVD; every operation falls to the base and throws.
 */
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.RUDP.States
{
    internal class RUDPSynRcvdState : RUDPStateBase
    {
        public RUDPSynRcvdState()
        {
            SockState = RUDPSockState.SYN_RCVD;
        }
    }
}
