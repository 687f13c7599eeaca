using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// How a device is reached: the kind of link, its address and instance, the port or path, the
    /// open session and the credentials the secure pipes use.
    /// </summary>
    [DataContract]
    public class ConnectionInfo
    {
        [DataMember]
        public ConnectionType ConnectionType { get; set; }

        /// <summary>
        /// The link used for over-the-air programming (Wi-Fi, wired, AMP).
        /// </summary>
        [DataMember]
        public OTAPConnectionType OtapConnectionType { get; set; }

        /// <summary>
        /// The address the device answers on, usually its IP address; the device factories match
        /// devices by it.
        /// </summary>
        [DataMember]
        public string UniqueAddress { get; set; }

        /// <summary>
        /// The system's device instance id of the adapter or port.
        /// </summary>
        [DataMember]
        public string DeviceInstance { get; set; }

        /// <summary>
        /// The port name, path or port number the pipe opens.
        /// </summary>
        [DataMember]
        public string Location { get; set; }

        /// <summary>
        /// True to use TLS-PSK, false for plain; null when the radio did not say.
        /// </summary>
        [DataMember]
        public bool? TlsPsk { get; set; }

        /// <summary>
        /// Whether the radio can take TLS-PSK; null when the radio did not say.
        /// </summary>
        [DataMember]
        public bool? IsTlsPskCompatible { get; set; }

        /// <summary>
        /// The session open on the device; kept when the connection info is rebuilt.
        /// </summary>
        [DataMember]
        public ushort SessionID { get; set; }

        /// <summary>
        /// Seconds of inactivity after which the radio ends the session; 0 or less for the default.
        /// </summary>
        [DataMember]
        public int InactivityTimeout { get; set; }

        /// <summary>
        /// The credentials of a device that has a single set (for example a remote PCR password).
        /// </summary>
        [DataMember]
        public AuthenticationInfo AuthInfo { get; set; }

        /// <summary>
        /// The credentials tried in turn by the secure pipes.
        /// </summary>
        [DataMember]
        public List<AuthenticationInfo> AuthInfoList { get; set; }
    }
}
