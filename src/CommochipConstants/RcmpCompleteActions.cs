using System;

namespace Pritatro.Common.Communication.CommochipConstants
{
    /// <summary>
    /// Bits of the action word of the component session message a radio sends when a session's
    /// actions complete.
    /// </summary>
    [Flags]
    public enum RcmpCompleteActions : ushort
    {
        ComponentSwitchoverCompleted = 0x2000
    }
}
