#region Using Directives
using System;
using System.Runtime.InteropServices;
#endregion

namespace Pritatro.Common.Communication.TetraUtility
{
    #region Public Enumerations

    /// <summary>
    /// BigEndian is 3, not 1, and RadioByteOrder must keep the same numbers for the two shared
    /// names. The other spellings callers use share the value of the member they name.
    /// </summary>
    public enum ByteOrder
    {
        LittleEndian = 0,
        BigEndian = 3,
        BIG_ENDIAN = BigEndian,
        UnInitialized = 4,
        BYTE_ORDER_UNDEFINED = UnInitialized,
        Undefined = UnInitialized,
        UnknowType = 5,
        Unknown = UnknowType,
        UNKNOWN = UnknowType,
        BYTE_ORDER_UNKNOWN = UnknowType,
    }

    #region FDI Version
    /// <summary>
    /// FDI Version enum type. The FDI packers know two layouts: TETRAFDIV3 (FDIV3V4, 12-byte unit
    /// headers) and every other version, which packs as FDIV5 (8-byte unit headers).
    /// VERSION_1_1 and FDI1_3_9 are the values the sequence managers start from before the
    /// memory map gives the radio's version.
    /// </summary>
    public enum FDIVersion
    {
        Unknown = 0,
        V2x = 2,
        TETRAFDIV3 = 3,
        FDIV3V4 = TETRAFDIV3,
        V5x = 5,
        FDIV5 = V5x,
        VERSION_1_1 = 11,
        FDI1_3_9 = 139,
    }
    #endregion

    /// <summary>
    /// Store the Cpu based upon the DSP Version
    /// </summary>
    public enum CPUType
    {
        PATRIOT,
        OMAP,
        RED_CAP,
        FREON,
        GEMSTONE,
        TTWP,
        UNKNOWN,
        CPU_TYPE_UNKNOWN = UNKNOWN
    };

    public enum S19Type
    {
        S_HEADER, 
        S_DATA, 
        S_TERMINATOR
    }

    public enum USB_CONNECTION_STATUS
    {
        NoDeviceConnected = 0,
        DeviceConnected = 1,
        DeviceFailedEnumeration = 2,
        DeviceGeneralFailure = 3,
        DeviceCausedOvercurrent = 4,
        DeviceNotEnoughPower = 5,
        DeviceNotEnoughBandwidth = 6,
        DeviceHubNestedTooDeeply = 7,
        DeviceInLegacyHub = 8,
        DeviceEnumerating = 9,
        DeviceReset = 10,
        DeviceNoStatus = NoDeviceConnected,
        UsbDeviceNotConnected = NoDeviceConnected,
        DeviceDisconnected = NoDeviceConnected
    };

    public enum USB_USER_ERROR_CODE
    {
        UsbUserSuccess = 0,
        UsbUserNotSupported = 1,
        UsbUserInvalidRequestCode = 2,
        UsbUserFeatureDisabled = 3,
        UsbUserInvalidHeaderParameter = 4,
        UsbUserInvalidParameter = 5,
        UsbUserMiniportError = 6,
        UsbUserBufferTooSmall = 7,
        UsbUserErrorNotMapped = 8,
        UsbUserDeviceNotStarted = 9,
        UsbUserNoDeviceConnected = 10
    };

    /// <summary>
    /// Stored as a byte, so the values must stay within 0 to 255.
    /// </summary>
    public enum NGCHDeviceComponent : byte
    {
        ControlHead = 0, 
        Transceiver, 
        UnKnown,
        unknown = UnKnown,
        NGCH_PORTABLE_DEVICE
    };

    #region Public Structs
    /// <summary>
    /// The layout is sequential so these pointers and sizes match the native structure field for
    /// field; the field order must not change.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    unsafe public struct HuffedStruct
    {
        public byte *pHuffPromptDataTable;
        public byte *pHuffDecodeTable;
        public byte *pHuffOffsetTable;
        public uint nHuffPromptDataTableSize;
        public uint nHuffDecodeTableSize;
        public uint nHuffOffsetTableSize;
    }

    /// <summary>
    /// A managed form of HuffedStruct in which the three tables are given as offsets into huffData
    /// rather than as pointers.
    /// </summary>
    public struct HuffedStructCS
    {
        public byte[] huffData;
        public UInt32 huffPromptDataPtr;
        public UInt32 huffDecodeTablePtr;
        public UInt32 huffOffsetTablePtr;
        public UInt32 huffPromptDataTableSize;
        public UInt32 huffDecodeTableSize;
        public UInt32 huffOffsetTableSize;
    }

    public struct FlashAttribute
    {
        public uint startAddr; //start address for PATRIOT, 0xFFFFFFFF for OMAP
        public uint lastAddr; //last address for PATRIOT, 0xFFFFFFFF for OMAP
        public uint blockSize; //block size in bytes, 0xFFFFFFFF for OMAP
    }

    #region Metadata enum type.
    /// <summary>
    /// Metadata type enum type.
    /// </summary>
    public enum MetadataType
    {
        None = 0,
        audio_template,
        audio_template_legacy,
        cp,
        model_table,
        data_logic,
        gui,
        migration,
        profile,
        software,
        packet_dlls,
        comm_config,
        comm_kernel,
        comm_flashstrap,
        llp,
        user_data,
        selling_feature,
        selling_feature_info,
        sub_packet,
        project_info,
        help_depot,
        help_customer,
        sensitive_fields,
        suk,
        misc,
        AudioDevDesc,  // allaudio.dat file for NGCH audio
        suk_configuration, // suk_configuration.txt 
        safe_upstart_kernel,
    }
    #endregion

    #region Release ID Type
    /// <summary>
    /// The enum type of Release ID
    /// </summary>
    public enum ReleaseIDType
    {
        /// <summary>
        /// These values are numbered explicitly, so inserting a new member does not shift the
        /// existing ones.
        /// </summary>
        ReleaseIDNone = 0x00,
        None = ReleaseIDNone,
        ReleaseIDWithoutFP = 0x01,
        ReleaseIDWithFP = 0x02,
        ReleaseIDExtension = 0x03,
        ReleaseIDInvalid = 0x04,
        TypeFoodfight = 0x05,
        TypeAdhoc = 0x06,
        TypeUB = 0x07
    }
    #endregion
                    
    #region PSC/OP Values enum of radios for Tetra module
    /// <summary>
    /// PSC/OP Values Enumeration of radios for Tetra module
    /// </summary>
    public enum PSCOP
    {
        NPR = 0,
        PC = 1,
        PR = 2,
        PRP = 3,
    }

    #endregion

    public enum RadioByteOrder
    {
        LittleEndian = 0,
        BigEndian = 3,
    }
#endregion
}
#endregion
