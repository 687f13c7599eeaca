using System;
using Pritatro.Common.Communication.TetraUtility;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// A Tetra radio's answer to the RP terminal ID request (RP_TERMINALID): the result, the CPU
    /// ID, the paired transceiver's CPU ID, the control head's serial number and die ID, the
    /// terminal type and the raw reply. The sequence managers return it binary-serialized.
    /// </summary>
    [Serializable]
    public class RPTerminalIDInfo
    {
        public CommRC OperationResult { get; set; }

        public string CpuID { get; set; }

        public string PairedCpuID { get; set; }

        public string ChSN { get; set; }

        public string ChDieID { get; set; }

        public RPTerminalType TermianlType { get; set; }

        public byte[] RawData { get; set; }
    }
}
