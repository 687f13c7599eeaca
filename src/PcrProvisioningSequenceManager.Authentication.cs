using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.ProvisioningRequest;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Authentication of requests to a provisioning service in secure mode: the pipe signs what
    /// follows with the service's key and the service's clock (the time it reported with the
    /// serial number, moved on by the time since).
    /// </summary>
    public partial class PcrProvisioningSequenceManager
    {
        private void UpgradeAuthentication(HttpProvMessageBase request)
        {
            HttpCommPipe pipe = executor.CommPipe as HttpCommPipe;
            if (pipe != null)
            {
                pipe.ForceExtendedAuthentication(authKeyValueCMSS, request.AuthenticationBody, request.AuthenticationHeaders, CMSSTimestamp, internalTimestamp);
            }
        }

        private void ClearAuthentication()
        {
            HttpCommPipe pipe = executor.CommPipe as HttpCommPipe;
            if (pipe != null)
            {
                pipe.ClearBasicAuthenticationCredentials();
            }
        }
    }
}
