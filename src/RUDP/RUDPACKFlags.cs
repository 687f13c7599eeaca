namespace Pritatro.Common.Communication.RUDP
{
    /// <summary>
    /// Kind of a segment, read from its header flags and length; ERR for a flag mix that is not allowed.
    /// </summary>
    internal enum RUDPACKFlags
    {
        ERR,
        SYN,
        SYN_ACK,
        RST,
        RST_ACK,
        NUL,
        NUL_ACK,
        ACK,
        DATA
    }
}
