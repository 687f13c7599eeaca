/*
 * Builds the sequence manager for file-based ASTRO storage over RNDIS or USB, for all operations
 * except update, prefetch and structure reads. It wraps the pipe in an RCMP executor and requires
 * the device's connection info. It then picks the managed file sequence manager for archive
 * sessions and the plain file sequence manager otherwise.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.CustomException;

namespace Pritatro.Common.Communication.CommunicationManager
{
    [Initializer(ConnectionType.RNDIS | ConnectionType.USB, ProductFamily.ASTRO | ProductFamily.ASTRO_T7_SERIES, RadioStorage.File | RadioStorage.NvmAndFile, RadioOperation.RADIO_OPERATION_ALL & ~(RadioOperation.UpdateDevice | RadioOperation.Prefetch | RadioOperation.StructureReadOperation))]
    internal class AstroFileSequenceManagerCreator: ISequenceManagerCreator
    {
        public ISequenceManager Create(ICommunicationPipe iCommPipe, DeviceInfo deviceInfo, SessionParameter sessionParameter, RadioOperation operation)
        {            
            IMessageExecutor messageExecutor = newRcmpMessageExecutor.newRMessageExecutor(iCommPipe);
            // Runs after the executor is built. A null ConnectionInfo is rejected here with the
            // ASTRO device-info error code, and deviceInfo itself must be non-null for the
            // property read.
            UtilityMethods.CheckIfParameterIsNull(deviceInfo.ConnectionInfo, CommonErrorCode.CommonAstroDeviceInfoNotSetErr);
            ICpsSequenceManager iCpsSequenceManager;
            // A null sessionParameter falls to the plain file manager, which still receives that
            // null.
            if(sessionParameter !=null && sessionParameter.ArchiveSession)
                iCpsSequenceManager = new AstroManagedFileSeqManager(messageExecutor, sessionParameter);
            else            
                iCpsSequenceManager = new AstroFileSeqManager(messageExecutor, sessionParameter);
            return iCpsSequenceManager;   
        }
        
        /// <summary>
        /// Reports the plain file manager type even when Create returns the archive variant.
        /// </summary>
        public System.Type ExpectedType
        {
            get { return typeof(AstroFileSeqManager); }
        }
    }
}
