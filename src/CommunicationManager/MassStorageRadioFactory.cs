/*
 * Creates one USB mass-storage radio device per Tetra hardware profile. MyCreateRadio builds a
 * device with family MASS_STORAGE and runs RadioCreatorUtility.CreateMassStorageRadio on it. On
 * success it marks the device DISCOVERED, attaches the profile and sets the radio ID from the CPU
 * ID, or else the physical location. Nothing is kept between calls.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.Communication.TetraUtility;
using System;
using System.Text;

namespace Pritatro.Common.Communication.CommunicationManager
{
    public class MassStorageRadioFactory : SingleRadioFactory
    {
        private IObserver _observer;

        public MassStorageRadioFactory(IObserver observer, ICommunicationManager communicationManagerClass, ICommunicationPipeFactory communicationPipeFactory, ISequenceManagerFactory sequenceManagerFactory)
                                      : base(communicationManagerClass, communicationPipeFactory, sequenceManagerFactory)
        {
            _observer = observer;
            // A single PID tag; MyCreateRadio does not check the PID itself.
            PIDList = new string[] {"MASS_STORAGE_RADIO"};
        }

        /// <summary>
        /// Returns true only when a device is produced; radio is null on every false return.
        /// </summary>
        protected override bool MyCreateRadio(out ITorlalioDevice radio, IRadioProfile hwProfile)
        { 
            radio = null;
            bool returnValue = false;
            if(hwProfile == null)
            {
                CommLoggerManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("MassStorageRadioFactory.MyCreateRadio: The hwProfile is empty");
                return false;
            }

            // Non-Tetra profiles are rejected silently.
            if (hwProfile is TetraRadioProfile == false)
            {
                return false;
            }
            try
            {
                // Connection type and family are set before the utility runs, so they are already
                // in place during setup.
                TetraVComDevice tetraVComDevice = new TetraVComDevice(this.SequenceManagerFactory, this.CommunicationManager, this.CommunicationPipeFactory);
                tetraVComDevice.DeviceInfo.ConnectionInfo.ConnectionType = ConnectionType.USB;
                tetraVComDevice.DeviceInfo.Family = ProductFamily.MASS_STORAGE;

                RadioCreatorUtility createUtility = new RadioCreatorUtility(this.CommunicationPipeFactory);
                if (createUtility.CreateMassStorageRadio(tetraVComDevice, hwProfile))
                {
                    tetraVComDevice.ChangeRadioState(RadioState.DISCOVERED);
                    tetraVComDevice.Profile = hwProfile ;
                    // For example, an empty CpuID gives the physical location; otherwise the CPU
                    // ID is used. The same string goes to DeviceInfo.RadioID and, as ASCII bytes,
                    // to the profile.
                    if (String.IsNullOrEmpty(tetraVComDevice.CpuID))
                    {
                        tetraVComDevice.DeviceInfo.RadioID = hwProfile.PhysicalLocation;
                        hwProfile.RadioId = ASCIIEncoding.ASCII.GetBytes(hwProfile.PhysicalLocation);
                    }
                    else
                    {
                        tetraVComDevice.DeviceInfo.RadioID = tetraVComDevice.CpuID;
                        hwProfile.RadioId = ASCIIEncoding.ASCII.GetBytes(tetraVComDevice.CpuID);
                    }
                   
                    radio = tetraVComDevice;
                }
                else
                {
                    radio = null;
                }

                // In SYNC_MODE a successfully created device is prepared synchronously before
                // returning.
                if((radio != null) && (CommunicationManager.DiscoveryWorkMode == WorkMode.SYNC_MODE))
                {
                    radio.SynPrepareDevice();
                }
                returnValue = (radio != null);
            }
            catch (Exception createExc)
            {
                // On an exception the result is false with radio null, and the error goes only to
                // the location logger.
                radio = null;
                returnValue = false;
                CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error(createExc,
                    "GemstoneBMPRadioFactory.CreateRadio: Got exception");
            }

            return returnValue;
        }
    }
}
