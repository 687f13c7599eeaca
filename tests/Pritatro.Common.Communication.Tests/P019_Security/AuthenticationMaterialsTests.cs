/*
 * Checks how AuthenticationMaterials builds its key material. The PSK form parses the key as hex
 * for a client but keeps it as ASCII text for a server. The tests also cover IsPskValid's rules
 * and the certificate form, which stores the file name and password as ASCII bytes.
 */
using Pritatro.Common.Communication.Security;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P019_Security
{
    public class AuthenticationMaterialsTests
    {
        [Fact]
        public void ClientPskIsParsedFromHexAndServerPskTakenAsText()
        {
            var client = new AuthenticationMaterials(SecurityEndpointMode.CLIENT, "KEY_ID", "0A1B");
            var server = new AuthenticationMaterials(SecurityEndpointMode.SERVER, "KEY_ID", "0A1B");

            // "0A1B" becomes two bytes, 0x0A and 0x1B, so KEY_LEN counts bytes rather than hex
            // digits.
            Assert.Equal(new byte[] { 0x0A, 0x1B }, client.PSK_VALUE);
            Assert.Equal(2, client.KEY_LEN);
            Assert.Equal(System.Text.Encoding.ASCII.GetBytes("KEY_ID"), client.PSK_ID);
            Assert.Equal(6, client.KEY_ID_LEN);
            // On the server side the same string stays four ASCII characters.
            Assert.Equal(System.Text.Encoding.ASCII.GetBytes("0A1B"), server.PSK_VALUE);
            Assert.Equal(4, server.KEY_LEN);
        }

        [Fact]
        public void AValidPskHasAnIdentityAndAKeyOfWholeHexBytes()
        {
            // Hex digits are accepted in either case; an empty identity, a null key, an odd digit
            // count ("0A1") or a non-hex digit ("0G") each make the pair invalid.
            Assert.True(AuthenticationMaterials.IsPskValid("KEY_ID", "0a1B"));
            Assert.False(AuthenticationMaterials.IsPskValid("", "0A1B"));
            Assert.False(AuthenticationMaterials.IsPskValid("KEY_ID", null));
            Assert.False(AuthenticationMaterials.IsPskValid("KEY_ID", "0A1"));
            Assert.False(AuthenticationMaterials.IsPskValid("KEY_ID", "0G"));
        }

        [Fact]
        public void CertificateFormKeepsFileKeyAndPassword()
        {
            var materials = new AuthenticationMaterials(SecurityEndpointMode.CLIENT, (int)AuthenType.Certificate, (int)StreamType.TcpStream, "radio.pfx", "pub", "secret");

            Assert.Equal(AuthenType.Certificate, materials.CERTTYPE);
            Assert.Equal(StreamType.TcpStream, materials.STREAMTYPE);
            Assert.Equal(System.Text.Encoding.ASCII.GetBytes("radio.pfx"), materials.CERTIFICATE_FILE);
            Assert.Equal(System.Text.Encoding.ASCII.GetBytes("secret"), materials.PASSWORD);
            // The certificate form leaves PSK_VALUE unset.
            Assert.Null(materials.PSK_VALUE);
        }
    }
}
