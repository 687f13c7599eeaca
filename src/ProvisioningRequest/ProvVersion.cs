namespace Pritatro.Common.Communication.ProvisioningRequest
{
    /// <summary>
    /// Versions of the unit's trunking controller software and of the schemas it accepts.
    /// </summary>
    public class ProvVersion
    {
        public string TcVersion { get; set; }

        public string configSchemaVersion { get; set; }

        public string SACSchemaVersion { get; set; }

        public string TGSchemaVersion { get; set; }
    }
}
