/*
 * Declares an executor that sends messages over its pipe, with setup and teardown hooks and a
 * receive timeout setter.
 */
namespace Pritatro.Common.Communication
{
    #region IMessageExecutor

    using Pritatro.Common.Communication.CommunicationPipe;

    public interface IMessageExecutor
    {
        ICommunicationPipe CommPipe { get; set; }

        void Setup();

        void TearDown();

        void SendAndReceiveMessage(IMessage msg);

        void SetRxTimeoutTimer(int timeout);
    }
    #endregion
}
