/*
 * Copies a PCR inventory reply into a PCRDeviceInfo in place. It covers the fields of the
 * DeviceInfo mapping plus out-of-box state, last job uuid, BP firmware, extra serials, region, a
 * second IMEI and two MAC addresses, and it ends by setting the state to Radio.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.PCR.Models;
using System;
using System.Globalization;

namespace Pritatro.Common.Communication.SequenceManager.Helpers
{
    public static class PCRDeviceInfoHelper
    {
        public static void MapFromDeviceInventoryResponse(this PCRDeviceInfo deviceInfo, PCRDeviceInventory deviceInventory)
        {
            deviceInfo.RadioOobState = deviceInventory.RadioOobState;
            deviceInfo.LastSetJobUuid = deviceInventory.LastSetJobUuid;
            deviceInfo.ModelNumber = deviceInventory.Model;
            deviceInfo.TanapaNumber = deviceInventory.Fanapa;
            deviceInfo.SoftwareVersion = deviceInventory.ApFwVersion;
            deviceInfo.BpFirmwareVersion = deviceInventory.BpFwVersion;
            deviceInfo.CodeplugVersion = deviceInventory.CodeplugVersion;
            deviceInfo.Family = deviceInventory.ProductFamily;
            deviceInfo.SerialNumber = deviceInventory.Lsn;
            deviceInfo.PhysicalSerialNumber = deviceInventory.Psn;
            deviceInfo.ElectronicSerialNumber = deviceInventory.BpEsn;
            // Region is the only value converted rather than copied. Convert.ToByte throws on a
            // value above 255 or on text that is not a number. When that happens, the fields above
            // are already overwritten and the ones below stay unchanged.
            deviceInfo.Region = Convert.ToByte(deviceInventory.Region, CultureInfo.InvariantCulture);
            deviceInfo.IMEI = deviceInventory.Imei;
            deviceInfo.IMEI2 = deviceInventory.Imei2;
            deviceInfo.BluetoothMacAddress = deviceInventory.BtMacAddress;
            deviceInfo.ApWifiMacAddress = deviceInventory.WifiMacAddress;
            deviceInfo.RadioState = RadioState.Radio;
        }
    }
}
