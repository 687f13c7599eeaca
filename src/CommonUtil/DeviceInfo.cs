using System.Runtime.Serialization;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// What the library knows of one connected device: its identity, versions, state and how it is
    /// reached. The family classes add what their radios report. It crosses the discovery service
    /// contract, so every family class is a known type.
    /// </summary>
    [DataContract]
    [KnownType(typeof(ExtendedDeviceInfo))]
    [KnownType(typeof(PCRDeviceInfo))]
    [KnownType(typeof(AstroDeviceInfo))]
    [KnownType(typeof(AmpDeviceInfo))]
    [KnownType(typeof(PBBDeviceInfo))]
    [KnownType(typeof(TetraDeviceInfo))]
    public class DeviceInfo
    {
        /// <summary>
        /// How the device is connected and reached (address, instance, credentials). A new info
        /// starts with an empty one, which the factories and sequence managers fill in.
        /// </summary>
        [DataMember]
        public ConnectionInfo ConnectionInfo { get; set; } = new ConnectionInfo();

        [DataMember]
        public ProductFamily Family { get; set; }

        /// <summary>
        /// The id the device is known by in the manager: a physical location, CPU id or serial.
        /// </summary>
        [DataMember]
        public string RadioID { get; set; }

        [DataMember]
        public string SerialNumber { get; set; }

        [DataMember]
        public string ModelNumber { get; set; }

        [DataMember]
        public string TanapaNumber { get; set; }

        [DataMember]
        public string SoftwareVersion { get; set; }

        [DataMember]
        public string CodeplugVersion { get; set; }

        [DataMember]
        public string IMEI { get; set; }

        [DataMember]
        public RadioState RadioState { get; set; }

        /// <summary>
        /// Where the radio keeps its codeplug; the pipe and sequence-manager factories choose by it.
        /// </summary>
        [DataMember]
        public RadioStorage RadioStorage { get; set; }

        /// <summary>
        /// True to write the codeplug compressed rather than in plain blocks.
        /// </summary>
        [DataMember]
        public bool UseCompress { get; set; }
    }
}
