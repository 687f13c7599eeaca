using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.CommonUtil;
namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// The Gemstone BMP creator on a serial line (RS232): it builds the BMP AT sequence manager.
    /// RS232ConnectionDeviceFactory marks a Gemstone portable (BMP modem or GPS receiver) ASTRO.
    /// The session parameter and operation are ignored.
    /// </summary>
    [Initializer(ConnectionType.RS232, ProductFamily.ASTRO, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL)]
    class TetraUARTATBMPCpsSeqMgrCreator : ISequenceManagerCreator
    {
        public ISequenceManager Create(ICommunicationPipe communicationPipe, DeviceInfo deviceInfo, SessionParameter sessionParameter, RadioOperation operation)
        {
            return new TetraBMPATSeqManager(communicationPipe, deviceInfo);
        }
    }
}
