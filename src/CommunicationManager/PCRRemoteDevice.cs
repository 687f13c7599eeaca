/*
 * Wraps a remote-programming device so that a session must pass a username and password check
 * before it is used. OpenSession opens the base session and then authenticates once, using the
 * pre-shared key material or else a default password. CloseSession always clears the authenticated
 * flag, so the next OpenSession authenticates again. ValidateRemotePassword passes the check to
 * whichever remote-programming sequence manager the device holds, and on success has it assemble
 * the pipe for normal operations.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.Communication.PCRRemoteProgramming;
using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.Parameters;

namespace Pritatro.Common.Communication.CommunicationManager;

using CommonCommunicationError;

public class PCRRemoteDevice : TorlalioDevice
{
    private bool AuthenticationIsPass;
    private readonly bool IsMasterRepeater;

    internal PCRRemoteDevice(DeviceInfo deviceInfo, RNDISRadioProfile? profile,
        ISequenceManagerFactory sequenceManagerFactory, ICommunicationManager communicationManager, ICommunicationPipeFactory communicationPipeFactory)
        : base(deviceInfo, profile, sequenceManagerFactory, communicationManager, communicationPipeFactory)
    {
        PCRDeviceInfo? pcrDeviceInfo = deviceInfo as PCRDeviceInfo;
        if (pcrDeviceInfo != null)
        {
            // IsMasterRepeater stays false when deviceInfo is not a PCRDeviceInfo.
            IsMasterRepeater = pcrDeviceInfo.Master;
        }
    }

    public override ushort OpenSession(RadioOperation operationType, SessionParameter? sessionParameter)
    {
        var retValue = base.OpenSession(operationType, sessionParameter);

        if (!AuthenticationIsPass)
        {

            var password = PCRRPConstants.REMOTE_DEFAULT_PASSWORD;
            // A null or empty key keeps the default password.
            if (DeviceInfo.ConnectionInfo.AuthInfo.PreSharedKey_Material is not null and not "")
            {
                password = DeviceInfo.ConnectionInfo.AuthInfo.PreSharedKey_Material;
            }

            AuthenticationIsPass = ValidateRemotePassword(PCRRPConstants.REMOTE_USERNAME, password);

            // A failed check only throws when a session parameter is given. With a null parameter
            // the open session is kept and retValue is returned with AuthenticationIsPass still
            // false.
            if (sessionParameter is not null)
            {
                if (!AuthenticationIsPass)
                {
                    // The session is closed before the throw, which also resets
                    // AuthenticationIsPass.
                    CloseSession(false);
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.REMOTE_DEVICE_AUTH_FAILED);
                }
            }
        }

        return retValue;
    }

    public override void CloseSession(bool pendingDeploy)
    {
        try
        {
            base.CloseSession(pendingDeploy);
        }
        finally
        {
            AuthenticationIsPass = false;
        }
    }

    public bool ValidateRemotePassword(string username, string password)
    {
        // Once authentication has passed, later calls return true without contacting the device.
        if (!AuthenticationIsPass)
        {
            if (this.SequenceManager is PCRRPSequenceManager spMgr)
            {
                AuthenticationIsPass = spMgr.ValidateRemotePassword(username, password);
                if (AuthenticationIsPass)
                {
                    spMgr.AssembleRPCommPipeForNormalOps();
                }
            }
            else if (this.SequenceManager is PCRRPFileSequenceManager filesMgr)
            {
                AuthenticationIsPass = filesMgr.ValidateRemotePassword(username, password);
                if (AuthenticationIsPass)
                {
                    filesMgr.AssembleRPCommPipeForNormalOps();
                }
            }
        }

        return AuthenticationIsPass;
    }
}
