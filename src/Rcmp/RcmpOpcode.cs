namespace Pritatro.Common.Communication.Rcmp
{
    /// <summary>
    /// Command opcodes of the messages that do not write their opcode as a number. ISH is the
    /// ISH command group, combined with a subcode (ISH | WRITE_ISH_SUBCODE).
    /// </summary>
    public enum RcmpOpcode : ushort
    {
        OP_SOFT_POT = 0x0001,
        OP_TX_FREQ = 0x0002,
        OP_RX_FREQ = 0x0003,
        OP_TX = 0x0004,
        OP_RX = 0x0005,
        OP_TX_CONFIG = 0x0006,
        OP_RCV_CONFIG = 0x0008,
        OP_POW_LEV = 0x0009,
        OP_WRITE_RX_BER_CTRL = 0x000A,
        OP_RX_BER_SYNC = 0x000B,
        VERSION = 0x000F,
        OP_READ_WRITE_SERIAL_NO = 0x0011,
        OP_READ_WRITE_MODEL_NO = 0x0012,
        OP_READ_UNIQ_ID = 0x0013,
        RCMP_XCMP_CP_ATTRIBUTE = 0x0026,
        XCMP_DATE_AND_TIME = 0x0027,
        XCMP_READ_LP_INFO = 0x002A,
        /// <summary>
        /// The language pack control command; delete is its operation 0x10.
        /// </summary>
        XCMP_DELETE_LP = 0x002B,

        ISH = 0x0100,
        OP_READ_ISH_ITEM = 0x0101,
        WRITE_ISH_SUBCODE = 0x0003,
        OP_READ_ISH_TYPE_SET = 0x0104,
        OP_READ_ISH_ID_SET = 0x0105,
        OP_ISH_MODE = 0x0106,
        ISH_DELETE_TYPE_SUBCODE = 0x0009,

        ENTER_BOOT_MODE = 0x0200,
        OP_READ_RADIO_KEY = 0x0209,
        OP_UNLOCK_SECURITY = 0x020A,

        XCMP_FILE_COMMUNICATIONS = 0x0445,
        XCMP_RADIO_SECURE_CONNECect = 0x0481,
    }
}
