using System;
using System.Collections.Generic;
using Pritatro.Common.Communication.TetraUtility;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The input of VERIFY_LP: the packs to be written, every pack known, and the software
    /// package, software version and model type they are checked against.
    /// </summary>
    [Serializable]
    public class LanguagePackParameters
    {
        public List<PackHeader> Packs { get; set; }

        public List<PackHeader> AllPacks { get; set; }

        public string TargetFwFilePath { get; set; }

        public string TargetSoftwareVersion { get; set; }

        public uint TargetModelType { get; set; }
    }
}
