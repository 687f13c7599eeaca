/*
 * Builds up to two radio devices from a list of hardware profiles for a two-part data box.
 * MyCreateRadio makes a fresh nested GemstoneDataBox on every call and asks it for the devices. In
 * synchronous discovery mode it prepares each device, and it returns true when at least one device
 * came back. The nested creator picks the two profiles by their Tetra radio type and sets each
 * device up through RadioCreatorUtility. Whether the first profile's PID contains "9011" decides
 * which single-radio routine is used. A device is returned only if its own setup succeeded, and
 * its radio ID comes from the CPU ID when one is read, otherwise from the physical location.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.Communication.TetraUtility;
using System;
using System.Collections.Generic;
using System.Text;

namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// No creator is cached per location, so no setup state carries over from one discovery call to
    /// the next.
    /// </summary>
    public class GemstoneDataBoxFactory : PairedRadiosFactory
    {
        private IObserver _observer;

        public GemstoneDataBoxFactory(IObserver observer, ICommunicationManager communicationManagerClass, ICommunicationPipeFactory communicationPipeFactory, 
                                      ISequenceManagerFactory sequenceManagerFactory) : base(communicationManagerClass, communicationPipeFactory, sequenceManagerFactory)
        {
            _observer = observer;
            // These three PID strings are handled by this factory. MyCreateRadio does no PID check
            // itself; the only PID test is in OnAttach, which checks the first profile for "9011".
            PIDList = new string[] {"9011",   // TaurusPART_1
                                    "9012",   // ScorpioPART1
                                    "9013"};  // ScorpioPART2
        }

        /// <summary>
        /// radioList is always assigned: an empty list on null input or on any exception, otherwise
        /// whatever the nested creator returned. The result is true only when that list is not
        /// empty.
        /// </summary>
        protected override bool MyCreateRadio(out List<ITorlalioDevice> radioList, List<IRadioProfile> profileList)
        {
            radioList = new List<ITorlalioDevice>();
            bool returnValue = false;
            // A null list is logged and returns false without touching the creator.
            if(profileList == null)
            {
                CommLoggerManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("FrodoDataBoxFactory.MyCreateRadio: The profileList is empty");
                return false;
            }

            string key = profileList[1].UniqueLocation;
          
            try
            {
                // A new creator per call means its two ready flags start from false each time, so
                // results never leak between calls.
                GemstoneDataBox creator = new GemstoneDataBox(CommunicationManager, CommunicationPipeFactory, SequenceManagerFactory);               
                radioList = creator.CreateRadio(profileList);
                // In SYNC_MODE each returned device is prepared synchronously before this method
                // returns; in any other mode no preparation happens here.
                foreach(ITorlalioDevice mr in radioList)
                {
                    if(CommunicationManager.DiscoveryWorkMode == WorkMode.SYNC_MODE)
                    {
                        mr.SynPrepareDevice();
                    }
                }
                // For example, if only part two came up, the list holds one device and the result
                // is true.
                returnValue = (radioList.Count != 0);
            }
            catch(Exception createExc)
            {
                // Any failure discards partial results, so the caller sees false and an empty
                // list. The exception is then logged once per profile, to the transport log under
                // the profile's path and to that profile's location logger.
                returnValue = false;
                radioList = new List<ITorlalioDevice>();
                foreach(IRadioProfile profile in profileList)
                {
                    TransportLogger.Error(createExc, (profile as TetraRadioProfile).Path,
                        "FrodoDataBoxFactory.CreateRadio: Got exception");
                    
                    CommLoggerManager.GetLogger(profile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error(createExc,
                        "FrodoDataBox.CreateRadio: Got exception");
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Sets up both part devices for a single call. OnAttach writes the two ready flags and
        /// CreateRadio reads them right after it.
        /// </summary>
        private class GemstoneDataBox
        {
            private readonly ICommunicationManager _communicationManagerClass;
            private readonly ICommunicationPipeFactory _communicationPipeFactory;
            private readonly ISequenceManagerFactory _sequenceManagerFactory;
            
            /// <summary>
            /// Set only by OnAttach; each flag is true when the matching part's setup through
            /// RadioCreatorUtility succeeded.
            /// </summary>
            private volatile bool _partOneRadioReady;
            private volatile bool _partTwoRadioReady;

            public GemstoneDataBox(ICommunicationManager communicationManagerClass, ICommunicationPipeFactory communicationPipeFactory, ISequenceManagerFactory sequenceManagerFactory )
            {
                _communicationManagerClass = communicationManagerClass;
                _communicationPipeFactory = communicationPipeFactory;
                _sequenceManagerFactory = sequenceManagerFactory;
            }

            /// <summary>
            /// Both devices are always constructed up front. Only those that OnAttach marked ready
            /// are switched to DISCOVERED and returned, part one first, so the list holds zero, one
            /// or two entries.
            /// </summary>
            public List<ITorlalioDevice> CreateRadio(List<IRadioProfile> profileList)
            {
                List<ITorlalioDevice> radioList = new List<ITorlalioDevice>();
                if(profileList == null)
                {
                    CommLoggerManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("FrodoDataBox.CreateRadio: The profileList is empty");
                    return radioList;
                }

                TetraVComDevice partOneRadio = new TetraVComDevice(_sequenceManagerFactory, _communicationManagerClass, _communicationPipeFactory);
                TetraVComDevice partTwoRadio = new TetraVComDevice(_sequenceManagerFactory, _communicationManagerClass, _communicationPipeFactory);

                // Must run before the flags are read, because it both clears them and sets them
                // from the setup results.
                OnAttach(profileList, partOneRadio, partTwoRadio);

                if (_partOneRadioReady)
                {
                    partOneRadio.ChangeRadioState(RadioState.DISCOVERED);
                    radioList.Add(partOneRadio);
                }

                if (_partTwoRadioReady)
                {
                    partTwoRadio.ChangeRadioState(RadioState.DISCOVERED);
                    radioList.Add(partTwoRadio);
                }
                return radioList;
            }

            /// <summary>
            /// Assigns USB as the connection type to both devices and picks the profiles. When
            /// several profiles share a type the last one in the list wins, and profiles of any
            /// other type are ignored.
            /// </summary>
            private void OnAttach(List<IRadioProfile> hwProfileList, TetraVComDevice partOneRadio, TetraVComDevice partTwoRadio)
            {
                partOneRadio.DeviceInfo.ConnectionInfo.ConnectionType = ConnectionType.USB;
                partTwoRadio.DeviceInfo.ConnectionInfo.ConnectionType = ConnectionType.USB;

                RadioCreatorUtility createUtility = new RadioCreatorUtility(_communicationPipeFactory);

                _partOneRadioReady = false;
                _partTwoRadioReady = false;

                string cpuID = string.Empty;
                IRadioProfile firstProfile = null;
                IRadioProfile SecondProfile = null;

                for (int i = 0; i < hwProfileList.Count; i++)
                {
                    if((hwProfileList[i] as  TetraRadioProfile ).TetraRadioType == TetraRadioType.GEMSTONE_BMP_GSM)
                    {
                        firstProfile = hwProfileList[i];
                    }
                    else if ((hwProfileList[i] as TetraRadioProfile).TetraRadioType == TetraRadioType.GEMSTONE_BMP_CDMA)
                    {
                        SecondProfile = hwProfileList[i];
                    }
                }
                //Frodo
                if (firstProfile.PID.Contains("9011"))
                {
                    _partOneRadioReady = createUtility.CreateSingleFrodoRadio(partOneRadio, firstProfile);

                    if (_partOneRadioReady)
                    {
                        // On this path the radio ID is always the ASCII bytes of the physical
                        // location. For example, "1-2" gives the three bytes 49, 45, 50, and the
                        // same string goes into DeviceInfo.RadioID.
                        firstProfile.RadioId = ASCIIEncoding.ASCII.GetBytes(firstProfile.PhysicalLocation);
                        partOneRadio.Profile = firstProfile;
                        partOneRadio.DeviceInfo.RadioID = firstProfile.PhysicalLocation;
                        partOneRadio.DeviceInfo.Family = ProductFamily.FRODO;
                    }
                    // Part two is tried whatever part one's result was, so either part can be
                    // returned on its own.
                    _partTwoRadioReady = createUtility.CreateSingleFrodoRadio(partTwoRadio, SecondProfile);
                    if (_partTwoRadioReady)
                    {
                        SecondProfile.RadioId = ASCIIEncoding.ASCII.GetBytes(SecondProfile.PhysicalLocation);
                        partTwoRadio.Profile = SecondProfile;
                        partTwoRadio.DeviceInfo.RadioID = SecondProfile.PhysicalLocation;
                        partTwoRadio.DeviceInfo.Family = ProductFamily.FRODO;
                    }
                }
                //Gemstone BMP DB
                else
                {
                    // BMP path: the device is set up first, because CpuID is read from it
                    // afterwards.
                    _partOneRadioReady = createUtility.CreateSingleGemstoneBMPRadio(partOneRadio, firstProfile);

                    if (_partOneRadioReady)
                    {
                        partOneRadio.Profile = firstProfile;
                        partOneRadio.DeviceInfo.Family = ProductFamily.GEMSTONE_BMP_GSM;

                        // A non-empty CPU ID wins; a null or empty one falls back to the physical
                        // location. The chosen string is written both to DeviceInfo.RadioID and,
                        // as ASCII bytes, to the profile's RadioId, so the two always agree.
                        cpuID = partOneRadio.CpuID;
                        if (!String.IsNullOrEmpty(cpuID))
                        {
                            partOneRadio.DeviceInfo.RadioID = cpuID;
                            firstProfile.RadioId = ASCIIEncoding.ASCII.GetBytes(cpuID);
                        }
                        else
                        {
                            partOneRadio.DeviceInfo.RadioID = firstProfile.PhysicalLocation;
                            firstProfile.RadioId = ASCIIEncoding.ASCII.GetBytes(firstProfile.PhysicalLocation);
                        }
                    }
                    // Part two is handled the same way as part one and independently of it,
                    // reusing cpuID only as a scratch variable.
                    _partTwoRadioReady = createUtility.CreateSingleGemstoneBMPRadio(partTwoRadio, SecondProfile);

                    if (_partTwoRadioReady)
                    {
                        partTwoRadio.Profile = SecondProfile;
                        partTwoRadio.DeviceInfo.Family = ProductFamily.GEMSTONE_BMP_GSM;

                        cpuID = partTwoRadio.CpuID;
                        if (!String.IsNullOrEmpty(cpuID))
                        {
                            partTwoRadio.DeviceInfo.RadioID = cpuID;
                            SecondProfile.RadioId = ASCIIEncoding.ASCII.GetBytes(cpuID);
                        }
                        else
                        {
                            partTwoRadio.DeviceInfo.RadioID = SecondProfile.PhysicalLocation;
                            SecondProfile.RadioId = ASCIIEncoding.ASCII.GetBytes(SecondProfile.PhysicalLocation);
                        }
                    }
                }
            }
        }
    }
}
