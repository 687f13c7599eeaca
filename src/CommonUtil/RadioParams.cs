using System;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The identity and version values read from an Astro or AMP radio (DeviceInfoHelper, the BP
    /// identity read), before InfoMapper puts them into the device info.
    /// </summary>
    public class RadioParams
    {
        public string SerialNumber { get; set; }

        public string ModelNumber { get; set; }

        /// <summary>
        /// Electronic serial number as the radio sends it.
        /// </summary>
        public byte[] ESerialNumber { get; set; }

        public Guid Uuid { get; set; }

        public string CodeplugVersion { get; set; }

        /// <summary>
        /// Active host software version.
        /// </summary>
        public string HostVersion { get; set; }

        /// <summary>
        /// Host version of the baseband processor, when the radio also reports an extended host version.
        /// </summary>
        public string BpHostVersion { get; set; }

        public string TuneVersion { get; set; }

        public string BootAppVersion { get; set; }

        public string DspVersion { get; set; }

        public string MaceFlashVersion { get; set; }

        public string MaceHardwareType { get; set; }

        public string MaceHardwareVersion { get; set; }

        public string PsdtVersion { get; set; }

        public string BBFBundleVersion { get; set; }

        public string PendingBbfBundleVersion { get; set; }

        public ushort CodeplugSessionID { get; set; }

        public int DownloadPercent { get; set; }

        public string OptBoardName { get; set; }

        public string OptBrdHardwareType { get; set; }

        public bool OptBrdHwNotPresentFlag { get; set; }

        public string OptBrdHwHostVersion { get; set; }

        public string OptBrdFlashImageType { get; set; }

        public string OptBrdFlashImageVersion { get; set; }

        public string ConBrdHardwareType { get; set; }

        public string ConBrdHwHostVersion { get; set; }

        /// <summary>
        /// First status byte of the default gateway network attachment, as decimal text.
        /// </summary>
        public string DefaultGatewayNetworkAttachmentValue { get; set; }

        public bool IsTlsPskCompatible { get; set; }

        /// <summary>
        /// TLS-PSK port, from the OSP applet version reply.
        /// </summary>
        public string TlsPskPortNumber { get; set; }
    }
}
