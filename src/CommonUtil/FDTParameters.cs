using System;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The input of BEGIN_UPDATE_FDT and END_UPDATE_FDT: the FDT unit, its version, the model
    /// type, the info text the unit keeps, and whether a corrupt table may be rebuilt.
    /// </summary>
    [Serializable]
    public class FDTParameters
    {
        public FDTType Type { get; set; }

        public string Version { get; set; }

        public ushort ModelType { get; set; }

        public string Info { get; set; }

        public bool FixFDTError { get; set; }
    }
}
