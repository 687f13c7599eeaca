/*
 * Names the one-byte serial number operations as read/write pairs. The aliases after the blank
 * line reuse these values, and several names fall on the same byte.
 */
namespace Pritatro.Common.Communication.Rcmp
{
    /// <summary>
    /// Serial number operations
    /// </summary>
    public enum SerialNumberOperationType : byte
    {
        /// <summary>
        /// Each read has an even value, and the matching write is one higher. For example,
        /// ReadWiFiMACAddress is 0x0A and WriteWiFiMACAddress is 0x0B.
        /// </summary>
        ReadRadioSerialNumber = 0x00,
        WriteRadioSerialNumber = 0x01,
        ReadESN = 0x02,
        WriteESN = 0x03,
        ReadMACAddress = 0x04,
        WriteMACAddress = 0x05,
        ReadProductSerialNumber = 0x06,
        WriteProductSerialNumber = 0x07,
        ReadOptionBoardSerialNumber = 0x08,
        WriteOptionBoardSerialNumber = 0x09,
        ReadWiFiMACAddress = 0x0A,
        WriteWiFiMACAddress = 0x0B,

        // Other spellings used by the callers
        ReadDeviceSerialNumber = ReadRadioSerialNumber,
        WriteDeviceSerialNumber = WriteRadioSerialNumber,
        /// <summary>
        /// QueryCpsSerialNumber and SerialQuickId are both 0x00, the same as ReadRadioSerialNumber
        /// and ReadDeviceSerialNumber.
        /// </summary>
        QueryCpsSerialNumber = ReadRadioSerialNumber,
        SerialQuickId = ReadRadioSerialNumber,
        QueryCustomerSerialNumber = ReadESN,
        SerialESNText = ReadESN,
        ReadProductionSerialNumber = ReadProductSerialNumber,
        WriteProductionSerialNumber = WriteProductSerialNumber,
        ReadRepeaterMacAddress = ReadMACAddress,
        WriteMacAddress = WriteMACAddress,
    }
}
