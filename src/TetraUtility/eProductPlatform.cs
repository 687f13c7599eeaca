namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// Product platform numbers of a flash pack header that decide the layout of a local
    /// language pack: P20 (NGCH), P52 (Boromir, the Gemstone BMP) and PA (the platform whose packs
    /// align every table to 4 bytes); the same numbers as FPBase's platform constants.
    /// </summary>
    public enum eProductPlatform
    {
        P20 = FPBase.NGCH_PLATFORM_NUMBER,
        P52 = FPBase.BOROMIR_PLATFORM_NUMBER,
        PA = FPBase.ALIGN_4_PATFORM_NUMBER
    }
}
