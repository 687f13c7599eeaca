namespace Pritatro.Common.Communication.Rcmp
{
    /// <summary>
    /// Codeplug attribute types
    /// </summary>
    public enum CodeplugAttributeType : byte
    {
        /// <summary>
        /// 0x05, 0x06 and 0x08 are not named. The values are wire bytes.
        /// </summary>
        None = 0x00,
        TotalAllowableMemory = 0x01,
        CurrentMemoryUsed = 0x02,
        RegionalInformation = 0x03,
        OEMManufacturerID = 0x04,
        RadioSecurityInfomation = 0x07,
        CertificateSupportedID = 0x09,

        // Other spellings used by the callers
        AvailableMemory = TotalAllowableMemory,
        Regional = RegionalInformation,
        SecurityCapability = CertificateSupportedID,
    }
}
