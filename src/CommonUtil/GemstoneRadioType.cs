namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The product type of a Gemstone-platform Tetra radio, as the hardware ID table names it
    /// (HwIDConfig.xml, attribute ProductType). INVALID is the value of a hardware ID the table
    /// does not know.
    /// </summary>
    public enum GemstoneRadioType
    {
        INVALID = 0,
        Sapphire,
        DiamondBellcore,
        Ruby,
        GemstoneBMP,
        GEMSTONE_BMP_MODEM,
        GEMSTONE_GPS_RECEIVER,
        FRODO
    }
}
