using System;

namespace Pritatro.Common.Communication.SwitchOverManager
{
    /// <summary>
    /// Options of a switch-over, OR-ed into the 16-bit action word of the component session command
    /// beside the confirmation request, so every value must fit in 16 bits.
    /// </summary>
    [Flags]
    public enum SwitchOverOption : ushort
    {
        None = 0x0000
    }
}
