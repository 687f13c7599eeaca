/*
 * Builds the sequence manager for RNDIS or USB sessions with ASTRO-family radios stored NVM-only
 * or as a single instance, for every operation except UpdateDevice. It wraps the given pipe in a
 * plain RCMP message executor and hands that executor, with the session parameters, to an
 * AstroCpsSequenceManager.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.SequenceManager;

namespace Pritatro.Common.Communication.CommunicationManager
{
    [Initializer(ConnectionType.RNDIS | ConnectionType.USB, ProductFamily.ASTRO | ProductFamily.ASTRO_T7_SERIES, RadioStorage.Single_Instance | RadioStorage.NvmOnly, RadioOperation.RADIO_OPERATION_ALL & ~RadioOperation.UpdateDevice)]
    internal class AstroCpsSequenceManagerCreator: ISequenceManagerCreator
    {
        /// <summary>
        /// deviceInfo and operation are accepted but not read here.
        /// </summary>
        public ISequenceManager Create(ICommunicationPipe iCommPipe, DeviceInfo deviceInfo, SessionParameter sessionParameter, RadioOperation operation)
        {            
            IMessageExecutor messageExecutor = newRcmpMessageExecutor.newRMessageExecutor(iCommPipe);
            return new AstroCpsSequenceManager(messageExecutor, sessionParameter);
        }

        public System.Type ExpectedType
        {
            get { return typeof(AstroCpsSequenceManager); }
        }
    }
}
