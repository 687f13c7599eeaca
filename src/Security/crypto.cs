using System.Security.Cryptography;

namespace Pritatro.Common.Communication.Security
{
    /// <summary>
    /// TlsPskConfiguredCipher: the TLS layer uses the PSK cipher it is configured for.
    /// </summary>
    public enum StreamType { UdpStream, TcpStream, TlsPskConfiguredCipher }
    public enum AuthenType { PreSharedKey, Certificate }
    /// <summary>
    /// Numbering starts at 1, so TLS_1_2_EID equals 2.
    /// </summary>
    public enum TLS_Editor_ID { TLS_1_0_EID = 1, TLS_1_2_EID }
    /// <summary>
    /// Values are powers of two, apart from 0 for no cipher; the TLS layer takes them as an int
    /// and may take several together. The pipes pass 4 for a certificate and 16 for a PSK when
    /// they accept. TLS_RSA_WITH_EAP_AES128_CBC_SHA is RSA key exchange with a PSK as well.
    /// </summary>
    public enum SecurityCipherMode
    {
        SEC_MODE_NULL_NULL_NULL = 0,
        SEC_MODE_PSK_AES128_CBC_SHA = 1,
        TLS_PSK_WITH_AES128_CBC_SHA = SEC_MODE_PSK_AES128_CBC_SHA,
        SEC_MODE_PSK_NULL_SHA = 2,
        SEC_MODE_CER_AES256_CBC_SHA = 4,
        TLS_RSA_WITH_AES128_CBC_SHA = 8,
        TLS_PSK_WITH_AES256_CBC_SHA = 16,
        TLS_RSA_WITH_EAP_AES128_CBC_SHA = 32
    }

}
