/*
 * Declares the factory entry point for sequence managers; it takes the same four inputs as
 * ISequenceManagerCreator.Create, in a different order.
 */
namespace Pritatro.Common.Communication.CommunicationManager
{
    public interface ISequenceManagerFactory
    {
        ISequenceManager CreateSequenceManager(Pritatro.Common.Communication.CommonUtil.DeviceInfo deviceInfo, Pritatro.Common.Communication.CommonUtil.RadioOperation operation, Pritatro.Common.Communication.CommunicationPipe.ICommunicationPipe iCommPipe, Pritatro.Common.Parameters.SessionParameter sessionParameter);
    }
}
