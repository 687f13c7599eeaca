namespace Pritatro.Common.Communication.Rcmp
{
    /// <summary>
    /// Ports of the MAC address
    /// </summary>
    public enum MacAddressPort : int
    {
        /// <summary>
        /// Unlike the byte enums here, this is an int and counts from 0.
        /// </summary>
        PORT1 = 0,
        PORT2 = 1,

        // Other spellings used by the callers
        Port1 = PORT1,
        Port2 = PORT2,
    }
}
