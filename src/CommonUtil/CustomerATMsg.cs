using System;
using Pritatro.Common.Communication.TetraUtility;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The result of a caller's own AT command or a DMS read: the result code and the radio's reply
    /// text.
    /// </summary>
    [Serializable]
    public class CustomerATMsg
    {
        public CommRC OperationResult { get; set; }

        public string CustomerMsg { get; set; }
    }
}
