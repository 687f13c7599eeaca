using System.Security.Cryptography;

namespace Pritatro.Common.Communication.Security
{
    public enum StreamType { UdpStream, TcpStream }
    public enum AuthenType { PreSharedKey, Certificate }
    /// <summary>
    /// Numbering starts at 1, so TLS_1_2_EID equals 2.
    /// </summary>
    public enum TLS_Editor_ID { TLS_1_0_EID = 1, TLS_1_2_EID }
    /// <summary>
    /// Values are powers of two, apart from 0 for no cipher.
    /// </summary>
    public enum SecurityCipherMode
    {
        SEC_MODE_NULL_NULL_NULL = 0,
        SEC_MODE_PSK_AES128_CBC_SHA = 1,
        SEC_MODE_PSK_NULL_SHA = 2,
        SEC_MODE_CER_AES256_CBC_SHA = 4
    }

}
