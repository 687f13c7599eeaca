/*
 * Raises device connected and lost notifications through two settable delegate properties, passing
 * itself as sender and wrapping the device in DeviceEventArgs; subclasses call the protected
 * methods.
 */
using System;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;

namespace Pritatro.Common.Communication.CommunicationManager
{
    public class DeviceEventHandler : IDeviceEventHandler
    {
        public EventHandler<DeviceEventArgs> DeviceConnectedEventHandler { get; set; }
        public EventHandler<DeviceEventArgs> DeviceLostEventHandler { get; set; }

        protected virtual void OnDeviceConnected(DeviceInfo deviceInfo)
        {
            // With no handler assigned, the notification is dropped silently.
            if (DeviceConnectedEventHandler != null)
            {
                DeviceConnectedEventHandler(this, new DeviceEventArgs(deviceInfo));
            }
        }

        protected virtual void OnDeviceLost(DeviceInfo deviceInfo)
        {
            if (DeviceLostEventHandler != null)
            {
                DeviceLostEventHandler(this, new DeviceEventArgs(deviceInfo));
            }
        }
    }
}
