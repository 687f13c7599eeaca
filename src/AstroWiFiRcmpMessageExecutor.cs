/*
 * Message executor for WiFi radios that keeps all of the base OTAP behaviour and only stores a
 * scaled receive timeout.
 */
using System;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Astro Wifi communication frame executor
    /// </summary>
    public class AstroWiFiRcmpMessageExecutor : AstroOtapRcmpMessageExecutor
    {
        private readonly int WifiReceiveTimeout = 60000;

        public AstroWiFiRcmpMessageExecutor(ICommunicationPipe commPipe,
            Int32 inactivityTimeout)
            : base(commPipe, inactivityTimeout)
        {
            // The timeout is scaled by 1000. For example, 60 gives 60000, the same value as the
            // field's initializer.
            WifiReceiveTimeout = inactivityTimeout * 1000;
        }
    }
}
