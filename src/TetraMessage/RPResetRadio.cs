using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// Resets an RP radio for a reason (one byte, RpResetReason). Message ID 0x05.
    /// </summary>
    public class RPResetRadio : RpMessage
    {
        private readonly byte _reason;

        public RPResetRadio(ICommunicationPipe pipe, byte reason)
            : base(pipe)
        {
            _reason = reason;
        }

        protected override byte MessageId
        {
            get { return 0x05; }
        }

        protected override byte[] BuildData()
        {
            return new byte[] { _reason };
        }
    }
}
