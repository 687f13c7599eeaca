namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The format of a raw TEI, read from the top three bits of its first byte shifted down four
    /// places (so always even). The SSI formats have the top bit set, which FetchTEIFromRawData
    /// clears.
    /// </summary>
    public enum TEI_FORMAT : byte
    {
        TEI_KEY = 0x00,
        TEI_IPI = 0x02,
        TEI_SN = 0x04,
        TEI_SSI = 0x08,
        TEI_SSI2 = 0x0A,
        TEI_SSI3 = 0x0C,
        TEI_SSI4 = 0x0E
    }
}
