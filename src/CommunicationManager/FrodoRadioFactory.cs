/*
 * Builds a device object for one USB-attached radio whose profile is a TetraRadioProfile.
 * MyCreateRadio screens the profile and passes it to a new SingleFrodoRadioCreator. In
 * Synchronized discovery mode it prepares the device before returning it. The creator builds a
 * TetraVComDevice, marks it as a virtual COM connection and lets RadioCreatorUtility validate it.
 * Only a device that passes gets its profile, an ID built from the physical location, the
 * LinkConnected state and a product family chosen from the device mode. Any exception during
 * creation is logged and reported as a false result with a null radio.
 */
using System;
using System.Linq;
using System.Text;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.TetraMessage;
using Pritatro.Common.Communication.TetraUtility;
using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// A factory implement IRadioSurveyer to create ITorlalioDevice object which represetns the Linux USB devices.
    /// </summary>
    public class FrodoRadioFactory : SingleRadioFactory
    {
        private IObserver _observer;

        public FrodoRadioFactory(IObserver observer, ICommunicationManager communicationManagerClass, ICommunicationPipeFactory communicationPipeFactory, ISequenceManagerFactory sequenceManagerFactory)
            : base(communicationManagerClass, communicationPipeFactory, sequenceManagerFactory)
        {
            // PIDList is inherited from SingleRadioFactory; this factory fills it with two product
            // IDs.
            PIDList = new string[] { "9010", "9011" };
            _observer = observer;
        }

        /// <summary>
        /// Returns true only when a device was built and, in Synchronized mode, prepared without
        /// throwing; radio is null whenever the result is false.
        /// </summary>
        protected override bool MyCreateRadio(out ITorlalioDevice radio, IRadioProfile hwProfile)
        {
            bool result = false;
            radio = null;
            if (hwProfile == null)
            {
                CommLoggerManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("LegacyRadioFactory.MyCreateRadio: The hwProfile is empty");
                return false;
            }
            // Profiles of any other type are rejected without logging, unlike the null case above.
            if (!(hwProfile is TetraRadioProfile))
            {
                return false;
            }
            
            try
            {
                // A new creator for each call means its ready flag starts false and cannot carry
                // over from an earlier device.
                SingleFrodoRadioCreator radioCreator = new SingleFrodoRadioCreator(CommunicationManager, CommunicationPipeFactory, SequenceManagerFactory);
                radio = radioCreator.CreateRadio(hwProfile);
                if (radio != null)
                {
                    if (CommunicationManager.DiscoveryWorkMode == WorkMode.Synchronized)
                    {
                        // Preparation runs on the calling thread here; in other work modes the
                        // device is returned unprepared.
                        radio.SynPrepareDevice();
                    }
                }

                result = radio != null;
            }
            catch (Exception ex)
            {
                // Clearing radio here also drops a device that was built but failed in
                // SynPrepareDevice.
                radio = null;
                result = false;
                TransportLogger.Error(ex, (hwProfile as TetraRadioProfile).Path, "FrodoRadioFactory.CreateRadio: Got exception");
                CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "FrodoRadioFactory.CreateRadio: Got exception");
            }

            return result;
        }

        /// <summary>
        /// Defines a internal class that accepts the attach events from Transport.
        /// </summary>
        private class SingleFrodoRadioCreator
        {
            private readonly ISequenceManagerFactory _sequenceManagerFactory;
            private readonly ICommunicationManager _communicationManager;
            private readonly ICommunicationPipeFactory _communicationPipeFactory;
            /// <summary>
            /// Set by OnAttach from the validator's answer and read straight after by CreateRadio;
            /// false makes CreateRadio return null.
            /// </summary>
            private volatile bool _radioReady;

            public SingleFrodoRadioCreator(ICommunicationManager communicationManager, ICommunicationPipeFactory communicationPipeFactory, ISequenceManagerFactory sequenceManagerFactory)
            {
                _communicationManager = communicationManager;
                _communicationPipeFactory = communicationPipeFactory;
                _sequenceManagerFactory = sequenceManagerFactory;
            }

            public ITorlalioDevice CreateRadio(IRadioProfile hwProfile)
            {
                ITorlalioDevice result = null;

                if (hwProfile == null)
                {
                    CommLoggerManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("SingleFrodoRadioCreator.CreateRadio: The hwProfile is empty");
                    return result;
                }

                TetraVComDevice radio = new TetraVComDevice(_sequenceManagerFactory, _communicationManager, _communicationPipeFactory);

                // OnAttach must run before the _radioReady check, since it is the only place that
                // sets the flag.
                OnAttach(hwProfile, radio);

                if (_radioReady)
                {
                    // The radio ID is the ASCII bytes of the physical location, and the same
                    // string becomes DeviceInfo.RadioID. For example, location "1-2" gives the
                    // three bytes 0x31, 0x2D, 0x32.
                    hwProfile.RadioId = Encoding.ASCII.GetBytes(hwProfile.PhysicalLocation);

                    radio.Profile = hwProfile;
                    radio.DeviceInfo.RadioID = hwProfile.PhysicalLocation;
                    radio.ChangeRadioState(RadioState.LinkConnected);
                    // Only the MSN and VSTAR modes set a family; any other mode leaves
                    // DeviceInfo.Family as the device constructor set it.
                    if (radio.Profile.DeviceMode == DeviceMode.MSN)
                    {
                        radio.DeviceInfo.Family = ProductFamily.DM4000;
                    }
                    else if (radio.Profile.DeviceMode == DeviceMode.VSTAR)
                    {
                        radio.DeviceInfo.Family = ProductFamily.DM1000;
                    }

                    result = radio;
                }

                return result;
            }

            private void OnAttach(IRadioProfile hwProfile, TetraVComDevice radio)
            {
                RadioCreatorUtility validator = new RadioCreatorUtility(_communicationPipeFactory);

                // The connection type is set before validation, so it is already in place when
                // CreateSingleFrodoRadio receives the device.
                radio.DeviceInfo.ConnectionInfo.ConnectionType = ConnectionType.VirtualCOM;

                _radioReady = validator.CreateSingleFrodoRadio(radio, hwProfile);
            }
        }
    }
}
