namespace Pritatro.Common.Communication.Rcmp
{
    /// <summary>
    /// Operation byte of the softpot request. The read operations send no values; the write
    /// operations send them.
    /// </summary>
    public enum OperationType : byte
    {
        OP_READ = 0x00,
        OP_WRITE = 0x01,
        OP_WRITE_PROTECT = 0x02,
        OP_READ_MILITARY_RSSI = 0x03,
        OP_READ_TX_ERROR = 0x04,
        OP_READ_RX_ERROR = 0x05
    }
}
