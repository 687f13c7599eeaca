using System;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// What a session is opened for. A flag set: creators declare the operations they serve in
    /// their [Initializer] attributes, matched with HasFlag, and sequence managers test single
    /// flags such as BatchMode or Deploy with a mask. Unknown (0) matches any declaration.
    /// </summary>
    [Flags]
    public enum RadioOperation
    {
        Unknown = 0,
        InvalidOperation = Unknown,
        Read = 1 << 0,
        ReadRadio = Read,
        ReadOperation = Read,
        Write = 1 << 1,
        WriteRadio = Write,
        RadioOperation_WriteCodeplug = Write,
        CodePlugUpdate = Write,
        Readable = 1 << 2,
        StructureReadOperation = 1 << 3,
        Prefetch = 1 << 4,
        Customize = 1 << 5,
        Archive = 1 << 6,
        Deploy = 1 << 7,
        UpdateDevice = 1 << 8,
        UpgradeOperation = UpdateDevice,
        ReprogramOperation = 1 << 9,
        StageOperation = 1 << 10,
        BatchMode = 1 << 11,
        OP_CPS = 1 << 12,
        OP_PDR = 1 << 13,
        OP_RCM = 1 << 14,
        OP_TUNER = 1 << 15,
        CommochipRadioOperationSwitchOver = 1 << 16,

        /// <summary>
        /// Every operation flag.
        /// </summary>
        RADIO_OPERATION_ALL = Read | Write | Readable | StructureReadOperation | Prefetch | Customize | Archive
                              | Deploy | UpdateDevice | ReprogramOperation | StageOperation | BatchMode
                              | OP_CPS | OP_PDR | OP_RCM | OP_TUNER | CommochipRadioOperationSwitchOver
    }
}
