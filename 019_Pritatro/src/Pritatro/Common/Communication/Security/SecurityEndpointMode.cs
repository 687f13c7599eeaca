namespace Pritatro.Common.Communication.Security
{
    /// <summary>
    /// Chooses how the constructor reads the PSK value: hex for CLIENT, raw ASCII for SERVER.
    /// </summary>
    public enum SecurityEndpointMode
    { CLIENT,
        SERVER }
}
