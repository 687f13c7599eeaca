/*
 * Creates a pair of linked devices, labelled CH and TR, from a profile list whose first two PIDs
 * both contain "9006". The factory keeps one NGCHPairedCreator per UniqueLocation of the second
 * profile, created under a lock and reused, so its RadioCreatorState survives repeated attaches.
 * The creator sets CH up first with the legacy routine. Only when that succeeds and the utility
 * does not report a transport library change is TR set up paired with it. The outcome is written
 * to the CH profile as PairedActiveRadioType: CH, TR or CH_TR. An INIT state arms a reset timer
 * that later returns the state to IDLE.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.Communication.TetraUtility;
using System;
using System.Collections.Generic;
using System.Text;
using System.Timers;

namespace Pritatro.Common.Communication.CommunicationManager
{
    public class NGCHPairedRadiosFactory : PairedRadiosFactory
    {
        /// <summary>
        /// Entries are only added, never removed here, and are accessed under a lock on this
        /// dictionary.
        /// </summary>
        private Dictionary<string, NGCHPairedCreator> _radioCreatorList;//key is physical location
        private IObserver _observer;

        public NGCHPairedRadiosFactory(IObserver observer, ICommunicationManager communicationManagerClass, ICommunicationPipeFactory communicationPipeFactory, 
                                       ISequenceManagerFactory sequenceManagerFactory) : base(communicationManagerClass, communicationPipeFactory, sequenceManagerFactory)
        {
            _radioCreatorList = new Dictionary<string, NGCHPairedCreator>();
            PIDList = new string[] {"9006"};
            _observer = observer;
        }

        /// <summary>
        /// Returns true when at least one of CH or TR was produced.
        /// </summary>
        protected override bool MyCreateRadio(out List<ITorlalioDevice> radioList, List<IRadioProfile> profileList)
        {
            bool returnValue = false;
            radioList = new List<ITorlalioDevice>();
            if(profileList == null)
            {
                CommLoggerManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("NGCHPairedRadios.MyCreateRadio: The profileList is empty");
                return false;
            }

            // Indices 0 and 1 are read directly, so the list needs at least two profiles. Any
            // further profiles are not PID-checked here but are still scanned by OnAttach.
            if (!profileList[0].PID.Contains("9006") || !profileList[1].PID.Contains("9006"))
            {
                return false;
            }

            // The creator is looked up by the second profile's UniqueLocation, so repeated calls
            // for the same pair reuse one creator and its state.
            string key = profileList[1].UniqueLocation; 
            try
            {               
                NGCHPairedCreator radioCreator = null;
                lock (_radioCreatorList)
                {
                    if (!_radioCreatorList.ContainsKey(key))
                    {
                        radioCreator = new NGCHPairedCreator(CommunicationManager, CommunicationPipeFactory, SequenceManagerFactory);                       
                        _radioCreatorList.Add(key, radioCreator);
                    }
                    else
                    {
                        radioCreator = _radioCreatorList[key];
                    }     
                }
             
                // Runs outside the dictionary lock; the creator's own lock serialises attaches for
                // the same key.
                radioList = radioCreator.CreateRadio(profileList);

                foreach(ITorlalioDevice mr in radioList)
                {
                    if (CommunicationManager.DiscoveryWorkMode == WorkMode.SYNC_MODE)
                    {
                        mr.SynPrepareDevice();
                    }
                }

                // For example, CH ready but TR not gives a one-element list and true.
                returnValue = (radioList.Count != 0);
            }
            catch (Exception createExc)
            {
                // On this path radioList is null rather than empty, so callers must handle null on
                // a false return.
                radioList = null;
                returnValue = false;
                foreach(IRadioProfile profile in profileList)
                {
                    TransportLogger.Error(createExc, (profile as TetraRadioProfile).Path,
                        "NGCHPairedRadios.CreateRadio: Got exception");
                    CommLoggerManager.GetLogger(profile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error(createExc,
                        "NGCHPairedRadios.CreateRadio: Got exception");
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Keeps the shared setup state and reset timer for one CH/TR pair across attaches.
        /// </summary>
        private class NGCHPairedCreator : IDisposable
        {
            private readonly ICommunicationManager _communicationManagerClass;
            private readonly ICommunicationPipeFactory _communicationPipeFactory;
            private readonly ISequenceManagerFactory _sequenceManagerFactory;
            private System.Timers.Timer _resetTimer;
            /// <summary>
            /// Readiness flags for the two devices; OnAttach sets them under the lock and
            /// CreateRadio reads them afterwards.
            /// </summary>
            private volatile bool _chRadioReady;
            private volatile bool _trRadioReady;
            private RadioCreatorState _state;
            private object _stateLockObj = new object();

            private RadioCreatorUtility _createUtility;
            private bool _disposed = false;

            public NGCHPairedCreator(ICommunicationManager communicationManagerClass, ICommunicationPipeFactory communicationPipeFactory, ISequenceManagerFactory sequenceManagerFactory)
            {
                _communicationManagerClass = communicationManagerClass;
                _communicationPipeFactory = communicationPipeFactory;
                _sequenceManagerFactory = sequenceManagerFactory;
             
                _createUtility = new RadioCreatorUtility(communicationPipeFactory);
               
                _resetTimer = new System.Timers.Timer();
                _resetTimer.Interval = TetraCommConstants.DOWNLOAD_KERNEL_RESET_TIMEOUT;
                _resetTimer.Elapsed += new System.Timers.ElapsedEventHandler(_resetTimer_Elapsed);
            }

            /// <summary>
            /// CH is added before TR when both are ready. On null input an empty list is returned.
            /// </summary>
            public List<ITorlalioDevice> CreateRadio(List<IRadioProfile> profileList)
            {
                List<ITorlalioDevice> radioList = new List<ITorlalioDevice>();
                if(profileList == null)
                {
                    CommLoggerManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("NGCHPairedCreator.CreateRadio: The profileList is empty");
                    return radioList;
                }

                TetraVComDevice chRadio = new TetraVComDevice(_sequenceManagerFactory, _communicationManagerClass, _communicationPipeFactory);
                TetraVComDevice trRadio = new TetraVComDevice(_sequenceManagerFactory, _communicationManagerClass, _communicationPipeFactory);
               
                OnAttach(profileList, chRadio, trRadio);

                if (_chRadioReady)
                {
                    chRadio.ChangeRadioState(RadioState.DISCOVERED);
                    radioList.Add(chRadio);                    
                }

                if (_trRadioReady)
                {
                    trRadio.ChangeRadioState(RadioState.DISCOVERED);
                    radioList.Add(trRadio);
                }

                return radioList;
            }

            private void OnAttach(List<IRadioProfile> hwProfileList, TetraVComDevice chRadio, TetraVComDevice trRadio)
            {
                // The whole setup runs under the lock so the timeout handler cannot reset the
                // flags or state partway through.
                lock (_stateLockObj)
                {
                    chRadio.DeviceInfo.ConnectionInfo.ConnectionType = ConnectionType.USB;
                    trRadio.DeviceInfo.ConnectionInfo.ConnectionType = ConnectionType.USB;

                    _resetTimer.Enabled = false;
                    _chRadioReady = false;
                    _trRadioReady = false;
                    IRadioProfile chProfile = null;
                    IRadioProfile trProfile = null;

                    // When several profiles share a type, the last one wins; profiles that are
                    // neither CH nor TR are ignored.
                    for (int i = 0; i < hwProfileList.Count; i++)
                    {
                        if ((hwProfileList[i] as TetraRadioProfile).TetraRadioType == TetraRadioType.NGCH_CH)
                        {
                            chProfile = hwProfileList[i];
                        }
                        else if ((hwProfileList[i] as TetraRadioProfile).TetraRadioType == TetraRadioType.NGCH_TR)
                        {
                            trProfile = hwProfileList[i];
                        }
                    }
                    bool needChangeTransLibrary = false;
                    // Unlike the single legacy creator, this call passes true. The state may be
                    // updated by ref, and needChangeTransLibrary decides whether TR is attempted.
                    _chRadioReady = _createUtility.CreateSingleLegacyRadio(chRadio, chProfile, true, ref _state, out needChangeTransLibrary); 
                    if (_chRadioReady)
                    {
                        chProfile.RadioId = ASCIIEncoding.ASCII.GetBytes(chProfile.PhysicalLocation);
                        chRadio.Profile = chProfile;
                        chRadio.DeviceInfo.RadioID = chProfile.PhysicalLocation;

                        // DIGITAL_MODE gives ELITE_STAR and ANALOG_MODE gives XTL5000; any other
                        // mode leaves the family unchanged.
                        if (chRadio.Profile.DeviceMode == DeviceMode.DIGITAL_MODE)
                        {
                            chRadio.DeviceInfo.Family = ProductFamily.ELITE_STAR;
                        }
                        else if (chRadio.Profile.DeviceMode == DeviceMode.ANALOG_MODE)
                        {
                            chRadio.DeviceInfo.Family = ProductFamily.XTL5000;
                        }
                    }

                    // When a change is reported, only CH is recorded as active, and TR is not set
                    // up, so it stays not ready.
                    if (needChangeTransLibrary)
                    {
                        (chProfile as TetraRadioProfile).PairedActiveRadioType = ActiveTransRadioType.CH;
                    }

                    // TR setup needs both a ready CH and no reported change.
                    if (_chRadioReady && !needChangeTransLibrary)
                    {//init TR
                        // The TR profile takes DIGITAL_MODE from CH. Any other CH mode, including
                        // ANALOG_MODE, is passed on as UNKNOWN_MODE rather than copied.
                        if (chRadio.Profile.DeviceMode == DeviceMode.DIGITAL_MODE)
                        {
                            trProfile.DeviceMode = DeviceMode.DIGITAL_MODE;
                        }
                        else
                        {
                            trProfile.DeviceMode = DeviceMode.UNKNOWN_MODE;
                        }

                        bool tr_change = false;
                        // tr_change is reported by the utility and picks between the two ways of
                        // recording the pairing below.
                        _trRadioReady = _createUtility.CreateTransRadioPairedWithCH(trRadio, trProfile, out tr_change);
                        if (_trRadioReady)
                        {
                            trProfile.RadioId = ASCIIEncoding.ASCII.GetBytes(trProfile.PhysicalLocation);
                            trRadio.Profile = trProfile;
                            trRadio.DeviceInfo.RadioID = trProfile.PhysicalLocation;

                            // When tr_change is true, the CH profile records TR as the active
                            // radio and TR gets family XTL2500PP25 whatever its mode. Otherwise
                            // the family follows TR's own mode and the pair is recorded as CH_TR.
                            if (tr_change)//tr as ch
                            {
                                (chProfile as TetraRadioProfile).PairedActiveRadioType = ActiveTransRadioType.TR;
                                trRadio.DeviceInfo.Family = ProductFamily.XTL2500PP25;
                            }
                            else
                            {
                                if (trRadio.Profile.DeviceMode == DeviceMode.DIGITAL_MODE)
                                {
                                    trRadio.DeviceInfo.Family = ProductFamily.ELITE_STAR;
                                }
                                else if (trRadio.Profile.DeviceMode == DeviceMode.ANALOG_MODE)
                                {
                                    trRadio.DeviceInfo.Family = ProductFamily.XTL5000;
                                }
                                (chProfile as TetraRadioProfile).PairedActiveRadioType = ActiveTransRadioType.CH_TR;
                            }
                        }
                    }
                    // This check runs even when CH setup failed, so any attach that ends in INIT
                    // arms the reset.
                    if (_state == RadioCreatorState.INIT)
                    {
                        _resetTimer.Enabled = true;
                    }
                }
            }

            /// <summary>
            /// Clears both flags and returns the state to IDLE, so the next attach restarts setup
            /// for both radios.
            /// </summary>
            private void OnTimeout()
            {
                lock (_stateLockObj)
                {
                    _chRadioReady = false;
                    _trRadioReady = false;
                    _state = RadioCreatorState.IDLE;
                }
            }

            private void _resetTimer_Elapsed(object sender, ElapsedEventArgs e)
            {
                // Disabled first so the timer does not repeat before the next attach re-arms it.
                _resetTimer.Enabled = false;
                OnTimeout();
            }

            /// <summary>
            /// Dispose pattern: a repeated call returns early. Only the disposing path closes the
            /// timer, and _disposed is set even if Close throws.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (this._disposed)
                {
                    return;
                }

                try
                {
                   
                    if (disposing)
                    {
                        if (_resetTimer != null)
                        {
                            _resetTimer.Close();
                            _resetTimer = null;
                        }
                    }
                }
                finally
                {
                    this._disposed = true;
                }
            }

            public void Dispose()
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
    }
}
