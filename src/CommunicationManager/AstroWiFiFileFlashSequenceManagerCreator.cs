/*
 * Builds the firmware-upgrade sequence manager for an Astro radio reached over Wi-Fi or RNDIS
 * Ethernet, registered for the UpdateDevice operation. Create checks the connection info, picks an
 * inactivity timeout, wraps the pipe in a Wi-Fi message executor and passes that executor with the
 * session parameter to the file-flash manager.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.CustomException;

namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// Builds the flashport upgrade manager of an Astro radio reached over Wi-Fi, with the Wi-Fi
    /// executor and its inactivity timeout.
    /// </summary>
    [Initializer(ConnectionType.WIFI | ConnectionType.RNDIS_ETHERNET, ProductFamily.ASTRO | ProductFamily.ASTRO_T7_SERIES, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.UpdateDevice)]
    internal class AstroWiFiFileFlashSequenceManagerCreator : ISequenceManagerCreator
    {
        public ISequenceManager Create(ICommunicationPipe iCommPipe, DeviceInfo deviceInfo, SessionParameter sessionParameter, RadioOperation operation)
        {
            // Has to run before the next line, which reads ConnectionInfo.InactivityTimeout.
            UtilityMethods.CheckIfParameterIsNull(deviceInfo.ConnectionInfo, CommonErrorCode.CommonAstroDeviceInfoNotSetErr);
            // A positive device timeout is kept and anything else falls back to 60, so 300 stays
            // 300 and 0 becomes 60.
            int inactivityTimeout = deviceInfo.ConnectionInfo.InactivityTimeout > 0 ? deviceInfo.ConnectionInfo.InactivityTimeout : 60;
            AstroWiFiRcmpMessageExecutor messageExecutor = newRcmpMessageExecutor.newAstroWiFiRMessageExecutor(iCommPipe, inactivityTimeout);
            // Only the executor gets the timeout; the manager gets the executor and the session
            // parameter.
            return new AstroFileFlashSequenceManager(messageExecutor, sessionParameter);
        }

        public System.Type ExpectedType
        {
            get { return typeof(AstroFileFlashSequenceManager); }
        }
    }
}
