using System;

namespace Pritatro.Common.Communication.Pba
{
    /// <summary>
    /// A Tetra update image. Besides its file it names the radio the update is meant for: model
    /// number, serial number and codeplug version; with ForceWrite those replace what the radio
    /// reports (recovery of a radio whose own data cannot be read).
    /// </summary>
    [Serializable]
    public class TetraMemoryImage : RadioImage
    {
        public bool ForceWrite { get; set; }

        public string TargetModelNumber { get; set; }

        public string TargetSerialNumber { get; set; }

        public string TargetCPVersion { get; set; }
    }
}
