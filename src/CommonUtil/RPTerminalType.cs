namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The kind of terminal an RP reply names. A radio driven by AT commands reports its device
    /// mode instead, so TBMODE has the value of DeviceMode.TbMode and a cast of the mode lands on
    /// it; other modes have no name here.
    /// </summary>
    public enum RPTerminalType
    {
        RP_TERMINAL_TYPE_PORTABLE = 0,
        PORTABLE = RP_TERMINAL_TYPE_PORTABLE,
        TBMODE = DeviceMode.TbMode
    }
}
