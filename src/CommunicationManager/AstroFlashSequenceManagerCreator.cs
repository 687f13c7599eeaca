using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.Pba;

namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// Builds the flashport upgrade manager of a wired Astro radio that keeps its codeplug as ISH
    /// items (single instance or NVM only); the upgrade and its codeplug go as files, as on the
    /// file radios.
    /// </summary>
    [Initializer(ConnectionType.RNDIS | ConnectionType.USB, ProductFamily.ASTRO | ProductFamily.ASTRO_T7_SERIES, RadioStorage.Single_Instance | RadioStorage.NvmOnly, RadioOperation.UpdateDevice)]
    internal class AstroFlashSequenceManagerCreator : ISequenceManagerCreator
    {
        public ISequenceManager Create(ICommunicationPipe iCommPipe, DeviceInfo deviceInfo, SessionParameter sessionParameter, RadioOperation operation)
        {
            IMessageExecutor messageExecutor = newRcmpMessageExecutor.newRMessageExecutor(iCommPipe);
            return new AstroFileFlashSequenceManager(messageExecutor, sessionParameter);
        }

        public System.Type ExpectedType
        {
            get { return typeof(AstroFileFlashSequenceManager); }
        }
    }
}
