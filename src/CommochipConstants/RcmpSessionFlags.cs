using System;

namespace Pritatro.Common.Communication.CommochipConstants
{
    /// <summary>
    /// Flags of the component session action word beside the session actions (which end at 0x0800).
    /// ConfirmationRequested asks the radio to answer the switch-over request.
    /// </summary>
    [Flags]
    public enum RcmpSessionFlags : ushort
    {
        ConfirmationRequested = 0x1000
    }
}
