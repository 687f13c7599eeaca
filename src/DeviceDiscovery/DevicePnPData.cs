/*
 * Declares the event handler signature for device messages and the enums for connect modes,
 * plug-and-play actions, radio states and detector kinds used in device discovery.
 */
using System;
using System.Windows.Forms;
using System.Timers;
using System.Net.NetworkInformation;
using System.Windows;

using Pritatro.Common.Communication;

namespace Pritatro.Common.Communication.DeviceDiscovery
{
    #region delegate declaration
    public delegate void DeviceEventHandler(object sender, DeviceMsgEventArgs e);
    #endregion delegate declaration

    #region Enum declaration
    public enum LDTConnectMode
    {
        USB = 0,
        WIFI = 1,
        /// <summary>
        /// These aliases share values with other members (USBRestricted == USB, WiFi == WIFI), so a
        /// switch cannot use both names of a pair as separate cases.
        /// </summary>
        USBRestricted = USB,
        WiFi = WIFI
    }

    public enum DevPnPAction : byte
    {
        DeviceStatusUnknow = 0,
        DeviceAttached = 1,
        DeviceDetached = 2,
        /// <summary>
        /// DEVICE_ATTACHED equals DeviceAttached (1), so ToString on that value may return either
        /// name.
        /// </summary>
        DEVICE_ATTACHED = DeviceAttached
    }

    public enum UDPDeviceConnectionMode
    {
        Wireless = 0,
        Wired = 1
    }

    public enum LDTRadioStatus
    {
        Attached = 0,
        Detaching = 1,
        Detached = 2
    }

    public enum DeviceDetectorType
    {
        Unknown = 0,
        VCOMDetector = 1,
        RNDISDetector = 2,
        PCRRemoteDeviceDetector = 3,
        PBBDeviceDetector = 4,
        DNSSDDetector = 5,
        LTEDetector = 6,
        VirtualDeviceDetector = 255
    }
    #endregion Enum declaration
}
