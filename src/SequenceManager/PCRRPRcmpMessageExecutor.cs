using Pritatro.Common.Communication.CommunicationPipe;
using GeneralError;

namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// Executor for remote programming that replaces the base send buffer with a much larger one so
    /// huge blocks can be sent.
    /// </summary>
    public class PCRRPRcmpMessageExecutor : PcrRcmpMessageExecutor
    {
        /// <summary>
        /// 52428800 bytes = 2 * 25 MiB (2 * 26214400).
        /// </summary>
        private static readonly int PCR_RP_SEND_BUFFER_SIZE = 52428800; // 2-copy MD, 2 * 25MB

        public PCRRPRcmpMessageExecutor(ICommunicationPipe commPipe, int commTimeout) : base(commPipe, commTimeout)
        {
            //For PcoRP programming, set the send buffer size to 50MB, since we need to update MPB:FUSION in huge block size(25M)
            sendBuffer = new byte[PCR_RP_SEND_BUFFER_SIZE];
        }

        protected override void preSendMessage(IMessage msg)
        {
            if (msg == null)
            {
                throw new GeneralException(GeneralErrorCode.NULL_REF);
            }
            // SetMessageTimeout has no pinning effect here; a message that already carries a
            // larger timeout keeps it.
            if (CommTimeout > msg.ReadTimeout)
            {
                //we only update the timeout if it hasn't been set explicitly to
                //something larger.
                msg.ReadTimeout = CommTimeout;
            }
        }
    }
}
