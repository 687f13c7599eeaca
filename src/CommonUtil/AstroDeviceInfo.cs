using System.Runtime.Serialization;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// Extended device info of an Astro radio: its version strings, option and consolette board
    /// data and the state of a pending BBF suite download.
    /// </summary>
    [DataContract]
    public class AstroDeviceInfo : ExtendedDeviceInfo
    {
        [DataMember]
        public string UUID { get; set; }

        /// <summary>
        /// The electronic serial number as the radio sends it.
        /// </summary>
        [DataMember]
        public byte[] ESN { get; set; }

        [DataMember]
        public string TuneVersion { get; set; }

        [DataMember]
        public string PsdtVersion { get; set; }

        [DataMember]
        public string MaceFlashVersion { get; set; }

        [DataMember]
        public string DspVersion { get; set; }

        [DataMember]
        public string BootloaderVersion { get; set; }

        [DataMember]
        public string MaceSecureHardwareType { get; set; }

        [DataMember]
        public string MaceSecureHardwareVersion { get; set; }

        [DataMember]
        public string OptionBoardName { get; set; }

        [DataMember]
        public string OptionBoardHardwareType { get; set; }

        [DataMember]
        public string OptionBoardHardwareHostVersion { get; set; }

        /// <summary>
        /// True when the radio reported an empty option board hardware type.
        /// </summary>
        [DataMember]
        public bool OptionBoardHardwareNotPresentFlag { get; set; }

        [DataMember]
        public string OptionBoardFlashImageType { get; set; }

        [DataMember]
        public string OptionBoardFlashImageVersion { get; set; }

        [DataMember]
        public string ConsoletteBoardHardwareType { get; set; }

        [DataMember]
        public string ConsoletteBoardHardwareHostVersion { get; set; }

        /// <summary>
        /// The BBF suite running in the radio.
        /// </summary>
        [DataMember]
        public string RadioBBFSuiteVersion { get; set; }

        /// <summary>
        /// The BBF suite downloaded but not yet deployed.
        /// </summary>
        [DataMember]
        public string PendingBBFSuiteVersion { get; set; }

        /// <summary>
        /// The session of the codeplug download in progress; 0 when none.
        /// </summary>
        [DataMember]
        public ushort CodeplugSessionID { get; set; }

        /// <summary>
        /// How far the download in progress is, in percent.
        /// </summary>
        [DataMember]
        public int DownloadPercent { get; set; }
    }
}
