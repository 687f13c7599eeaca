namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Certificate types used in certificate management
    /// </summary>
    public enum CertificateManagementCertificateType : byte
    {
        /// <summary>
        /// BasebandProcessorAuthKey sits apart at 0x81, and AllCertificate at 0xFF stands for every
        /// type.
        /// </summary>
        NoCertificate = 0x00,
        BaseCertificate = 0x01,
        WiFiCertificate = 0x02,
        WOCCertificate = 0x03,
        RadioCentral = 0x04,
        IoT = 0x05,
        BackupPtt = 0x06,
        PayloadProtector = 0x07,
        BasebandProcessorAuthKey = 0x81,
        AllCertificate = 0xFF,

        // Other spellings used by the callers
        DeviceCertificate = BaseCertificate,
    }
}
