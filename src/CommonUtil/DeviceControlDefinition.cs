using System;

namespace Pritatro.Common.Communication.CommonUtil {

    /// <summary>
    /// Device control operation types.
    /// </summary>
    [Flags()]
    public enum DeviceControlOperationType {
        /// <summary>
        /// Values are distinct powers of two so operations can be combined with bitwise OR; a new
        /// member must take the next free bit, 32.
        /// </summary>
        None = 0,
        TurnOffRadio = 1,
        LLPIsAvailable = 2,
        SwitchModeToNormal = 4,
        SwitchModeToKernel = 8,
        RemoveRadio = 16,
        DEVICE_RESET = 32,

        // The spellings the Tetra devices use.
        TURN_OFF_RADIO = TurnOffRadio,
        EXIT_RESET = LLPIsAvailable
    }


    /// <summary>
	/// Device control result types.
    /// </summary>
    public enum DeviceControlResult : byte {
        /// <summary>
        /// Backed by byte, so the value fits one byte.
        /// </summary>
        Success = 0,
        Failure = 1,
        SUCCESS = Success,
        FAIL = Failure
    }
}
