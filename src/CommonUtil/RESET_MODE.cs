namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The mode an SBEP reset restarts the radio in: normal (1007), codeplug (1006), or codeplug
    /// with watchdog (CPS and read-only CPS).
    /// </summary>
    public enum RESET_MODE : byte
    {
        RESET_MODE_NORMAL = 0,
        RESET_MODE_CP = 1,
        RESET_MODE_CPWD = 2
    }
}
