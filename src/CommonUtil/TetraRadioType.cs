namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The kind of Tetra device a profile describes, as the device factories detect it: portable
    /// and mobile stations, the NGCH control head and transceiver of a paired radio, the Gemstone
    /// data box parts, the tablet, the universal FSU and a radio found on a plain serial port.
    /// </summary>
    public enum TetraRadioType
    {
        Unknown = 0,
        GeneralTetraRadio,
        PortableStation,
        ActivePortableStation,
        MobileStation,
        TetraRadioTypeXTL,
        NGCH_CH,
        NGCH_TR,
        GEMSTONE_BMP_GSM,
        GEMSTONE_BMP_CDMA,
        GEMSTONE_BMP_MODEM,
        I_ND_TABLET,
        UNIVERSAL_FSU
    }
}
