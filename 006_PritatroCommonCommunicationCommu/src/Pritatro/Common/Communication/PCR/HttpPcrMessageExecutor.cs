using System.Net.Http;
using CommonCommunicationError;
using GeneralError;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.PCR
{
    /// <summary>
    /// Sends HTTP messages of the PCR units (job-based programming and provisioning) through an
    /// HTTP pipe, one at a time, and lets each message decode its response.
    /// </summary>
    public class HttpPcrMessageExecutor : MessageExecutorBase
    {
        public HttpPcrMessageExecutor(ICommunicationPipe pipe)
        {
            CommPipe = pipe;
        }

        protected override void validateSendBuffer(byte[] sendBuffer, int length)
        {
        }

        public override void SendAndReceiveMessage(IMessage msg)
        {
            preSendMessage(msg);
            HttpPcrMessageBase message = msg as HttpPcrMessageBase;
            if (message == null)
            {
                throw new GeneralException(GeneralErrorCode.InvalidParameter);
            }

            IHttpCommPipe pipe = CommPipe as IHttpCommPipe;
            if (pipe == null)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.NO_TRANSPORT_OPTION);
            }

            lock (sendBuffer.SyncRoot)
            {
                using (HttpResponseMessage response = pipe.RequestData(message.RequestMessage, message.ReadTimeout))
                {
                    message.DecodeResponse(response);
                }
            }
        }
    }
}
