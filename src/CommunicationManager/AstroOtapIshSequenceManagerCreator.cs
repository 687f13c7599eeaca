using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.CustomException;

namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// Builds the ISH programming manager of an Astro radio reached over the air, with the OTAP
    /// executor that keeps the transfer checksum; both take the link's inactivity timeout.
    /// </summary>
    [Initializer(ConnectionType.OTAP, ProductFamily.ASTRO | ProductFamily.ASTRO_T7_SERIES, RadioStorage.Single_Instance | RadioStorage.NvmOnly, RadioOperation.RADIO_OPERATION_ALL & ~RadioOperation.UpdateDevice)]
    internal class AstroOtapIshSequenceManagerCreator : ISequenceManagerCreator
    {
        /// <summary>
        /// Seconds of inactivity after which an OTAP radio leaves program mode, unless the device
        /// names its own.
        /// </summary>
        internal const int DefaultOtapInactivityTimeout = 180;

        public ISequenceManager Create(ICommunicationPipe iCommPipe, DeviceInfo deviceInfo, SessionParameter sessionParameter, RadioOperation operation)
        {
            UtilityMethods.CheckIfParameterIsNull(deviceInfo.ConnectionInfo, CommonErrorCode.CommonAstroDeviceInfoNotSetErr);
            int inactivityTimeout = deviceInfo.ConnectionInfo.InactivityTimeout > 0 ? deviceInfo.ConnectionInfo.InactivityTimeout : DefaultOtapInactivityTimeout;
            AstroOtapRcmpMessageExecutor messageExecutor = newRcmpMessageExecutor.newAstroOtapRMessageExecutor(iCommPipe, inactivityTimeout);
            return new AstroOtapCpsSequenceManager(messageExecutor, inactivityTimeout, sessionParameter);
        }

        public System.Type ExpectedType
        {
            get { return typeof(AstroOtapCpsSequenceManager); }
        }
    }
}
