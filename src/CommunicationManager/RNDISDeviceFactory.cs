/*
 * Forms the base for factories that turn an RNDIS hardware profile into a device. CreateRadio
 * builds an RNDIS ConnectionInfo from the profile's IP address and device instance ID. It then
 * calls the subclass's CreateRadio overload to build the device, registers the observer,
 * prefetches in SIMPLIFY discovery mode and stamps the profile's radio ID on the device.
 */
using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.CommunicationManager;

public abstract class RNDISDeviceFactory : DeviceFactoryBase
{
    private readonly IObserver _observer;

    public abstract string PAC_Name { get; }

    protected RNDISDeviceFactory(IObserver observer, ISequenceManagerFactory sequenceManagerFactory,
        ICommunicationManager communicationManagerClass, ICommunicationPipeFactory communicationPipeFactory)
        : base(communicationManagerClass, communicationPipeFactory, sequenceManagerFactory)
    {
        _observer = observer;
    }

    protected override bool CreateRadio(out ITorlalioDevice radio, IRadioProfile hwProfile)
    {
        bool result = true;
        // The profile is expected to be an RNDISRadioProfile, because the next lines read its
        // fields without a null check.
        RNDISRadioProfile? rndisRadioProfile = hwProfile as RNDISRadioProfile;
        var connectionInfo = new ConnectionInfo();
        connectionInfo.ConnectionType = ConnectionType.RNDIS;
        connectionInfo.UniqueAddress = rndisRadioProfile.IPAddress;
        connectionInfo.DeviceInstance = rndisRadioProfile.DeviceInstanceID;

        radio = CreateRadio(rndisRadioProfile, connectionInfo);


        if (radio != null)
        {
            radio.Register(_observer);

            // A prefetch happens only in SIMPLIFY discovery mode, and only after the observer is
            // registered.
            if (CommunicationManager.DiscoveryWorkMode == WorkMode.SIMPLIFY)
            {
                radio.Prefetch();
            }

            radio.DeviceInfo.RadioID = hwProfile.RadioIdString;
            result = true;
        }

        // True is returned even when the subclass returns a null radio.
        return result;
    }

    protected abstract ITorlalioDevice? CreateRadio(RNDISRadioProfile profile, ConnectionInfo connectionInfo);
}
