using System;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The input of the FDT test command (TEST_FDT_CMD): the command, the unit it acts on, and the
    /// model type, codeplug version and unit version to use instead of the radio's own (0 or empty
    /// keeps the radio's).
    /// </summary>
    [Serializable]
    public struct TestFDTCmdInfo
    {
        public FDT_CMD _fdtCmd;

        public FDTType _fdtType;

        public string _forceCpVer;

        public ushort _modelType;

        public string _unitVersion;
    }
}
