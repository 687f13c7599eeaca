namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Operation byte of the datecode request: 0x00 reads the datecode, 0x01 writes it.
    /// </summary>
    public enum RCMP_DATECODE_OPERATION : byte
    {
        RCMP_DATECODE_OPERATION_READ = 0x00,
        RCMP_DATECODE_OPERATION_WRITE = 0x01
    }
}
