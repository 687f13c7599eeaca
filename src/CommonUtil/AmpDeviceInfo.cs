using System;
using System.Runtime.Serialization;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// Extended device info of an AMP radio, which has an application processor (AP) and a
    /// baseband processor (BP); it adds the inventory fields of both to the Astro ones.
    /// </summary>
    [DataContract]
    public class AmpDeviceInfo : AstroDeviceInfo
    {
        /// <summary>
        /// The processor the info was read from.
        /// </summary>
        [DataMember]
        public global::ProcessorType ProcessorType { get; set; }

        [DataMember]
        public string BpFirmwareVersion { get; set; }

        [DataMember]
        public string PhysicalSerialNumber { get; set; }

        [DataMember]
        public string ElectronicSerialNumber { get; set; }

        [DataMember]
        public byte Region { get; set; }

        [DataMember]
        public string IMEI2 { get; set; }

        [DataMember]
        public string BluetoothMacAddress { get; set; }

        [DataMember]
        public string ApWifiMacAddress { get; set; }

        [DataMember]
        public int ActiveCodeplugNumber { get; set; }

        /// <summary>
        /// The radio's out-of-box state as its inventory reports it.
        /// </summary>
        [DataMember]
        public string RadioOobState { get; set; }

        /// <summary>
        /// The last set job run on the radio; Guid.Empty when none or unreadable.
        /// </summary>
        [DataMember]
        public Guid LastSetJobUuid { get; set; }
    }
}
