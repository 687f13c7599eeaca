namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Connectivity test functions
    /// </summary>
    public enum ConnectFunction : byte
    {
        /// <summary>
        /// 0x0D–0x14 are not named. The values are wire bytes, so they must not be
        /// renumbered.
        /// </summary>
        CANConnectivityTest = 0x01,
        EthernetConnectivityTest = 0x02,
        RS232ConnectivityTest = 0x03,
        USBConnectivityTest = 0x04,
        SDConnectivityTest = 0x05,
        SSIConnectivityTest = 0x06,
        BTSSIConnectivityTest = 0x07,
        BTGPSConnectivityTest = 0x08,
        FactoryControlHeadConnectivityTest = 0x09,
        GPSBISTPatchDownload = 0x0A,
        MarvellICTestMode = 0x0C,
        WiFiConnectivityTest = 0x15,
        SetUpDFAS = 0x0B,
    }
}
