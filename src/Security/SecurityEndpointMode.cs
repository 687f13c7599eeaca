namespace Pritatro.Common.Communication.Security
{
    /// <summary>
    /// Chooses how the constructor reads the PSK value: hex for CLIENT, raw ASCII for SERVER.
    /// eClient and endpoint_server are the pipes' spellings.
    /// </summary>
    public enum SecurityEndpointMode
    { CLIENT,
        SERVER,
        eClient = CLIENT,
        endpoint_server = SERVER }
}
