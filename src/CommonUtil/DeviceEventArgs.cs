using System;
using System.Runtime.Serialization;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// Carries the info of a device that was connected or lost, to local handlers and to the
    /// discovery service's callbacks.
    /// </summary>
    [DataContract]
    public class DeviceEventArgs : EventArgs
    {
        public DeviceEventArgs(DeviceInfo deviceInfo)
        {
            DeviceInfo = deviceInfo;
        }

        [DataMember]
        public DeviceInfo DeviceInfo { get; private set; }
    }
}
