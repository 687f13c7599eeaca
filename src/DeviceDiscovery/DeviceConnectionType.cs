/*
 * Declares a bit-flag set of device connection kinds. Each value is a distinct power of two, so
 * several kinds can be combined with bitwise OR and tested with AND.
 */
using System;
using System.Windows.Forms;
using System.Timers;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using Microsoft.Win32;

using Pritatro.Common.Communication;

using Pritatro.Common.Communication.DeviceDiscovery;

namespace Pritatro.Common.Communication.DeviceDiscovery
{
    #region Enum declaration
    /// <summary>
    /// Flags makes ToString list combined members; for example PM_USB_MODEM | PM_SERIAL_PORT
    /// (0x005) prints both names.
    /// </summary>
    [Flags]
    enum DeviceConnectionType
    {
        None = 0x000,           //0000 0000 0000
        PM_USB_MODEM = 0x001,   //0000 0000 0001
        PM_MODEM = 0x002,       //0000 0000 0010
        PM_SERIAL_PORT = 0x004, //0000 0000 0100
        PM_USB_NET = 0x008      //0000 0000 1000
    }
    #endregion Enum declaration
}
