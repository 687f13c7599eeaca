namespace Pritatro.Common.Communication.TLS
{
    /// <summary>
    /// TLS versions, numbered as on the wire (major byte, minor byte). TlsVersion1_0 and
    /// TlsVersion1_2 are other spellings.
    /// </summary>
    public enum TlsProtocolVersion
    {
        eTlsv1 = 0x0301,
        eTlsv1_2 = 0x0303,
        TlsVersion1_0 = eTlsv1,
        TlsVersion1_2 = eTlsv1_2
    }
}
