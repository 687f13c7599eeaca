namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The FDT test commands (TEST_FDT_CMD): set up a fresh table, read a unit, write a unit as
    /// updating or as ready.
    /// </summary>
    public enum FDT_CMD
    {
        FDT_CMD_INITIALIZE = 0,
        FDT_CMD_READ,
        FDT_CMD_WRITE,
        FDT_CMD_WRITE_READY
    }
}
