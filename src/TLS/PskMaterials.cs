using System.Collections.Generic;
using System.Linq;
using Org.BouncyCastle.Crypto.Tls;
using Org.BouncyCastle.Utilities;
using Pritatro.Common.Communication.Security;

namespace Pritatro.Common.Communication.TLS
{
    /// <summary>
    /// The PSKs of the materials. A client takes the one whose identity is the server's hint, or
    /// else the first; a server finds the key of the identity the client names.
    /// </summary>
    internal sealed class PskMaterials : TlsPskIdentity, TlsPskIdentityManager
    {
        private readonly List<AuthenticationMaterials> psks;
        private AuthenticationMaterials? selected;

        public PskMaterials(IEnumerable<AuthenticationMaterials> materials)
        {
            psks = materials.Where(m => m.CERTTYPE == AuthenType.PreSharedKey && m.KEY_ID_LEN > 0 && m.KEY_LEN > 0).ToList();
        }

        public void SkipIdentityHint()
        {
            selected = psks.Count > 0 ? psks[0] : (AuthenticationMaterials?)null;
        }

        public void NotifyIdentityHint(byte[] psk_identity_hint)
        {
            selected = Find(psk_identity_hint);
            if (selected == null)
            {
                SkipIdentityHint();
            }
        }

        public byte[] GetPskIdentity()
        {
            return Selected().PSK_ID;
        }

        public byte[] GetPsk()
        {
            return Selected().PSK_VALUE;
        }

        public byte[] GetHint()
        {
            return null;
        }

        public byte[] GetPsk(byte[] identity)
        {
            AuthenticationMaterials? found = Find(identity);
            return found == null ? null : found.Value.PSK_VALUE;
        }

        private AuthenticationMaterials? Find(byte[] identity)
        {
            foreach (AuthenticationMaterials psk in psks)
            {
                if (Arrays.AreEqual(psk.PSK_ID, identity))
                {
                    return psk;
                }
            }

            return null;
        }

        private AuthenticationMaterials Selected()
        {
            if (selected == null)
            {
                // No PSK among the materials: the handshake cannot go on.
                throw new TlsFatalAlert(AlertDescription.internal_error);
            }

            return selected.Value;
        }
    }
}
