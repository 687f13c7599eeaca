/*
 * Builds the sequence manager for ASTRO radios reached over Wi-Fi or RNDIS Ethernet, for any
 * storage mode and every operation except UpdateDevice. It checks the connection info and derives
 * an inactivity timeout. That same timeout goes to both the Wi-Fi RCMP executor wrapping the pipe
 * and the Wi-Fi file sequence manager.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.CustomException;

namespace Pritatro.Common.Communication.CommunicationManager
{
    [Initializer(ConnectionType.WIFI | ConnectionType.RNDIS_ETHERNET, ProductFamily.ASTRO | ProductFamily.ASTRO_T7_SERIES, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL & ~RadioOperation.UpdateDevice)]
    internal class AstroWiFiSequenceManagerCreator: ISequenceManagerCreator
    {
        public ISequenceManager Create(ICommunicationPipe iCommPipe, DeviceInfo deviceInfo, SessionParameter sessionParameter, RadioOperation operation)
        {
            UtilityMethods.CheckIfParameterIsNull(deviceInfo.ConnectionInfo, CommonErrorCode.CommonAstroDeviceInfoNotSetErr);
            // A configured timeout of 30 is used as is, while zero or a negative value falls back
            // to 60.
            int inActivityTimeout = deviceInfo.ConnectionInfo.InactivityTimeout > 0?deviceInfo.ConnectionInfo.InactivityTimeout:60;
            AstroWiFiRcmpMessageExecutor messageExecutor = newRcmpMessageExecutor.newAstroWiFiRMessageExecutor(iCommPipe, inActivityTimeout);
            return new AstroWifiFileSeqManager(messageExecutor, inActivityTimeout, sessionParameter);
        }
        
        public System.Type ExpectedType
        {
            get { return typeof(AstroWifiFileSeqManager); }
        }
    }
}
