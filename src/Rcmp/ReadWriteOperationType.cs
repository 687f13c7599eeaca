namespace Pritatro.Common.Communication.Rcmp
{
    /// <summary>
    /// Operation byte of the model number request: 0 reads, 1 writes.
    /// </summary>
    public enum ReadWriteOperationType : byte
    {
        READ = 0x00,
        WRITE = 0x01
    }
}
