/*
 * Device reads are routed through the base class's managed read path, and everything else is
 * inherited from the file-sequence manager.
 */
using System.Collections.Generic;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Parameters;

namespace Pritatro.Common.Communication
{
    public class AstroManagedFileSeqManager : AstroFileSeqManager, IDepotSequenceManager
    {
        public AstroManagedFileSeqManager(IMessageExecutor rcmpWrapper, SessionParameter sessionParameter)
            : base(rcmpWrapper, sessionParameter)
        {
        }

        public override PbaObject ReadDevice(PbaObject referencePba, ushort sessionID, List<ushort> skippedIshTypes = null)
        {
            // The skippedIshTypes list is not passed on, so it has no effect on this read.
            return ManagedReadDevice(referencePba, sessionID);
        }
    }
}
