/*
 * Creates the communication pipe for serial devices. The Initializer attribute names the RS232
 * connection type, the TETRA, NGCH, PCR and ASTRO families, the listed storage kinds and all
 * operations.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.TetraUtility;

namespace Pritatro.Common.Communication.CommunicationManager
{
    [Initializer(ConnectionType.RS232, ProductFamily.TETRA | ProductFamily.NGCH | ProductFamily.PCR | ProductFamily.ASTRO, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL)]
    class RS232CommPipeCreators : ICommunicationPipeCreator
    {
        public CommunicationPipe.ICommunicationPipe Create(DeviceInfo deviceInfo)
        {
            // The device info is cast with as, so it needs to be a TetraDeviceInfo.
            var tetraDeviceInfo = deviceInfo as TetraDeviceInfo;
            // The pipe opens at 9600 baud with raw mode off. It takes the connection location, the
            // device location, and the USB hub instance and port number.
            return new TetraCommPipe(tetraDeviceInfo.ConnectionInfo.Location, TetraCommConstants.BAUDRATE_9600, tetraDeviceInfo.Location, /*rawOption=*/false,
                tetraDeviceInfo.UsbHubInstance, tetraDeviceInfo.UsbHubPortNumber);
        }
    }
}
