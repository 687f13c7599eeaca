namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// Zero is reserved for an undetected platform.
    /// </summary>
    public enum HwPlatform
    {
        UNKNOWN = 0,
        LEGACY = 1,     //PATRIOT & OMAP etc
        GEMSTONE = 2,   //G1.1
        Unknown = UNKNOWN,
    }
}
