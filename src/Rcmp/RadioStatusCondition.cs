/*
 * Names the one-byte radio status conditions. The values are not contiguous: they run from 0x00 to
 * 0x19, then jump to scattered values up to 0x54. The members after the blank line are aliases.
 * Each alias has the value of an earlier member and adds no new byte, so two names can describe
 * the same condition.
 */
namespace Pritatro.Common.Communication.Rcmp
{
    /// <summary>
    /// Radio status conditions
    /// </summary>
    public enum RadioStatusCondition : byte
    {
        Squelch = 0x00,
        SynthesizerLockDetect = 0x01,
        RSSI = 0x02,
        BatteryValue = 0x03,
        LowBattery = 0x04,
        PowerUpStatus = 0x05,
        AbacusTuningStatus = 0x06,
        ModelNumber = 0x07,
        SerialNumber = 0x08,
        ReadESN = 0x09,
        IFInputSignalStrength = 0x0A,
        ReadProductSerialNumber = 0x0B,
        FrequencyOffset = 0x0C,
        CurrentSignallingMode = 0x0D,
        RadioID = 0x0E,
        RadioAlias = 0x0F,
        GenericOptionBoardAvailable = 0x10,
        BanditWirelineBoardAvailable = 0x11,
        AlternativeImageStatusOfBanditControllerFPGA = 0x12,
        AlternativeImageStatusOfBanditWirelineFPGA = 0x13,
        NeptuneFeatureStatus = 0x14,
        MeterStatusOfBanditFPGA = 0x15,
        Select5RadioID = 0x16,
        PrivacyType = 0x17,
        BluetoothAddress = 0x18,
        SidebandSuppression = 0x19,
        /// <summary>
        /// This jumps from 0x19 to 0x2D. No member has a value in between, and the later values
        /// 0x4B, 0x4E, 0x50, 0x51 and 0x54 leave gaps of their own.
        /// </summary>
        RadioUpdateStatus = 0x2D,
        PhysicalSerialNumber = 0x4B,
        DefaultGatewayNetworkAttachment = 0x4E,
        SMADate = 0x50,
        WarrantyDate = 0x51,
        NTPSyncStatus = 0x54,

        // Other spellings used by the callers
        BatteryLow = LowBattery,
        /// <summary>
        /// BatteryLow and RadioLowBattery both equal 0x04. Enum.ToString on a value with several
        /// names may give any of those names, so text output is not a reliable way to tell aliases
        /// apart.
        /// </summary>
        RadioLowBattery = LowBattery,
        FPGAControllerStatus = AlternativeImageStatusOfBanditControllerFPGA,
        FPGAWirelineStatus = AlternativeImageStatusOfBanditWirelineFPGA,
        WirelineAvailable = BanditWirelineBoardAvailable,
        NTPConfigurationStatus = NTPSyncStatus,
        /// <summary>
        /// This alias shares 0x4E with DefaultGatewayNetworkAttachment, even though its name does
        /// not suggest that condition.
        /// </summary>
        RadioStatusPatchType = DefaultGatewayNetworkAttachment,
        RadioStatusPhysicalSerialNumber = PhysicalSerialNumber,
        RadioStatusSMADate = SMADate,
        RadioStatusWarrantyDate = WarrantyDate,
    }
}
