using System;
using System.Collections.Generic;

namespace Pritatro.Common.Communication.DeviceDiscovery
{
    /// <summary>
    /// What a detector reports: whether devices came or went, and the radio profiles of them
    /// (listeners may replace an entry by the device info built from it).
    /// </summary>
    public class DeviceMsgEventArgs : EventArgs
    {
        public DeviceMsgEventArgs()
        {
            RadioInfoSet = new List<object>();
        }

        public DevPnPAction PnPAction { get; set; }

        public List<object> RadioInfoSet { get; private set; }
    }
}
