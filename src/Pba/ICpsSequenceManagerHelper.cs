/*
 * Declares a reduced session, read and write set; compared with ISequenceManager, ReadDevice has
 * no skipped block list and WriteDevice no password or depot flag.
 */
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.Pba
{
    public interface ICpsSequenceManagerHelper
    {
        PbaObject ReadDevice(PbaObject referencePba, ushort sessionID);

        PbaObject WriteDevice(PbaObject pbaObject, ushort sessionID);

        void OpenSession(ushort sessionID, RadioOperation operation);

        void CloseSession(ushort sessionID, RadioOperation operation, bool pendingDeploy);
    }
}
