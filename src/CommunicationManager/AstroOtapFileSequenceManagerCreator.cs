/*
 * Creates the sequence manager for an Astro radio reached over the air. It requires connection
 * info, takes the inactivity timeout from it, and gives that same timeout to both the OTAP message
 * executor and the manager it returns.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.CustomException;

namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// Builds the file manager of an Astro radio reached over the air: the managed one (which also
    /// reads the language packs) for an archive session, the plain one otherwise.
    /// </summary>
    [Initializer(ConnectionType.OTAP, ProductFamily.ASTRO | ProductFamily.ASTRO_T7_SERIES, RadioStorage.File | RadioStorage.NvmAndFile, RadioOperation.RADIO_OPERATION_ALL & ~(RadioOperation.UpdateDevice | RadioOperation.Prefetch | RadioOperation.StructureReadOperation))]
    internal class AstroOtapFileSequenceManagerCreator : ISequenceManagerCreator
    {
        public ISequenceManager Create(ICommunicationPipe iCommPipe, DeviceInfo deviceInfo, SessionParameter sessionParameter, RadioOperation operation)
        {
            // Throws a CommonException with CommonAstroDeviceInfoNotSetErr when ConnectionInfo is
            // null; this check must come before the next line reads from it.
            UtilityMethods.CheckIfParameterIsNull(deviceInfo.ConnectionInfo, CommonErrorCode.CommonAstroDeviceInfoNotSetErr);
            // A timeout of zero or below falls back to the default that the ISH creator also uses,
            // so 0 gives DefaultOtapInactivityTimeout and 30 stays 30.
            int inactivityTimeout = deviceInfo.ConnectionInfo.InactivityTimeout > 0 ? deviceInfo.ConnectionInfo.InactivityTimeout : AstroOtapIshSequenceManagerCreator.DefaultOtapInactivityTimeout;
            AstroOtapRcmpMessageExecutor messageExecutor = newRcmpMessageExecutor.newAstroOtapRMessageExecutor(iCommPipe, inactivityTimeout);
            // A null session parameter counts as a non-archive session.
            if (sessionParameter != null && sessionParameter.ArchiveSession)
            {
                return new AstroManagedOtapFileSeqManager(messageExecutor, inactivityTimeout, sessionParameter);
            }
            return new AstroOtapFileSeqManager(messageExecutor, inactivityTimeout, sessionParameter);
        }

        public System.Type ExpectedType
        {
            get { return typeof(AstroOtapFileSeqManager); }
        }
    }
}
