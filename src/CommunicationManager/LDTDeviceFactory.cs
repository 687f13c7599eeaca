using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.Communication.SequenceManager;
using System;

namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// this is the base class of LDT device factory, is used to create LDT radios
    /// </summary>
    public abstract class LDTDeviceFactory : DeviceFactoryBase
    {
        /// <summary>
        /// object observer
        /// </summary>
        protected IObserver _observer;

        /// <summary>
        /// this is the concert factory based implementation to create LDT radios
        /// </summary>
        /// <param name="profile">rndisprofile for LDT radio</param>
        /// <param name="connectionInfo">connection info for LDT radio</param>
        /// <returns>LDT radio</returns>
        protected abstract ITorlalioDevice CreateRadio(LDTRadioProfile profile, ConnectionInfo connectionInfo);

        /// <summary>
        /// Project name of various LDT devicefactory
        /// </summary>
        public abstract string PAC_Name
        {
            get;
        }

        /// <summary>
        /// construct a LDTDeviceFactory based on the communicationmanager object and communicationpipefactory object
        /// </summary>
        /// <param name="communicationManagerClass">CommunicationManager object</param>
        /// <param name="communicationPipeFactory">communicationPipe object</param>
        /// <param name="sequenceManagerFactory">sequenceManagerFactory object</param>
        /// <param name="observer">observer object</param>
        protected LDTDeviceFactory(IObserver observer, ICommunicationManager communicationManagerClass, ICommunicationPipeFactory communicationPipeFactory,ISequenceManagerFactory sequenceManagerFactory)
            : base(communicationManagerClass, communicationPipeFactory, sequenceManagerFactory)
        {
            _observer = observer;
        }

        /// <summary>
        /// this is LDT device factory's base class implementation to create 
        /// LDT radio. 
        /// </summary>
        /// <param name="hwProfile">rndisprofile for LDT radio</param>
        /// <returns>LDT radio</returns>
        protected override bool CreateRadio(out ITorlalioDevice radio, IRadioProfile hwProfile)
        {
            // Returns false with a null radio when the profile is not an LDT profile, and also
            // when the radio is already tracked. In the already-tracked case the existing device
            // is refreshed instead of a new one being created.
            bool fOK = true;

            // cast the hardware profile to rndis radio profile for LDT radios and see if succeed, 
            // if not, return null which means the radio to be created fail, if
            // success, create radio. 
            LDTRadioProfile profile = hwProfile as LDTRadioProfile;
            if (profile == null)
            {
                radio = null;
                fOK = false;
            }
            else
            {   // remove any devices that have an instance ID or IPAddress that matches this one but a different RadioID                
                // A tracked device that has this IP address under a different radio ID is removed
                // first, so a reused address does not leave a stale entry behind.
                string deviceRadioId = CommunicationManager.FindDeviceWithSameIpAddress(profile);
                if(!string.IsNullOrEmpty(deviceRadioId))
                {
                    TraceLogger.Instance.WriteVerbose("Radio with same IPAddress but different Radio ID found in collection. Removing it. IPAddress:" + profile.IPAddress + "; RadioID: " + profile.RadioIdString);
                    CommunicationManager.RemoveDevice(deviceRadioId);
                }

                // get the device in cache collection if necessary; if it already exists, we don't need to create a new radio, instead, 
                // we can return a false radio handle to indicate that the radio creation can be aborted. In this way, we can avoid creating
                // a device but not using it. 
                if (profile.DeviceInstanceID != null && CommunicationManager.ContainDevice(profile.RadioIdString) == true)
                {
                    TraceLogger.Instance.WriteVerbose("Incoming radio already found in the device cache collection. Incoming Radio IPAddress:" + profile.IPAddress + "; Incoming Radio RadioID: " + profile.RadioIdString);
                    //need to check if an actual device already exist. If a device object exists
                    //we need to check if this RNDIS type conforms that of a device object. If
                    //they do not match, it is a sign device changed states. Workout the steps
                    //to resolve that. If they match ignore as it device already exists in the 
                    //collection.
                    ITorlalioDevice torlalioDevice = CommunicationManager.GetDevice(profile.RadioIdString);
                    if(torlalioDevice != null)
                    {
                        // If the address is unchanged, the existing device is only re-announced to
                        // the observer. Otherwise its address is updated in place and detection is
                        // rerun under the same radio ID.
                        if (torlalioDevice.DeviceInfo.ConnectionInfo.UniqueAddress == profile.IPAddress)
                        {
                            ((IObserver)CommunicationManager).Notify(torlalioDevice);
                        }
                        else
                        {
                            torlalioDevice.DeviceInfo.ConnectionInfo.UniqueAddress = profile.IPAddress;
                            CommunicationManager.ReDetectDevice(profile.RadioIdString);
                        }
                    }                    

                    // Creation is aborted even when GetDevice returned no device for an ID that
                    // ContainDevice reported.
                    radio = null;
                    fOK = false;
                }
                else
                {
                    // create connectioninfo object based on the profile's ip address, instance id and location
                    ConnectionInfo connectionInfo = new ConnectionInfo { ConnectionType = ConnectionType.Rndis, UniqueAddress = profile.IPAddress, DeviceInstance = profile.DeviceInstanceID, Location = profile.PortName };

                    // create radio
                    radio = CreateRadio(profile, connectionInfo);

                    // prefetch the device itself
                    if (radio != null)
                    {
                        // Prefetch runs only in permanent discovery mode. In other modes the
                        // device is returned without it.
                        if (CommunicationManager.DiscoveryWorkMode == WorkMode.PermanentMode)
                            radio.Prefetch();
                        
                        // The radio ID is set from the hardware profile, which is the key that
                        // ContainDevice and GetDevice are queried with above.
                        radio.DeviceInfo.RadioID = hwProfile.RadioIdString;
                        
                        fOK = true;
                        TraceLogger.Instance.WriteVerbose("Added radio to collection. IPAddress:" + profile.IPAddress + "; RadioID: " + profile.RadioIdString);
                    }
                }
            }
            return fOK;
        }
    }
}
