/*
 * Holds the credentials for one secure connection: either a pre-shared key with its identity, or a
 * certificate file, public key and password, together with the endpoint mode, authentication type
 * and stream type. The certificate constructors turn strings into ASCII byte arrays, and the PSK
 * constructor reads the key as hex for a client and as ASCII for a server. The fields the chosen
 * constructor does not set keep their defaults, so a certificate instance has a null key and zero
 * lengths. Properties expose the arrays by reference, and because this is a struct, setting a
 * property on a copy leaves the original unchanged.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.Security
{
    public struct AuthenticationMaterials
    {
        private byte[] KEY;
        private int KeyLen;
        private byte[]  KEY_ID;
        private int KeyidLen;
        private AuthenType CertType;
        private StreamType StrType;
        private byte[] CERTFILE;
        private byte[] PUBLICKEY;
        private byte[] CERTPSWD;
        private SecurityEndpointMode mode;
        private ValueType self;
        
       /// <summary>
       /// The ints are cast to the enums without a range check. A null string would make GetBytes
       /// throw, which is why the enum-typed overload turns nulls into empty strings first.
       /// </summary>
       public AuthenticationMaterials(SecurityEndpointMode Mode,int CertType,int StrType,string CertFile, string PublicKey, string Pswd) : this()
        {
            this.mode = Mode;
            this.CertType = (AuthenType)CertType;
            this.StrType = (StreamType)StrType;
            // ASCII encoding replaces every character outside ASCII with '?', so such a path or
            // password would no longer match byte for byte.
            this.CERTFILE = System.Text.Encoding.ASCII.GetBytes(CertFile);
            this.PUBLICKEY = System.Text.Encoding.ASCII.GetBytes(PublicKey);
            this.CERTPSWD = System.Text.Encoding.ASCII.GetBytes(Pswd); 
        }
        /// <summary>
        /// Certificate form as the pipes call it, with the type from the pipe's AuthenticationType
        /// (same numbers as AuthenType); a null string is taken as empty.
        /// </summary>
        public AuthenticationMaterials(SecurityEndpointMode Mode, AuthenticationType CertType, StreamType StrType, string CertFile, string PublicKey, string Pswd)
            : this(Mode, (int)CertType, (int)StrType, CertFile ?? string.Empty, PublicKey ?? string.Empty, Pswd ?? string.Empty)
        {
        }
        /// <summary>
        /// Certificate form with no public key.
        /// </summary>
        public AuthenticationMaterials(SecurityEndpointMode Mode, AuthenticationType CertType, string CertFile, string Pswd)
            : this(Mode, CertType, default(StreamType), CertFile, null, Pswd)
        {
        }
        /// <summary>
        /// A PSK the TLS layer can use: an identity, and a key of whole hex bytes (as a client
        /// reads it).
        /// </summary>
        public static bool IsPskValid(string identity, string key)
        {
            // For example, "0a1B" passes (even length, all hex digits), "abc" fails on its odd
            // length and "0g" fails on the 'g'; a null or empty identity or key fails at once.
            return !string.IsNullOrEmpty(identity) && !string.IsNullOrEmpty(key) && key.Length % 2 == 0
                && key.All(c => Uri.IsHexDigit(c));
        }
        /// <summary>
        /// Certificate fields stay null, and CertType and StrType keep their zero values,
        /// PreSharedKey and UdpStream.
        /// </summary>
        public AuthenticationMaterials(SecurityEndpointMode Mode, string authMaterials1,string authMaterials2) : this()
        {
            this.KEY_ID = System.Text.Encoding.ASCII.GetBytes(authMaterials1);
            KeyidLen = KEY_ID.Length;
            // Mode only decides how the key is read here; changing Mode later does not convert an
            // already stored KEY.
            if (Mode == SecurityEndpointMode.CLIENT)
                this.KEY= Pritatro.Common.Communication.CommonUtil.UtilityMethods.HexString2ByteArray(authMaterials2);
            else this.KEY=System.Text.Encoding.ASCII.GetBytes(authMaterials2);
            KeyLen=KEY.Length;
            this.mode = Mode;
        }
        public byte[] PSK_VALUE 
        {
            set 
            {
                // KeyLen is cached at set time from the array reference, so a non-null array is
                // expected; KEY_LEN does not follow later changes made elsewhere.
                this.KEY = value;
                this.KeyLen = value.Length;
            }
            get { return this.KEY; }
        }
        public byte[] PSK_ID 
        {
            set 
            {
                this.KEY_ID = value ;
                this.KeyidLen = value.Length;
            }
            get { return this.KEY_ID; }
        }
        public int KEY_LEN { get { return this.KeyLen; } }
        public int KEY_ID_LEN { get { return this.KeyidLen; } }
        /// <summary>
        /// The certificate's password: the same storage as PASSWORD.
        /// </summary>
        public byte[] CERT_PSWD 
        {
            set 
            {
                this.CERTPSWD = value;
            }
            get { return this.CERTPSWD; }
        }
        /// <summary>
        /// The certificate file: the same storage as CERTIFICATE_FILE.
        /// </summary>
        public byte[] CERT_FILE 
        {
            set 
            {
                this.CERTFILE = value ;
            }
            get { return this.CERTFILE; }
        }
        /// <summary>
        /// These lengths are worked out on every read and give 0 for a null array, whereas KEY_LEN
        /// and KEY_ID_LEN are cached when the value is set.
        /// </summary>
        public int CERT_PSWD_LEN { get { return this.CERTPSWD == null ? 0 : this.CERTPSWD.Length; } }
        public int CERT_FILE_LEN { get { return this.CERTFILE == null ? 0 : this.CERTFILE.Length; } }
        public SecurityEndpointMode Mode 
        { 
            get { return this.mode; }
            set { this.mode = value; }
        }
        public AuthenType CERTTYPE
        {
            get { return this.CertType; }
            set { this.CertType = value; }
        }
        public StreamType STREAMTYPE 
        {
            get { return this.StrType; }
            set { this.StrType = value; }
        }
        /// <summary>
        /// A struct assigned to this property is boxed, so it is stored as a separate copy.
        /// </summary>
        public ValueType SELF 
        {
            get { return this.self; }
            set 
            {
                this.self = value ;
                
            }
        }
        /// <summary>
        /// Set by the certificate constructor; CERT_FILE reads the same.
        /// </summary>
        public byte[] CERTIFICATE_FILE 
        {
            get { return this.CERTFILE; }
            set 
            {
                this.CERTFILE = value;
                
            }
        }
        /// <summary>
        /// The constructors that take a certificate and no public key store an empty array here,
        /// not null.
        /// </summary>
        public byte[] PUBLIC_KEY 
        {
            get { return this.PUBLICKEY; }
            set 
            {
                this.PUBLICKEY = value;

            }
        }
        /// <summary>
        /// Set by the certificate constructor; CERT_PSWD reads the same.
        /// </summary>
        public byte[] PASSWORD 
        {
            get { return this.CERTPSWD; }
            set 
            {
                this.CERTPSWD = value;
                
            }
        }
    }
}
