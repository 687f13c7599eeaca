/*
 * Fills an existing DeviceInfo in place from a PCR inventory reply, as an extension method. It
 * copies identity and version fields and then sets the radio state to Radio, whatever the reply
 * holds. Fields the inventory does not supply keep their earlier values.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.PCR.Models;

namespace Pritatro.Common.Communication.SequenceManager.Helpers
{
    public static class DeviceInfoHelper
    {
        public static void MapFromDeviceInventoryResponse(this DeviceInfo deviceInfo, PCRDeviceInventory deviceInventory)
        {
            deviceInfo.ModelNumber = deviceInventory.Model;
            deviceInfo.TanapaNumber = deviceInventory.Fanapa;
            deviceInfo.SoftwareVersion = deviceInventory.ApFwVersion;
            deviceInfo.CodeplugVersion = deviceInventory.CodeplugVersion;
            deviceInfo.Family = deviceInventory.ProductFamily;
            deviceInfo.SerialNumber = deviceInventory.Lsn;
            deviceInfo.IMEI = deviceInventory.Imei;
            deviceInfo.RadioState = RadioState.Radio;
        }
    }
}
