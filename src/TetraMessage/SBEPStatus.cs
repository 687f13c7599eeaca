using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// Asks the radio for its status byte (the mode and readiness flags the device factories
    /// decode). A quick check waits one second for the answer instead of the default timeout. The
    /// request carries OperationFlag. Opcode 0x01.
    /// </summary>
    public class SBEPStatus : SbepMessage
    {
        private readonly bool _quickCheck;

        public SBEPStatus(ICommunicationPipe pipe, bool quickCheck = false)
            : base(pipe)
        {
            _quickCheck = quickCheck;
        }

        /// <summary>
        /// The flag byte the request carries.
        /// </summary>
        public byte OperationFlag { get; set; }

        /// <summary>
        /// The radio's status byte.
        /// </summary>
        public byte Status { get; private set; }

        protected override int ReplyTimeout
        {
            get { return _quickCheck ? 1000 : base.ReplyTimeout; }
        }

        protected override byte Opcode
        {
            get { return 0x01; }
        }

        protected override byte[] BuildPayload()
        {
            return new byte[] { OperationFlag };
        }

        protected override bool ParseReply(byte[] payload)
        {
            if (payload.Length != 1)
            {
                return false;
            }
            Status = payload[0];
            return true;
        }
    }
}
