/*
 * Creates PCRRemoteDevice objects for remote repeaters that are found by product ID. The
 * constructor limits the base factory to the repeater PID and keeps an observer. CreateRadio
 * builds DeviceInfo from the repeater profile, creates the device in BUSY state, registers the
 * observer and copies the profile's radio ID onto the device.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.PCRRemoteProgramming;

namespace Pritatro.Common.Communication.CommunicationManager;

internal class PCRRemoteDeviceFactory : DeviceFactoryBase
{
    private readonly IObserver _observer;

    public PCRRemoteDeviceFactory(IObserver observer, ISequenceManagerFactory sequenceManagerFactory, ICommunicationManager communicationManager, ICommunicationPipeFactory communicationPipeFactory)
        : base(communicationManager, communicationPipeFactory, sequenceManagerFactory)
    {
        base.PIDList = new[] { PCRRemoteDeviceDetector.PCR_REMOTE_REPEATER_PID };
        _observer = observer;
    }

    protected override bool CreateRadio(out ITorlalioDevice radio, IRadioProfile hwProfile)
    {
        bool result = true;
        // The direct cast throws InvalidCastException if hwProfile is not a
        // PCRRemoteDeviceProfile.
        DeviceInfo? deviceInfo = LEDeviceManager.ConstructRPDeviceInfo((PCRRemoteDeviceProfile)hwProfile);

        radio = new PCRRemoteDevice(deviceInfo, null, this.SequenceManagerFactory, CommunicationManager, CommunicationPipeFactory);


        radio.radioState = RadioState.BUSY;
        if (radio != null)
        {
            radio.Register(_observer);
            radio.DeviceInfo.RadioID = hwProfile.RadioIdString;

        }
        // The result is set to true at the start and never changed, so every call that returns
        // reports success.
        return result;
    }

    private PCRRemoteDevice CreateBlindPushDevice(DeviceInfo devInfo)
    {
        return new PCRRemoteDevice(devInfo, null, this.SequenceManagerFactory, CommunicationManager, CommunicationPipeFactory);
    }
}
