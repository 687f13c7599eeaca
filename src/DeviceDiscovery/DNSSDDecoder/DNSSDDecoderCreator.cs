namespace DeviceDiscovery.DNSSDDecoder
{
    /// <summary>
    /// Reads a DNS-SD service instance name, for example "APX Sample_123ABC._otap._tcp.local".
    /// </summary>
    public static class DNSSDDecoderCreator
    {
        /// <summary>
        /// Returns the instance label (the text before the service type), by which the detector
        /// tells the radio family; a name without a dot is returned whole.
        /// </summary>
        public static string CreateDNSSDDecoder(string domainName)
        {
            int dot = domainName.IndexOf('.');
            return dot < 0 ? domainName : domainName.Substring(0, dot);
        }
    }
}
