/*
 * Creates one USB radio device per hardware profile, for Tetra profiles whose PID contains "0100"
 * or "9003". The factory keeps one SingleLegacyRadioCreator per physical location. It is created
 * on first use under a lock and reused on later calls, so the creator's RadioCreatorState survives
 * repeated attaches on the same location. Each creator builds a fresh device, sets its family from
 * the PID and runs RadioCreatorUtility's legacy setup, which may update that state. When the setup
 * leaves the state at INIT, a reset timer is armed; when it fires, the state goes back to IDLE. In
 * synchronous discovery mode the returned device is prepared before success is reported.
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
    public class LegacyRadioFactory : SingleRadioFactory
    {
        /// <summary>
        /// Entries are only ever added here, never removed. All access goes through a lock on this
        /// dictionary.
        /// </summary>
        private Dictionary<string, SingleLegacyRadioCreator> _radioCreatorList;//key is physical location
        private IObserver _observer;

        public LegacyRadioFactory(IObserver observer, ICommunicationManager communicationManagerClass, ICommunicationPipeFactory communicationPipeFactory,
                                  ISequenceManagerFactory sequenceManagerFactory) : base(communicationManagerClass, communicationPipeFactory, sequenceManagerFactory)
        {
            _radioCreatorList = new Dictionary<string, SingleLegacyRadioCreator>();
            PIDList = new string[] { "0100",     // Elite, Joker, Pelican
                                     "9003"  };  // XTL5000, XTS5000, XTL2500P25, XTS2500PP25   

            _observer = observer;
        }

        /// <summary>
        /// Returns true only when a non-null device is produced; radio is null on every false
        /// return.
        /// </summary>
        protected override bool MyCreateRadio(out ITorlalioDevice radio, IRadioProfile hwProfile)
        {
            bool returnValue = false;
            radio = null;
            if (hwProfile == null)
            {
                CommLoggerManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("LegacyRadioFactory.MyCreateRadio: The hwProfile is empty");
                return false;
            }

            // Non-Tetra profiles are rejected silently, without a log entry.
            if (hwProfile is  TetraRadioProfile == false)
            {
                return false;
            }          

            // This is a substring match, not equality, so any PID text containing either value
            // passes.
            if (!hwProfile.PID.Contains("0100") && !hwProfile.PID.Contains("9003") )
            {
                return false;
            }

            try
            {
                SingleLegacyRadioCreator radioCreator = null;
                // The lock covers only the lookup and insert. CreateRadio runs outside it, so
                // calls for different locations can overlap. Calls for the same location are
                // serialised by the creator's own lock in OnAttach.
                lock (_radioCreatorList)
                {                    
                    if (!_radioCreatorList.ContainsKey(hwProfile.PhysicalLocation))
                    {
                        radioCreator = new SingleLegacyRadioCreator(CommunicationManager, CommunicationPipeFactory, SequenceManagerFactory);                       
                        _radioCreatorList.Add(hwProfile.PhysicalLocation, radioCreator);
                    }
                    else
                    {
                        radioCreator = _radioCreatorList[hwProfile.PhysicalLocation];
                    }
                }
               
                // Returns null when setup did not mark the radio ready.
                radio = radioCreator.CreateRadio(hwProfile);
                if ((radio != null ) && (CommunicationManager.DiscoveryWorkMode == WorkMode.SYNC_MODE))
                {
                    radio.SynPrepareDevice();
                }
                returnValue = (radio != null);
            }
            catch (Exception createExc)
            {
                // An exception leaves radio null and the result false, and it is logged to both
                // the transport log and the location logger.
                radio = null;
                returnValue = false;
                TransportLogger.Error(createExc, (hwProfile as TetraRadioProfile).Path, 
                    "LegacyRadioFactory.CreateRadio: Got exception");

                CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error(createExc,
                    "LegacyRadioFactory.CreateRadio: Got exception");
            }

            return returnValue;
        }

        /// <summary>
        /// Holds one location's setup state across attaches. IDisposable lets the reset timer be
        /// released.
        /// </summary>
        private class SingleLegacyRadioCreator : IDisposable
        {
            private readonly ICommunicationManager _communicationManager;
            private readonly ICommunicationPipeFactory _communicationPipeFactory;
            private readonly ISequenceManagerFactory _sequenceManagerFactory;
            private System.Timers.Timer _resetTimer;
            private volatile bool _radioReady;
            /// <summary>
            /// Passed by ref into CreateSingleLegacyRadio, which may change it. An INIT result arms
            /// the reset timer, and OnTimeout sets the state back to IDLE.
            /// </summary>
            private RadioCreatorState _state;
            /// <summary>
            /// Shared by OnAttach and OnTimeout, so a timeout reset cannot interleave with a
            /// running setup.
            /// </summary>
            private object _stateLockObj = new object();

            private RadioCreatorUtility _createUtility;
            private bool _disposed = false;

            public SingleLegacyRadioCreator(ICommunicationManager communicationManager, ICommunicationPipeFactory communicationPipeFactory, ISequenceManagerFactory sequenceManagerFactory)
            {
                _communicationManager = communicationManager;
                _communicationPipeFactory = communicationPipeFactory;
                _sequenceManagerFactory = sequenceManagerFactory;
              
                _createUtility = new RadioCreatorUtility(communicationPipeFactory);
              
                _resetTimer = new System.Timers.Timer();
                _resetTimer.Interval = TetraCommConstants.DOWNLOAD_KERNEL_RESET_TIMEOUT;
                _resetTimer.Elapsed += new System.Timers.ElapsedEventHandler(_resetTimer_Elapsed);
            }

            /// <summary>
            /// Returns the new device only when OnAttach set _radioReady. Its radio ID is always
            /// the physical location, written as a string to DeviceInfo and as ASCII bytes to the
            /// profile.
            /// </summary>
            public ITorlalioDevice CreateRadio(IRadioProfile hwProfile)
            {
                ITorlalioDevice radio = null;
                if (hwProfile == null)
                {
                    CommLoggerManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("SingleLegacyRadioCreator.CreateRadio: The hwProfile is empty");
                    return radio;
                }
                TetraVComDevice tetraVComDevice = new TetraVComDevice(_sequenceManagerFactory, _communicationManager, _communicationPipeFactory);

                OnAttach(hwProfile, tetraVComDevice);           
                
                if (_radioReady)
                {                    
                    hwProfile.RadioId = ASCIIEncoding.ASCII.GetBytes(hwProfile.PhysicalLocation);
                    tetraVComDevice.Profile = hwProfile;
                    tetraVComDevice.DeviceInfo.RadioID = hwProfile.PhysicalLocation;
                    tetraVComDevice.ChangeRadioState(RadioState.DISCOVERED);
                    radio = tetraVComDevice;                  
                }
                return radio;
            }
    
            /// <summary>
            /// "9003" is tested first, so a PID containing both values gets XTL5000. A PID
            /// containing neither leaves Family unchanged.
            /// </summary>
            private void UpdateRadioFamilyAccordingToPid(string pid, TetraVComDevice radio)
            {
                // XTL5000, XTS5000 & XTL2500P25, XTS2500P25
                if (pid.Contains("9003"))
                {
                    radio.DeviceInfo.Family = ProductFamily.XTL5000;
                }
                // Elite, Joker, Pelican
                else if (pid.Contains("0100"))
                {
                    radio.DeviceInfo.Family = ProductFamily.ELITE_STAR;
                }
            }

            /// <summary>
            /// The timer is disabled first so that a reset armed by an earlier attach cannot clear
            /// state produced by this one.
            /// </summary>
            private void OnAttach(IRadioProfile hwProfile, TetraVComDevice radio)
            {
                lock (_stateLockObj)
                {
                    _resetTimer.Enabled = false;
                    _radioReady = false;
                    bool needChangeTransLibrary;

                    radio.DeviceInfo.ConnectionInfo.ConnectionType = ConnectionType.USB;

                    UpdateRadioFamilyAccordingToPid(hwProfile.PID, radio);                   

                    // The third argument is passed as false here; the needChangeTransLibrary
                    // output is not used by this creator.
                    _radioReady = _createUtility.CreateSingleLegacyRadio(radio, hwProfile, false, ref _state, out needChangeTransLibrary);
                    // The timer is re-armed only when the state ends at INIT; any other state
                    // leaves it off.
                    if (_state == RadioCreatorState.INIT)
                    {
                        _resetTimer.Enabled = true;
                    }
                }
            }

            /// <summary>
            /// Runs on the timer's thread. It clears readiness and returns the state to IDLE, so
            /// the next attach starts setup from the beginning.
            /// </summary>
            private void OnTimeout()
            {
                lock (_stateLockObj)
                {
                    _radioReady = false;
                    _state = RadioCreatorState.IDLE;
                }
            }

            private void _resetTimer_Elapsed(object sender, ElapsedEventArgs e)
            {
                // Disabling first stops a repeating System.Timers.Timer from firing again before
                // the next attach re-arms it.
                _resetTimer.Enabled = false;
                OnTimeout();
            }

            /// <summary>
            /// Dispose pattern: a second call returns early. Only the disposing path closes the
            /// timer, and _disposed is set in finally even if Close throws.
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
