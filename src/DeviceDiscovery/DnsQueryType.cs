namespace Pritatro.Common.Communication.DeviceDiscovery
{
    /// <summary>
    /// Record types a DNS-SD query asks for, by their number on the wire.
    /// </summary>
    public enum DnsQueryType : ushort
    {
        PTR = 12
    }
}
