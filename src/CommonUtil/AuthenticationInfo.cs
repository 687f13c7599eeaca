using System.Collections.Generic;
using System.Runtime.Serialization;
using Pritatro.Common.Communication.Security;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// One set of credentials for a secure link: a pre-shared key (id and material), a set of
    /// pre-shared keys, or a certificate with its password. The discovery service takes a list of
    /// them to update the passwords it knows.
    /// </summary>
    [DataContract]
    public class AuthenticationInfo
    {
        [DataMember]
        public AuthenticationType AuthType { get; set; }

        /// <summary>
        /// The stream kind or cipher the TLS layer is set up for.
        /// </summary>
        [DataMember]
        public StreamType StreType { get; set; }

        [DataMember]
        public string PreSharedKey_ID { get; set; }

        /// <summary>
        /// The key (or, with a certificate, the certificate password).
        /// </summary>
        [DataMember]
        public string PreSharedKey_Material { get; set; }

        /// <summary>
        /// Pre-shared keys (material) by key id.
        /// </summary>
        [DataMember]
        public Dictionary<string, string> PreSharedKeys { get; set; }

        [DataMember]
        public string Certificate_File { get; set; }

        [DataMember]
        public string Public_Key { get; set; }
    }
}
