using GeneralError;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.PCR
{
    /// <summary>
    /// Sends HTTP messages of the PCR units (job-based programming and provisioning) through an
    /// HTTP pipe, one at a time, and lets each message decode its response; it takes only PCR messages.
    /// </summary>
    public class HttpPcrMessageExecutor : HttpMessageExecutor
    {
        public HttpPcrMessageExecutor(ICommunicationPipe pipe)
            : base(pipe)
        {
        }

        public override void SendAndReceiveMessage(IMessage msg)
        {
            if (msg != null && !(msg is HttpPcrMessageBase))
            {
                throw new GeneralException(GeneralErrorCode.InvalidParameter);
            }
            base.SendAndReceiveMessage(msg);
        }
    }
}
