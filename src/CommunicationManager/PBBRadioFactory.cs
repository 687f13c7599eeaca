/*
 * Builds PBB device objects for RNDIS detection. The constructor sets PIDList to a one-entry array
 * holding PBBDetector.PBB_PID. The CreateRadio override marks the profile as TetraPaired, then
 * wraps it in a PBBDevice with PBB family info, passing on the base factory's sequence manager,
 * communication manager and pipe factories.
 */
using System;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;

namespace Pritatro.Common.Communication.CommunicationManager
{
    public class PBBRadioFactory : RNDISDeviceFactory
    {
        public PBBRadioFactory(IObserver observer, ISequenceManagerFactory sequenceManagerFactory,
            ICommunicationManager communicationManager, ICommunicationPipeFactory communicationPipeFactory)
            : base(observer, sequenceManagerFactory, communicationManager, communicationPipeFactory)
        {
            PIDList = new string[1] { PBBDetector.PBB_PID };
        }

        protected override ITorlalioDevice CreateRadio(RNDISRadioProfile profile, ConnectionInfo connectionInfo)
        {
            // The profile is a reference type (it is cast with as), so this also changes the
            // caller's profile object.
            profile.RadioType = RadioType.TetraPaired;
            return new PBBDevice(new PBBDeviceInfo
            { 
                Family = ProductFamily.PBB, 
                ConnectionInfo = connectionInfo 
            }, profile as UDPRadioProfile, SequenceManagerFactory,  CommunicationManager, CommunicationPipeFactory);
        }

        public override string PAC_Name
        {
            // This is a fixed prefix returned for every PBB device this factory creates.
            get { return "PBB_"; }
        }
    }
}
