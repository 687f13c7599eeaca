namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Data field structures used in certificate management
    /// </summary>
    public enum CertificateManagementDataFieldStructure : byte
    {
        /// <summary>
        /// Values 0x00–0x05 are contiguous and sent as-is. NoFunction is the default.
        /// </summary>
        NoFunction = 0x00,
        CertificateStatus = 0x01,
        PlatformPublicKeyInfo = 0x02,
        Index = 0x03,
        PlatformKeyRegistrationStatus = 0x04,
        RadioCMFESN = 0x05,
        CertificateName = 0x06,

        // Other spellings used by the callers
        Empty = NoFunction,
        NumericSerialNumber = RadioCMFESN,
    }
}
