using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.Pba;

namespace Pritatro.Common.Communication
{
    /// <summary>
    ///	Managed OTAP implementation for Radio specific FileSeqManager
    ///	Implements operations that are common to few Radio products
    /// </summary>
    public class AstroManagedOtapFileSeqManager : AstroOtapFileSeqManager
    {
        #region  ---Constructor---
        /// <summary>
        /// The timer and session parameters pass straight through to the OTAP base.
        /// </summary>
        public AstroManagedOtapFileSeqManager(AstroOtapRcmpMessageExecutor rcmpWrapper, int inactivityTimer, SessionParameter sessionParameter)
            : base(rcmpWrapper, inactivityTimer, sessionParameter)
        {
        }
        #endregion

        /// <summary>
        /// Codeplug reads go through managed reading instead of the base read path. Writes, session
        /// handling and program mode are inherited unchanged.
        /// </summary>
        public override PbaObject ReadDevice(PbaObject referencePba, ushort sessionID, System.Collections.Generic.List<ushort> skippedIshTypes = null)
        {
            return ManagedReadDevice(referencePba, sessionID);
        }
    }
}
