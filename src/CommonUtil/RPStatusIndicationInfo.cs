using System;
using Pritatro.Common.Communication.TetraUtility;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// A Tetra radio's RP status indication (RP_INDICATION): the result, the terminal ID (TEI),
    /// the device mode and the terminal state. The sequence managers return it binary-serialized.
    /// </summary>
    [Serializable]
    public class RPStatusIndicationInfo
    {
        public CommRC OperationResult { get; set; }

        public string TerminalId { get; set; }

        public DeviceMode DevMode { get; set; }

        public RPTerminalStatus Status { get; set; }
    }
}
