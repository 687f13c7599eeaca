/*
 * Manages a PBB radio reached over WiFi. OpenSession builds S2 pre-shared-key credentials from an
 * LDT profile, then reads extended device info through the PBBSequenceManager. CloseSession sends
 * a terminate message and may start a one-shot timer that detaches the device from DNSSDDetector
 * after some minutes, unless a later OpenSession stops it first. Prefetch runs PrepareDevice on
 * its own thread: it opens a Deploy session, copies extended info into DeviceInfo, and closes with
 * a pending deploy so the detach timer starts. The state moves through Prefetching and
 * Initializing to Detached, or falls back to Detected on failure.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;
using Timer = System.Timers.Timer;

namespace Pritatro.Common.Communication.CommunicationManager
{
    class PBBWiFiDevice : WiFiDevice
    {
        /// <summary>
        /// This one-shot timer (AutoReset false) is rebuilt by InitializeDeviceTimer, so any code
        /// holding it must go through this field rather than a saved copy.
        /// </summary>
        private Timer deviceTimer;
        /// <summary>
        /// This is one minute in milliseconds; every duration here is a count of minutes multiplied
        /// by it.
        /// </summary>
        private const int waitOneTimer = 60000;
        /// <summary>
        /// Fusion products use 3 minutes, giving a 180,000 ms detach delay.
        /// </summary>
        private const int fusionDeviceConnectDurationTimer = 3;
        /// <summary>
        /// This is set just before each timer start, so the Elapsed handler can measure the real
        /// time passed.
        /// </summary>
        private DateTime startedTime;
        /// <summary>
        /// The default delay is 60 minutes, which is 3,600,000 ms.
        /// </summary>
        private int deviceConnectDurationTimer = 60;

        public PBBWiFiDevice(DeviceInfo deviceInfo, RNDISRadioProfile profile, ISequenceManagerFactory sequenceManagerFactory,
            ICommunicationManager communicationManager, ICommunicationPipeFactory communicationPipeFactory)
            : base(deviceInfo, profile, sequenceManagerFactory, communicationManager, communicationPipeFactory)
        {
            // This first timer has no Elapsed handler; InitializeDeviceTimer replaces it at once
            // with the timer that is actually used.
            this.deviceTimer = new Timer(waitOneTimer * deviceConnectDurationTimer);
            InitializeDeviceTimer(deviceConnectDurationTimer);

        }
        /// <summary>
        /// The old timer is stopped and closed so its handler cannot fire after replacement. The
        /// new one fires once per Start.
        /// </summary>
        private void InitializeDeviceTimer(int duration)
        {
            if (deviceTimer != null)
            {
                deviceTimer.Stop();
                deviceTimer.Close();
            }
            deviceTimer = new Timer(waitOneTimer * duration);
            deviceTimer.AutoReset = false;
            // The lambda captures duration, so a 3-minute timer always checks against 180,000 ms.
            // It reads deviceTimer at firing time, so it acts on whichever timer the field holds
            // then.
            deviceTimer.Elapsed += (sender, args) => deviceTimer_Elapsed(sender, duration);
        }

        /// <summary>
        /// A timer that fires more than a second early is restarted for the remainder; otherwise
        /// the device is detached. For example, 180,000 ms expected with 170,000 ms elapsed gives a
        /// 10,000 ms difference, so the timer is restarted for those 10,000 ms.
        /// </summary>
        private void deviceTimer_Elapsed(object sender, int duration)
        {
            deviceTimer.Stop();
            double timeElasped = DateTime.Now.Subtract(startedTime).TotalMilliseconds;
            // The elapsed time is truncated to whole milliseconds before the 1,000 ms comparison.
            if (((waitOneTimer * duration) - (int)timeElasped > 1000))
            {
                deviceTimer.Interval = (waitOneTimer * duration) - timeElasped;
                deviceTimer.Start();
            }
            else
            {
                // The device is detached by its radio id string once the full delay has passed.
                DNSSDDetector.Instance().DetachDevice(RadioProfile.RadioIdString);
            }
        }

        

        public override ushort OpenSession(RadioOperation operationType, SessionParameter sessionParameter)
        {
            if (RadioProfile != null)
            {
                // A new list replaces any earlier one, so only one S2 entry is present, and it is
                // set before base.OpenSession runs.
                DeviceInfo.ConnectionInfo.AuthInfoList = new List<AuthenticationInfo>();
                AuthenticationInfo authInfo = new AuthenticationInfo();
                authInfo.AuthType = AuthenticationType.S2;
                authInfo.PreSharedKey_ID = (RadioProfile as LDTRadioProfile).PasswordId;
                authInfo.PreSharedKey_Material = (RadioProfile as LDTRadioProfile).Password;
                DeviceInfo.ConnectionInfo.AuthInfoList.Add(authInfo);
            }
            ushort sessionId = base.OpenSession(operationType, sessionParameter);
            // LDT profiles read extended info using their password; other profiles use the
            // parameterless read.
            if (RadioProfile is LDTRadioProfile)
            {
                (this.SequenceManager as PBBSequenceManager).ReadExtendedDeviceInfo((RadioProfile as LDTRadioProfile).Password);
            }
            else
            {
                (this.SequenceManager as PBBSequenceManager).ReadExtendedDeviceInfo();
            }
            // Stopping the timer after the session opens cancels a detach that an earlier
            // CloseSession had scheduled.
            deviceTimer.Stop();
            return sessionId;

        }

        public override void CloseSession(bool pendingDeploy)
        {
            // Validation happens outside the try, so if it throws, DisposeSession is not reached.
            ValidateSession();
            try
            {
                SequenceManager.CloseSession(ActiveSession.ID, ActiveSession.OperationType, pendingDeploy);

                // A Deploy with pendingDeploy schedules a detach; without it, the device detaches
                // at once. Read and Customize always schedule one. Other operation types send no
                // terminate and start no timer.
                if (ActiveSession.OperationType == RadioOperation.Deploy)
                {
                    if (pendingDeploy)
                    {
                        startedTime = DateTime.Now;
                        deviceTimer.Start();
                    }
                    else
                    {
                        Detach();
                    }

                    // Code 11 is sent after the timer starts or Detach runs. Any failure is
                    // ignored, so it cannot stop DisposeSession or reach the caller.
                    try { (SequenceManager as PBBSequenceManager).TerminateSession(11, "Session Abort"); }
                    catch { }
                }
                else if (ActiveSession.OperationType == RadioOperation.Read || ActiveSession.OperationType == RadioOperation.Customize)
                {
                    // Code 10 marks a finished Read or Customize job, and the detach delay starts
                    // afterwards.
                    try { (SequenceManager as PBBSequenceManager).TerminateSession(10, "Job Complete"); }
                    catch { }
                    startedTime = DateTime.Now;
                    deviceTimer.Start();
                }

            }
            finally
            {
                // This always runs, even when the sequence manager throws.
                DisposeSession();
            }
        }

        public override void Prefetch()
        {
            // Only a Detected device is prepared. The state is changed before the thread starts,
            // and Prefetch returns without waiting.
            if (radioState == RadioState.Detected)
            {
                ChangeRadioState(RadioState.Prefetching);
                new Thread(new ThreadStart(PrepareDevice)).Start();
            }
        }

        public override void InitDeviceParams()
        {
            // The returned info is discarded; this is called for its side effect of filling
            // DeviceInfo.
            ReadExtendedDeviceInfo();
        }
        public override ExtendedDeviceInfo ReadExtendedDeviceInfo()
        {
            ExtendedDeviceInfo deviceExtendeInfo = (SequenceManager as PBBSequenceManager).ReadExtendedDeviceInfo();
            // Fields are copied only when both objects are PBBDeviceInfo; otherwise the read
            // result is returned unchanged.
            if (deviceExtendeInfo is PBBDeviceInfo && DeviceInfo is PBBDeviceInfo)
            {
                PBBDeviceInfo PBBDeviceInfo = deviceExtendeInfo as PBBDeviceInfo;
                (DeviceInfo as PBBDeviceInfo).IMEI = PBBDeviceInfo.IMEI;
                (DeviceInfo as PBBDeviceInfo).ManufacturerName = PBBDeviceInfo.ManufacturerName;
                (DeviceInfo as PBBDeviceInfo).ProductIdentifier = PBBDeviceInfo.ProductIdentifier;
                (DeviceInfo as PBBDeviceInfo).InactivityTimer = PBBDeviceInfo.InactivityTimer;
                (DeviceInfo as PBBDeviceInfo).Staged = PBBDeviceInfo.Staged;
                (DeviceInfo as PBBDeviceInfo).FirmwareVersion = PBBDeviceInfo.FirmwareVersion;
                (DeviceInfo as PBBDeviceInfo).ResultCode = PBBDeviceInfo.ResultCode;
                (DeviceInfo as PBBDeviceInfo).MCIFProfileName = PBBDeviceInfo.MCIFProfileName;
                (DeviceInfo as PBBDeviceInfo).MCIFVersion = PBBDeviceInfo.MCIFVersion;

                DeviceInfo.ModelNumber = PBBDeviceInfo.ModelNumber;
                DeviceInfo.SerialNumber = PBBDeviceInfo.SerialNumber;
                DeviceInfo.Family = ProductFamily.PBB;

                deviceExtendeInfo.Family = DeviceInfo.Family;
                deviceExtendeInfo.ConnectionInfo = DeviceInfo.ConnectionInfo;
                // The returned info reports Detached whatever the device's current radioState is.
                deviceExtendeInfo.RadioState = RadioState.Detached;
            }


            
            return deviceExtendeInfo;
        }

        private void PrepareDevice()
        {
            ChangeRadioState(RadioState.Initializing);
            bool success = false;
            // Both the try and the catch end in break, so the body runs at most once. If the state
            // is no longer Initializing, the body is skipped and success stays false.
            while (radioState == RadioState.Initializing)
            {
                try
                {
                    // The profile field is updated by ref before OpenSession uses RadioProfile.
                    RetrieveIPAddress(ref _radioProfile);
                    OpenSession(RadioOperation.Deploy, null);

                    InitDeviceParams();
                    success = true;
                    break;
                }
                catch (Exception ex)
                {
                    // The error is only logged; the failure shows up as the fallback to Detected
                    // below.
                    TraceLogger.Instance.WriteVerbose("Error in InitDeviceParams {0} .", ex.Message);
                    break;
                }
                finally
                {
                    // Exceptions from closing are ignored, so the state change after the loop
                    // always happens.
                    try
                    {
                        if (success)
                        { 
                            // The timer must be rebuilt before CloseSession(true) starts it,
                            // because InitializeDeviceTimer replaces the timer object.
                            SetDeviceConnectDurationTimer();
                            CloseSession(pendingDeploy: true); 
                        }
                        else { CloseSession(false); }
                    }
                    catch (Exception) { }
                }

            }
            // A failed preparation goes back to Detected, so a later Prefetch tries it again; only
            // success moves the device to Detached.
            if (!success) { ChangeRadioState(RadioState.Detected); return; };

            ChangeRadioState(RadioState.Detached);
        }

        public void SetDeviceConnectDurationTimer()
        {
            // Fusion products switch to a 3-minute timer. Others keep the current timer, which is
            // 60 minutes unless it was changed earlier.
            if (PbbDeviceInfoConverters.IsFusionByProductIdentifier((DeviceInfo as PBBDeviceInfo).ProductIdentifier))
            {
                InitializeDeviceTimer(fusionDeviceConnectDurationTimer);
            }
        }

        public void Detach()
        {
            // The timer is stopped first so it cannot fire a second detach for the same device.
            deviceTimer.Stop();
            DNSSDDetector.Instance().DetachDevice(RadioProfile.RadioIdString);
        }

        public void StopTimer()
        {
            // This cancels a scheduled detach without detaching the device.
            deviceTimer.Stop();
        }


    }
}
