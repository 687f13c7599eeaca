using System;
using Pritatro.Common.Communication.TetraUtility;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// An AT-driven radio's manufacturer information (GET_MANUINFO), with the result.
    /// </summary>
    [Serializable]
    public class ATRadioManuInfo
    {
        public CommRC OperationResult { get; set; }

        public RadioManuInfo RadioATInfo { get; set; }
    }
}
