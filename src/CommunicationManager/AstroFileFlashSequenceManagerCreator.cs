using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.Pba;

namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// Builds the flashport upgrade manager of a wired Astro radio that keeps its codeplug in
    /// files: the managed one (which puts the passwords under the radio's key) for an archive
    /// session, the plain one otherwise.
    /// </summary>
    [Initializer(ConnectionType.RNDIS | ConnectionType.USB, ProductFamily.ASTRO | ProductFamily.ASTRO_T7_SERIES, RadioStorage.File | RadioStorage.NvmAndFile, RadioOperation.UpdateDevice)]
    internal class AstroFileFlashSequenceManagerCreator : ISequenceManagerCreator
    {
        public ISequenceManager Create(ICommunicationPipe iCommPipe, DeviceInfo deviceInfo, SessionParameter sessionParameter, RadioOperation operation)
        {
            IMessageExecutor messageExecutor = newRcmpMessageExecutor.newRMessageExecutor(iCommPipe);
            if (sessionParameter != null && sessionParameter.ArchiveSession)
            {
                return new AstroManagedFileFlashSequenceManager(messageExecutor, sessionParameter);
            }
            return new AstroFileFlashSequenceManager(messageExecutor, sessionParameter);
        }

        public System.Type ExpectedType
        {
            get { return typeof(AstroFileFlashSequenceManager); }
        }
    }
}
