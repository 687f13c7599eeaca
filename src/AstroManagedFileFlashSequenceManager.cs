/*
 * Specializes the file flash sequence so that, before the inherited write runs, the PIN, Wi-Fi and
 * external data modem passwords in the write object are updated, and that same object is returned.
 */
using Pritatro.Common.Communication.Pba;

namespace Pritatro.Common.Communication
{
    public class AstroManagedFileFlashSequenceManager : AstroFileFlashSequenceManager
    {
        public AstroManagedFileFlashSequenceManager(IMessageExecutor rcmpWrapper, Pritatro.Common.Parameters.SessionParameter sessionParameter)
            : base(rcmpWrapper, sessionParameter)
        {
        }


        public override PbaObject WriteDevice(PbaObject writePBA, ushort sessionID, string pcrNewPassword, bool hostedDepotOperation = false)
        {
            // Progress reporting is optional, so the scope is set only when an indicator is
            // attached.
            if (ProgressIndicator != null)
            {
                ProgressIndicator.SetCurrentScope(0, 7);
            }

            UpdatePINPasswordBeforeWrite(writePBA);

            UpdateWiFiPasswordBeforeWrite(writePBA);

            UpdateExternalDataModemPasswordBeforeWrite(writePBA);

            base.WriteDevice(writePBA, sessionID, null, hostedDepotOperation);

            return writePBA;
        }
    }
}
