/*
 * Static factory methods for RCMP message executors over a pipe. The plain executor is used by the
 * ASTRO CPS and file creators. The OTAP and Wi-Fi variants also take an inactivity timeout, and
 * the Wi-Fi one is fed by the Wi-Fi sequence manager creator.
 */
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.IshHandler;

namespace Pritatro.Common.Communication.CommunicationManager
{
    internal class newRcmpMessageExecutor
    {
        public static RcmpMessageExecutor newRMessageExecutor(ICommunicationPipe commPipe)
        {
            return new RcmpMessageExecutor(commPipe);
        }

        public static AstroOtapRcmpMessageExecutor newAstroOtapRMessageExecutor(ICommunicationPipe commPipe, int inactivityTimeout)
        {
            return new AstroOtapRcmpMessageExecutor(commPipe, inactivityTimeout);
        }

        public static AstroWiFiRcmpMessageExecutor newAstroWiFiRMessageExecutor(ICommunicationPipe commPipe, int inactivityTimeout)
        {
            return new AstroWiFiRcmpMessageExecutor(commPipe, inactivityTimeout);
        }
    }
}
