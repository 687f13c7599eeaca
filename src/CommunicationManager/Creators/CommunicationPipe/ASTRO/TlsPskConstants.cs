/*
 * String constants for TLS pre-shared-key connections, grouped under Apx: a default key identity,
 * a default key and a value marked invalid.
 */
namespace Pritatro.Common.Communication.CommunicationManager.Creators.CommunicationPipe.ASTRO
{
    public static class TlsPskConstants
    {
        public static class Apx
        {
            public const string DefaultPskId = "APX_DEFPSK2";

            public const string DefaultPsk = "YOUR_DEFAULT_PSK";

            public const string InvalidPsk = "00000000000000000000";
        }
    }
}
