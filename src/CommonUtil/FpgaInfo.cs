namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// Status and versions of a repeater's controller FPGA and, where fitted, its wireline FPGA.
    /// </summary>
    public class FpgaInfo
    {
        public FPGAStatus FPGAControllerStatus { get; set; }

        public string FPGAControllerAlternativeVersion { get; set; }

        public string FPGAControllerFactoryVersion { get; set; }

        public string FPGAControllerActiveVersion { get; set; }

        public bool IsWirelineAvailable { get; set; }

        public FPGAStatus FPGAWirelineStatus { get; set; }

        public string FPGAWirelineAlternativeVersion { get; set; }

        public string FPGAWirelineFactoryVersion { get; set; }

        public string FPGAWirelineActiveVersion { get; set; }
    }
}
