namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Operations of certificate management
    /// </summary>
    public enum CertificateManagementOperationType : byte
    {
        /// <summary>
        /// Values from 0x80 up are the Get and Read operations. The lower values change
        /// certificates or keys.
        /// </summary>
        NoFunction = 0x00,
        Enrollment = 0x01,
        ReEnrollment = 0x02,
        GeneratePlatformKeyPair = 0x03,
        DeleteCertificate = 0x04,
        EraseCertificateCN = 0x08,
        GetCertificateStatus = 0x80,
        GetPlatformPublicKeyInfo = 0x81,
        ReadCMFESN = 0x82,

        // Other spellings used by the callers
        Enroll = Enrollment,
        Read = ReadCMFESN,
        Erase = EraseCertificateCN,
    }
}
