/*
 * Sends messages over a WiFi pipe through the inherited executor and changes only the pre-send
 * step. A null message throws NULL_REF, and a shorter read timeout is raised to CommTimeout,
 * without the base class's forced mode set by SetMessageTimeout.
 */
using GeneralError;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.SequenceManager
{
    public class PCRWiFiXcmpMessageExecutor: PcrRcmpMessageExecutor
    {
        public PCRWiFiXcmpMessageExecutor(ICommunicationPipe commPipe, int commTimeout): base(commPipe, commTimeout) { }

        protected override void preSendMessage(IMessage msg)
        {
            if (msg == null)
            {
                throw new GeneralException(GeneralErrorCode.NULL_REF);
            }
            if (CommTimeout > msg.ReadTimeout)
            {
                //we only update the timeout if it hasn't been set explicitly to
                //something larger.
                msg.ReadTimeout = CommTimeout;
            }
        }
    }
}
