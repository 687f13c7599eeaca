/*
 * Builds a TCP client pipe for PMR devices reached over RNDIS, for every operation except staging,
 * using the address that Utilities.GetIPAddress derives from the device info.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// Clearing StageOperation from the all-operations mask leaves staging out of this creator's
    /// registration.
    /// </summary>
    [Initializer(ConnectionType.RNDIS, ProductFamily.PMR, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL & ~RadioOperation.StageOperation)]
    class TcpCommPipeCreator : ICommunicationPipeCreator
    {
        /// <summary>
        /// Each call constructs a fresh pipe; nothing is cached between devices or sessions.
        /// </summary>
        public CommunicationPipe.ICommunicationPipe Create(DeviceInfo deviceInfo)
        {
            // Connects to the device's IP address on the fixed radio TCP port.
            return new CommunicationPipe.TcpClientCommPipe(Utilities.GetIPAddress(deviceInfo), Constants.RadioTCPPort, false);
        }
    }
}
