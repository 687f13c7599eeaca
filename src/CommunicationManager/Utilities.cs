using System.Net;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// What the pipe creators read from a device's connection info.
    /// </summary>
    internal static class Utilities
    {
        /// <summary>
        /// The device's IP address, which its connection info keeps as the unique address.
        /// </summary>
        public static IPAddress GetIPAddress(DeviceInfo deviceInfo)
        {
            return IPAddress.Parse(deviceInfo.ConnectionInfo.UniqueAddress);
        }

        /// <summary>
        /// The local UDP port of the device's FxP pipe: 0, so that each device's pipe is bound to a
        /// free port of its own and several radios can be reached at once.
        /// </summary>
        public static int GetFxPPort(DeviceInfo deviceInfo)
        {
            return 0;
        }
    }
}
