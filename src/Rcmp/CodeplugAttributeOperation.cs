namespace Pritatro.Common.Communication.Rcmp
{
    /// <summary>
    /// Codeplug attribute operations
    /// </summary>
    public enum CodeplugAttributeOperation : byte
    {
        /// <summary>
        /// None is 0, so the default selects neither read nor write.
        /// </summary>
        None = 0x00,
        Read = 0x01,
        Write = 0x02,

        // Other spellings used by the callers
        ReadOperation = Read,
        WriteOperation = Write,
        QueryCodeplugAttribute = Read,
    }
}
