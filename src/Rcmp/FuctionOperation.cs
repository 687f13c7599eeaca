namespace Pritatro.Common.Communication.Rcmp
{
    /// <summary>
    /// Certificate ID and IP address operations
    /// </summary>
    public enum FuctionOperation : byte
    {
        /// <summary>
        /// ReadCertID is 0, so the default of this enum is a read.
        /// </summary>
        ReadCertID = 0x00,
        setIpandPort = 0x01,
        ReadIpandPort = 0x02,

        // Other spellings used by the callers
        ReadTlsSecureConnectCertificate = ReadCertID,
        PerformSecureConnectFunctions = ReadCertID,
        RequestRadioIpAndPort = ReadIpandPort,
    }
}
