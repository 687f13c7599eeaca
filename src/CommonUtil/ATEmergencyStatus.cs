using System;
using Pritatro.Common.Communication.TetraUtility;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// Whether an AT-driven radio is in emergency (GET_EMERGENCY_STATUS), with the result.
    /// </summary>
    [Serializable]
    public class ATEmergencyStatus
    {
        public CommRC OperationResult { get; set; }

        public bool InEmergency { get; set; }
    }
}
