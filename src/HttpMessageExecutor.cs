using CommonCommunicationError;
using GeneralError;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Exchanges HTTP messages with a unit through an HTTP pipe, one at a time; each message keeps
    /// the status and text of its answer.
    /// </summary>
    public class HttpMessageExecutor : MessageExecutorBase
    {
        public HttpMessageExecutor(ICommunicationPipe pipe)
        {
            CommPipe = pipe;
        }

        protected override void validateSendBuffer(byte[] sendBuffer, int length)
        {
        }

        public override void SendAndReceiveMessage(IMessage msg)
        {
            preSendMessage(msg);
            var message = msg as HttpMessage;
            if (message == null)
            {
                throw new GeneralException(GeneralErrorCode.ErrorInvalidParam);
            }
            var pipe = CommPipe as IHttpCommPipe;
            if (pipe == null)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.NO_TRANSPORT_OPTION);
            }
            lock (sendBuffer.SyncRoot)
            {
                using (var response = pipe.RequestData(message.RequestMessage, message.ReadTimeout))
                {
                    message.DecodeResponse(response);
                }
            }
        }
    }
}
