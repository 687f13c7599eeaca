using System;
using System.Runtime.Serialization;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// Extended device info of a PCR radio or repeater: the versions, region and dates read over
    /// XCMP, or the inventory read over HTTP.
    /// </summary>
    [DataContract]
    public class PCRDeviceInfo : ExtendedDeviceInfo
    {
        /// <summary>
        /// True for the master repeater of a remote site.
        /// </summary>
        [DataMember]
        public bool Master { get; set; }

        [DataMember]
        public string UUID { get; set; }

        [DataMember]
        public string PsdtVersion { get; set; }

        /// <summary>
        /// The codeplug region; compared with the CPRegion values.
        /// </summary>
        [DataMember]
        public byte Region { get; set; }

        [DataMember]
        public string BootloaderVersion { get; set; }

        [DataMember]
        public string L3BootloaderVersion { get; set; }

        [DataMember]
        public string KernelVersion { get; set; }

        [DataMember]
        public string ConfigurationVersion { get; set; }

        /// <summary>
        /// The total memory the codeplug may use.
        /// </summary>
        [DataMember]
        public int AvailableMemory { get; set; }

        /// <summary>
        /// The physical serial number (as hex text when read from the radio status).
        /// </summary>
        [DataMember]
        public string PhysicalSerialNumber { get; set; }

        [DataMember]
        public string ElectronicSerialNumber { get; set; }

        /// <summary>
        /// The first byte of the SMA date status.
        /// </summary>
        [DataMember]
        public byte SMADate { get; set; }

        /// <summary>
        /// The first byte of the warranty date status.
        /// </summary>
        [DataMember]
        public byte WarrantyDate { get; set; }

        /// <summary>
        /// True when the radio answered the CLL capability query.
        /// </summary>
        [DataMember]
        public bool IsCLLCapable { get; set; }

        [DataMember]
        public string BpFirmwareVersion { get; set; }

        [DataMember]
        public string IMEI2 { get; set; }

        [DataMember]
        public string BluetoothMacAddress { get; set; }

        [DataMember]
        public string ApWifiMacAddress { get; set; }

        /// <summary>
        /// The radio's out-of-box state as its inventory reports it.
        /// </summary>
        [DataMember]
        public string RadioOobState { get; set; }

        [DataMember]
        public Guid LastSetJobUuid { get; set; }

        /// <summary>
        /// The radio's password status, where its family reports one.
        /// </summary>
        [DataMember]
        public PasswordStatus PasswordStatus { get; set; }
    }
}
