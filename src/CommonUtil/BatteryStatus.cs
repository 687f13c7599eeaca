using System;
using Pritatro.Common.Communication.TetraUtility;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// An AT-driven radio's battery status: the result, the charge state (BCS, see
    /// PowerSupplyStatus) and the charge level in percent (BCL).
    /// </summary>
    [Serializable]
    public class BatteryStatus
    {
        public CommRC OperationResult { get; set; }

        public int BCS { get; set; }

        public int BCL { get; set; }
    }
}
