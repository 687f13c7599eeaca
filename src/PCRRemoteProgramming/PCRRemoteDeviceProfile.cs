using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;

namespace Pritatro.Common.Communication.PCRRemoteProgramming
{
    /// <summary>
    /// A repeater reachable for remote programming through its link-establishment (LE) peer: the
    /// peer's ID, whether it is the master of its site and how it keeps its images.
    /// </summary>
    public class PCRRemoteDeviceProfile : UDPRadioProfile
    {
        public uint PeerId { get; set; }

        public bool Master { get; set; }

        /// <summary>
        /// NvmOnly for a repeater updated through memory images, File for one updated through
        /// update files.
        /// </summary>
        public RadioStorage Storage { get; set; }

        public override string RadioIdString
        {
            get { return PID + "_" + PeerId; }
        }
    }
}
