using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// Selects the memory later reads and writes address (one byte, MEMORY_TYPE). Opcode 0x10.
    /// </summary>
    public class SBEPSetMemoryType : SbepMessage
    {
        private readonly MEMORY_TYPE _memoryType;

        public SBEPSetMemoryType(ICommunicationPipe pipe, MEMORY_TYPE memoryType)
            : base(pipe)
        {
            _memoryType = memoryType;
        }

        protected override byte Opcode
        {
            get { return 0x10; }
        }

        protected override byte[] BuildPayload()
        {
            return new byte[] { (byte)_memoryType };
        }
    }
}
