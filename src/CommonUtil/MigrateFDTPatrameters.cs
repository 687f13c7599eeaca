using System;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The input of MIGRATE_FDT: the model type and codeplug version the radio has, and those it
    /// is moved to.
    /// </summary>
    [Serializable]
    public class MigrateFDTPatrameters
    {
        public ushort SrcModelType { get; set; }

        public ushort DstModelType { get; set; }

        public string SrcCPVersion { get; set; }

        public string DstCPVersion { get; set; }
    }
}
