using System;
using System.Runtime.Serialization;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// Carries the device that switched over to the configuration of a session, and that session,
    /// to the discovery service's callbacks.
    /// </summary>
    [DataContract]
    public class SwitchOverEventArgs : EventArgs
    {
        public SwitchOverEventArgs(DeviceInfo deviceInfo, ushort sessionID)
        {
            DeviceInfo = deviceInfo;
            SessionID = sessionID;
        }

        [DataMember]
        public DeviceInfo DeviceInfo { get; private set; }

        [DataMember]
        public ushort SessionID { get; private set; }
    }
}
