/*
 * Tags a connection with LISTEN. It overrides nothing, so each operation in this state throws
 * NotImplementedException from the base.
 */
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.RUDP.States
{
    internal class RUDPListenState : RUDPStateBase
    {
        private static IRUDPState _singleton;

        public static IRUDPState Instance()
        {
            if (_singleton == null)
            {
                _singleton = new RUDPListenState();
            }
            return _singleton;
        }

        public RUDPListenState()
        {
            SockState = RUDPSockState.LISTEN;
        }
    }
}
