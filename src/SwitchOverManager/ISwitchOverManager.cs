/*
 * Declares one operation that asks a device to switch over a given session after a delay.
 */
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.SwitchOverManager
{
    public interface ISwitchOverManager
    {
        void SwitchOver( DeviceInfo deviceInfo, ushort sessionID, uint delayTime, SwitchOverOption option );
    }
}
