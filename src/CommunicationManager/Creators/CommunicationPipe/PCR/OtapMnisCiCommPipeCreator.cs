/*
 * Builds the communication pipe for OTAP connections. It resolves the device's IP address and
 * creates an MNIS reliable-UDP socket wrapper aimed at the radio OTAP port. A RUDP pipe configured
 * from an XML file is layered over that wrapper, and the result is wrapped in a secure pipe that
 * carries the device's authentication list. The Initializer attribute tags the creator for the PMR
 * family and the listed storage modes. Its operation set is every radio operation with the
 * commochip switch-over bit masked out.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.Mnis.Interfaces;
using Pritatro.Common.Communication.RUDP.Mnis;
using Pritatro.Common.LogUtility;

namespace Pritatro.Common.Communication.CommunicationManager.Creators.CommunicationPipe.PCR
{
    [Initializer(ConnectionType.OTAP, ProductFamily.PMR, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL & ~RadioOperation.CommochipRadioOperationSwitchOver)]
    internal class OtapMnisCiCommPipeCreator : ICommunicationPipeCreator
    {
        private readonly IInternalMnisConfiguration _mnisConfiguration;
        private readonly IMnisServiceFactory _serviceFactory;


        public OtapMnisCiCommPipeCreator(IInternalMnisConfiguration mnisConfiguration, IMnisServiceFactory serviceFactory)
        {
            _mnisConfiguration = mnisConfiguration;
            _serviceFactory = serviceFactory;
        }

        public ICommunicationPipe Create(DeviceInfo deviceInfo)
        {
            // Stays null when either ConnectionInfo or its AuthInfoList is missing, and that null
            // is passed straight to SecureCommPipe.
            List<AuthenticationInfo> authInfoList = null;
            if (deviceInfo.ConnectionInfo != null && deviceInfo.ConnectionInfo.AuthInfoList != null)
            {
                authInfoList = deviceInfo.ConnectionInfo.AuthInfoList;
            }

            IPAddress ipAddress = Utilities.GetIPAddress(deviceInfo);

            // Resolved against the folder of the executing assembly, so
            // Metadata/RUDP/RUDPConfigParameters.xml has to be deployed next to that assembly.
            string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Metadata", "RUDP", "RUDPConfigParameters.xml");
            // One logger instance is shared by the socket wrapper and the RUDP pipe, so both write
            // to the same log.
            var customLogger = new CustomMnisLogger(true, CustomMnisLogger.LogPath, true, false);
            // The socket wrapper gets this endpoint, while the RUDP pipe gets the address and port
            // separately, so the two must stay in agreement.
            var ipEndPoint = new IPEndPoint(ipAddress, Constants.RadioOtapPort);

            var rawSocketWrapper = new MnisRudpSocketWrapper(_mnisConfiguration, _serviceFactory, customLogger, ipEndPoint);
            var pipe = new RUDPCommPipe(ipAddress, Constants.RadioOtapPort, path, 5000, rawSocketWrapper, customLogger);
            return new SecureCommPipe(pipe, authInfoList);
        }

    }
}
