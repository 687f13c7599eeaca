namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// What GetFdtInfo reports about one FDT unit: whether it is healthy, its version, the radio
    /// model type it was written for, and its info text.
    /// </summary>
    public class FDTInfo
    {
        public bool HealthState { get; set; }

        public string Version { get; set; }

        public ushort ModelType { get; set; }

        public string Info { get; set; }
    }
}
