namespace Pritatro.Common.Communication.Rcmp
{
    /// <summary>
    /// Network attachment of the default gateway
    /// </summary>
    public enum NetworkAttachmentValue : byte
    {
        /// <summary>
        /// LMR sits apart at 0xFF, outside the 0x00–0x05 run.
        /// </summary>
        NoDefaultGateway = 0x00,
        OneG = 0x01,
        TwoG = 0x02,
        ThreeG = 0x03,
        FourG = 0x04,
        WiFi = 0x05,
        LMR = 0xFF,
        Wired = 0x06,

        // Other spellings used by the callers
        Wifi = WiFi,
    }
}
