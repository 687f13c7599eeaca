using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// An Astro radio reached over the air (OTAP) at the address its info names; it has no
    /// detection profile.
    /// </summary>
    public class AstroOtapDevice : TorlalioDevice
    {
        protected internal AstroOtapDevice(DeviceInfo deviceInfo, ISequenceManagerFactory sequenceManagerFactory,
            ICommunicationManager communicationManager, ICommunicationPipeFactory communicationPipeFactory)
            : base(deviceInfo, null, sequenceManagerFactory, communicationManager, communicationPipeFactory)
        {
        }
    }
}
