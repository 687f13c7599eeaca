/*
 * Declares updating a device from a PbaObject within a session, plus a separate validation step.
 */
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.Pba
{
    public interface IUpdatesDeviceForFlash
    {
        void UpdateDevice(PbaObject pbaObject, ushort sessionId, bool hostedDepotOperation);

        void ValidateUpdate();
    }
}
