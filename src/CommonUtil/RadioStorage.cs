using System;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// Where a radio keeps its codeplug. A flag set, matched with HasFlag against the creators'
    /// [Initializer] attributes.
    /// </summary>
    [Flags]
    public enum RadioStorage
    {
        NvmOnly = 1 << 0,
        NvmAndFile = 1 << 1,
        File = 1 << 2,
        Single_Instance = 1 << 3
    }
}
