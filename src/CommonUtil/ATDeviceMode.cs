using System;
using Pritatro.Common.Communication.TetraUtility;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The mode an AT-driven radio reports (GET_RADIO_MODE), with the result.
    /// </summary>
    [Serializable]
    public class ATDeviceMode
    {
        public CommRC OperationResult { get; set; }

        public DeviceMode DevMode { get; set; }
    }
}
