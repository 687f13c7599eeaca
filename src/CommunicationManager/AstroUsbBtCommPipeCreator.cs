using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// The pipe to an Astro or AMP radio wired over USB (RNDIS) or Bluetooth: TCP to the radio's
    /// address on the radio TCP port, where it answers XNL; for an AMP radio's application
    /// processor, HTTP over TCP to the port in its connection info's location.
    /// </summary>
    [Initializer(ConnectionType.RNDIS | ConnectionType.USB, ProductFamily.ASTRO | ProductFamily.ASTRO_T7_SERIES | ProductFamily.Amp, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL)]
    internal class AstroUsbBtCommPipeCreator : ICommunicationPipeCreator
    {
        public ICommunicationPipe Create(DeviceInfo deviceInfo)
        {
            AmpDeviceInfo ampInfo = deviceInfo as AmpDeviceInfo;
            if (ampInfo != null && ampInfo.ProcessorType == global::ProcessorType.Ap)
            {
                return new AmpHttpCommPipe(Utilities.GetIPAddress(deviceInfo), int.Parse(deviceInfo.ConnectionInfo.Location));
            }
            return new TcpClientCommPipe(Utilities.GetIPAddress(deviceInfo), Constants.RadioTCPPort, false);
        }
    }
}
