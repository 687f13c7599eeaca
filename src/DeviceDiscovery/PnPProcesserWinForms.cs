/*
 * Declares two internal parameterless delegate types returning void for plug-and-play processing.
 */
using System.Timers;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;

using Microsoft.Win32;

using Pritatro.Common.Communication;

using Pritatro.Common.Communication.DeviceDiscovery;

namespace Pritatro.Common.Communication.DeviceDiscovery
{
    #region Delegates
    internal delegate void PnPMessageProcesser();
    internal delegate void PnPReceiver();
    #endregion Delegates
}
