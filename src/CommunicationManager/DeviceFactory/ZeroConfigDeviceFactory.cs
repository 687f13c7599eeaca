/*
 * Abstract base for zero-config device factories. It sets the PID list to the USB and Wi-Fi
 * identifiers and maps the two supported connect modes onto zero-config connection types.
 */
using System;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;

namespace Pritatro.Common.Communication.CommunicationManager.DeviceFactory
{
    public abstract class ZeroConfigDeviceFactory : LDTDeviceFactory
    {
        protected ZeroConfigDeviceFactory(
             IObserver observer,
             ICommunicationManager communicationManager,
             ICommunicationPipeFactory communicationPipeFactory,
             ISequenceManagerFactory sequenceManagerFactory)
            : base(observer, communicationManager, communicationPipeFactory, sequenceManagerFactory)
        {
            // Assigned after the base constructor has run, so this list replaces any value the
            // base set.
            PIDList = new[] { "USB_RC", "WiFi_RC" };
        }

        /// <summary>
        /// USBRestricted maps to ZeroConfigUSBRestricted and WiFi maps to ZeroConfigWiFi; any other
        /// mode throws ArgumentOutOfRangeException.
        /// </summary>
        public static Pritatro.Common.Communication.CommonUtil.ConnectionType GetConnectionType(LDTConnectMode connectMode)
        {
            switch (connectMode)
            {
                case LDTConnectMode.USBRestricted:
                    return Pritatro.Common.Communication.CommonUtil.ConnectionType.ZeroConfigUSBRestricted;
                case LDTConnectMode.WiFi:
                    return Pritatro.Common.Communication.CommonUtil.ConnectionType.ZeroConfigWiFi;
                default:
                    throw new ArgumentOutOfRangeException("connectMode", string.Format("Not supported connection method: {0}", connectMode));
            }
        }
    }
}
