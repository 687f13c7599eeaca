namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// What FlashRegionOperation does with a Gemstone flash region: back it up to a file, or write
    /// a backed-up file into it.
    /// </summary>
    public enum FlashOperationType
    {
        Backup = 0,
        Write = 1
    }
}
