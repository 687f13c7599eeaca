using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// Answers a radio's version request: the host is ready for RP. Message ID 0x04.
    /// </summary>
    public class RPVerReqReply : RpMessage
    {
        public RPVerReqReply(ICommunicationPipe pipe)
            : base(pipe)
        {
        }

        protected override byte MessageId
        {
            get { return 0x04; }
        }
    }
}
