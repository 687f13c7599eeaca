/*
 * Contract for a device detector: callers Start and Stop it, subscribe to its attach and detach
 * events, and pass raw PnP messages to DeviceChanged.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;

using Pritatro.Common.Communication;


namespace Pritatro.Common.Communication.DeviceDiscovery
{
    public interface IDeviceDetector
    {
        DeviceDetectorType DetectorType { get; }

        bool Start();

        void Stop();

        event DeviceEventHandler deviceAttached;

        event DeviceEventHandler deviceDetached;

        bool DeviceChanged(OriginalPnPMsg pnpMsg);
    }
}
