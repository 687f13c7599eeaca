/*
 * Builds the sequence manager for the device being opened. PCR500 devices are handed to the HTTP
 * creator. Any other device gets one RCMP message executor over the supplied pipe, shared with an
 * ISH handler and an IO controller. Archive sessions get the archive-wire variant of the manager.
 */
using Autofac;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.Parameters;
using Pritatro.Common.Communication.CommunicationManager.Creators.SequenceManager.PCR;

namespace Pritatro.Common.Communication.CommunicationManager
{
    [Initializer(ConnectionType.RNDIS, ProductFamily.PMR, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL)]
    internal class PcrCpsSequenceManagerCreator : ISequenceManagerCreator
    {
        public ISequenceManager Create(ICommunicationPipe communicationPipe, DeviceInfo deviceInfo, SessionParameter sessionParameter, RadioOperation operation)
        {
            // PCR500 radios return here, so none of the RCMP objects below are ever built for
            // them.
            if (deviceInfo.Family == ProductFamily.PCR500)
            {
                return new PcrHttpSequenceManagerCreator().Create(communicationPipe, deviceInfo, sessionParameter, operation);
            }

            var messageExecutor = new PcrRcmpMessageExecutor(communicationPipe, 22000);

            var retry = 1000;

            var commonIshHandler = new IshHandler.CommonIshHandler(messageExecutor, retry);
            var radioControlOps = new IshHandler.IOController(messageExecutor, retry, true);

            // A null session parameter goes to the ordinary CPS sequence manager.
            if (sessionParameter != null && sessionParameter.ArchiveSession)
            {
                return new PcrCpsArchiveWireSequenceManager(messageExecutor, retry, radioControlOps, commonIshHandler);
            }

            return new PcrCpsSequenceManager(messageExecutor, retry, radioControlOps, commonIshHandler);
        }
    }
}
