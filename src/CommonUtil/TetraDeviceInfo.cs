using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Force.DeepCloner;
using Pritatro.Common.Communication.TetraUtility;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// Extended device info of a Tetra radio: its USB placement, the identity read from the radio
    /// (CPU id, TEI, ISSI, home MCC/MNC, hardware id) and what the sequence managers cache of it
    /// (flash pack slots and headers, hardware configuration, DUP and ARP blocks). The sequence
    /// managers hand out clones, so a caller cannot change their cache.
    /// </summary>
    [DataContract]
    public class TetraDeviceInfo : ExtendedDeviceInfo, ICloneable
    {
        /// <summary>
        /// Number of flash pack slots; slot i starts i slot sizes past the first.
        /// </summary>
        private const int FlashPackSlotsNumber = 128;

        #region USB placement

        /// <summary>
        /// The physical location of the radio's USB device.
        /// </summary>
        [DataMember]
        public string Location { get; set; }

        /// <summary>
        /// The location that ties the parts of a composite (paired) device together.
        /// </summary>
        [DataMember]
        public string CompositeDeviceLocation { get; set; }

        [DataMember]
        public uint DevInstanceNum { get; set; }

        [DataMember]
        public uint ParentDevInstanceNum { get; set; }

        [DataMember]
        public string UsbHubInstance { get; set; }

        [DataMember]
        public uint UsbHubPortNumber { get; set; }

        [DataMember]
        public string PID { get; set; }

        [DataMember]
        public string VID { get; set; }

        [DataMember]
        public DeviceMode DeviceMode { get; set; }

        [DataMember]
        public TetraRadioType RadioType { get; set; }

        /// <summary>
        /// Which radio of a pair is the active transceiver.
        /// </summary>
        [DataMember]
        public ActiveTransRadioType ActiveTransRadioType { get; set; }

        /// <summary>
        /// True when the radio was already attached when detection started.
        /// </summary>
        [DataMember]
        public bool PreAttached { get; set; }

        #endregion

        #region Identity read from the radio

        [DataMember]
        public string CpuID { get; set; }

        [DataMember]
        public string CpuType { get; set; }

        [DataMember]
        public string TEI { get; set; }

        /// <summary>
        /// -1 when the read failed.
        /// </summary>
        [DataMember]
        public int Issi { get; set; }

        /// <summary>
        /// -1 when the read failed.
        /// </summary>
        [DataMember]
        public int HomeMCC { get; set; }

        /// <summary>
        /// -1 when the read failed.
        /// </summary>
        [DataMember]
        public int HomeMNC { get; set; }

        /// <summary>
        /// The health (boot reason) of the radio's partitions; -1 when the read failed.
        /// </summary>
        [DataMember]
        public int PartionHealthState { get; set; }

        /// <summary>
        /// The hardware id; 0 until read from the radio's hardware configuration.
        /// </summary>
        [DataMember]
        public uint HwID { get; set; }

        [DataMember]
        public bool HardwareIdIsValid { get; set; }

        /// <summary>
        /// The flash size map.
        /// </summary>
        [DataMember]
        public uint FlashID { get; set; }

        /// <summary>
        /// The flash vendor id.
        /// </summary>
        [DataMember]
        public uint FlashVID { get; set; }

        [DataMember]
        public bool IsCodeplugAuthenticationEnabled { get; set; }

        [DataMember]
        public PowerSupplyStatus PowerStatus { get; set; }

        [DataMember]
        public int BatteryLevel { get; set; }

        #endregion

        #region Write options

        /// <summary>
        /// True to erase the whole address range asked for; false erases only the flash pack slots
        /// that hold data in it.
        /// </summary>
        [DataMember]
        public bool ForceErase { get; set; }

        #endregion

        #region Sequence manager cache

        /// <summary>
        /// The DUP block as read from the radio; null until read.
        /// </summary>
        public byte[] DUP { get; set; }

        /// <summary>
        /// The ARP block as read from the radio; null until read.
        /// </summary>
        public byte[] ARP { get; set; }

        /// <summary>
        /// Start addresses of the flash pack slots.
        /// </summary>
        public uint[] BMPRadioFPSlots { get; set; } = new uint[FlashPackSlotsNumber];

        /// <summary>
        /// The flash packs found in the slots and the empty slots; null until read.
        /// </summary>
        public RadioFPInfo BMPRadioFPInfo { get; set; }

        public List<HwConfigSection> HwConfigList { get; set; }

        /// <summary>
        /// The version info read in RP mode; null until read.
        /// </summary>
        public RPVersionInfo RpVerInfo { get; set; }

        #endregion

        /// <summary>
        /// A deep copy of this info, of the same type.
        /// </summary>
        public object Clone()
        {
            return this.DeepClone();
        }
    }
}
