using System;

namespace Pritatro.Common.Communication.Pba
{
    /// <summary>
    /// What a provisioning read takes from the radio's CFS.
    /// </summary>
    [Serializable]
    public class CSAReadData
    {
        public string CFSHardwareId { get; set; }
    }
}
