using Pritatro.Common.Communication;

namespace Pritatro.Common.Communication
{
    public enum ConnectionState
    {
        Connected,
        NotConnected
    }
    internal enum DeviceInitType
    {
        /// <summary>
        /// Values are implicit, 0 to 2, and must match the initialization type byte read from the
        /// broadcast payload.
        /// </summary>
        DeviceInitStatus,
        DeviceInitComplete,
        DeviceStatusUpdate,
        /// <summary>
        /// The radio is still initializing and asks each device for its own init status.
        /// </summary>
        DeviceNotInit = DeviceInitStatus
    }
    internal enum DeviceType
    {
        /// <summary>
        /// Values are cast straight from the device type byte of the init broadcast; an undefined
        /// byte yields an unnamed value rather than an error.
        /// </summary>
        UnknownDevice = 0x00,
        RFTransceiver = 0x01,
        ControlHead = 0x02,
        SirenPA = 0x03,
        Vrs = 0x04,
        TrcConsolette = 0x05,
        VehicularAdapter = 0x06,
        OptionBoard = 0x07,
        AutoTestSystem = 0x08,
        ExternalMic = 0x09,
        /// <summary>
        /// 0x0A is the device type this program sends in its own init broadcast.
        /// </summary>
        PCApplication = 0x0A,
        ExternalAccessory = 0x0B,
        UniversalRelaysController = 0x0C
    }
    


    //XNL opcode
    internal enum XnlOpcodes :ushort
    {
        /// <summary>
        /// Reserved is the default Xnl opcode of a new packet until one is set or read.
        /// </summary>
        Reserved = 0x0000,
        MasterPresentBroadcast = 0x0001,
        MasterStatusBroadcast = 0x0002,
        DeviceMasterQuery = 0x0003,
        DeviceAuthKeyRequest = 0x0004,
        DeviceAuthKeyReply = 0x0005,
        DeviceConnectRequest = 0x0006,
        DeviceConnectReply = 0x0007,
        DeviceConnReply = DeviceConnectReply,
        DeviceSysMapRequest = 0x0008,
        DeviceSysMapBroadcast = 0x0009,
        DeviceResetMessage = 0x000A,
        DataMessage = 0x000B,
        DataMessageAck = 0x000C
    }

    //RNL opcode
    internal enum RnlOpcodes : byte
    {
        /// <summary>
        /// DataMessage is the default Rnl opcode of a new packet; these values are written as the
        /// single opcode byte.
        /// </summary>
        DataMessage = 0x00,
        DataMessageReply = 0x01,
        BroadcastMessage = 0x10
    }

    internal enum NLProtocolType : byte
    {
        Xnl = 0x00,
        Rnl = 0x01
    }

    /// <summary>
    /// XNL path type
    /// </summary>
    public enum TargetBoard : byte
    {
        /// <summary>
        /// connect to transmiter(control-head)
        /// </summary>
        XnlTargetTX = 0x00,
        /// <summary>
        /// connect to receiver(main-board)
        /// </summary>
        XnlTargetRX = 0x01,
        /// <summary>
        /// the master board, the one that is not the repeater's receiver
        /// </summary>
        Master = XnlTargetTX
    }

    /// <summary>
    /// XNL protocol ID (packet type)
    /// </summary>
    internal enum XnlProtocol : byte
    {
        /// <summary>
        /// Control packets carry connection setup; Xcmp marks data messages such as the init
        /// broadcast.
        /// </summary>
        XnlControl = 0x00,
        Xcmp = 0x01,
        Xnl = XnlControl
    }

    internal enum XnlAuthenticationLevel
    {
        Internal = 0x00,
        External = 0x01,
        ExternalPrivate = 0x02
    }

    /// <summary>
    /// RNL command types for internal use
    /// </summary>
    internal enum ECommandType
    {
        /// <summary>
        /// Register Open command
        /// </summary>
        RNL_COMMAND_OPEN = 0,
        /// <summary>
        /// Register Close command
        /// </summary>
        RNL_COMMAND_CLOSE = 1,
        /// <summary>
        /// Register Send Data Message command
        /// </summary>
        RNL_COMMAND_SENDDATAMESSAGE = 2,
        /// <summary>
        /// Register Receive Data Message command
        /// </summary>
        RNL_COMMAND_RECEIVEMESSAGE = 3,
        /// <summary>
        /// Register Send Broadcast Message command
        /// </summary>
        RNL_COMMAND_SENDBROADCAST,
        /// <summary>
        /// Register XCMP Broadcast command
        /// </summary>
        RNL_COMMAND_REG_XCMP_BROADCAST,
        /// <summary>
        /// Unregister XCMP Broadcast command
        /// </summary>
        RNL_COMMAND_UNREG_XCMP_BROADCAST
    }
}
