/*
 * Represents one PBB device reached through a UDPRadioProfile and limits how long it stays
 * attached after a session. A one-shot timer, rebuilt by InitializeDeviceTimer, measures a
 * lifetime from startedTime. The lifetime is 60 minutes by default and 3 for products that pass
 * IsFusionByProductIdentifier; when it runs out, the device is detached from UDPDeviceManager.
 * When no serial number is known yet, Prefetch starts PrepareDevice on its own thread, which opens
 * and closes a stage session to read the extended device info. For upgrade and reprogram,
 * OpenSession checks that the serial number read from the device still matches the profile, and
 * CloseSession decides per operation type whether to start the timer or detach.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using Pritatro.Common;
using Pritatro.Common.CustomException;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;

namespace Pritatro.Common.Communication.CommunicationManager
{
    public class PBBDevice : TorlalioDevice
    {
        private uint instanceID;
        private System.Timers.Timer deviceTimer;
        /// <summary>
        /// Minutes are turned into timer milliseconds by multiplying with this value: 60 gives
        /// 3,600,000 ms and 3 gives 180,000 ms.
        /// </summary>
        const int waitOneTimer = 60 * 1000; //60s
        /// <summary>
        /// Default lifetime in minutes, used by the constructor.
        /// </summary>
        private int deviceConnectDurationTimer = 60;//1h
        const int fusionDeviceConnectDurationTimer = 3; //3m
        /// <summary>
        /// Set only when a staged session closes with pendingDeploy; every later Start and re-arm
        /// measures from this value.
        /// </summary>
        private DateTime startedTime;

        public PBBDevice(CommonUtil.DeviceInfo deviceInfo,
            RNDISRadioProfile profile,
            ISequenceManagerFactory sequenceManagerFactory,
            ICommunicationManager communicationManager,
            ICommunicationPipeFactory communicationPipeFactory)
            : base(deviceInfo, profile, sequenceManagerFactory, communicationManager, communicationPipeFactory)
        {
            instanceID = profile.InstanceId;
            // This first timer is stopped and closed at once by InitializeDeviceTimer, which
            // installs the 60-minute one-shot timer.
            deviceTimer = new System.Timers.Timer(1 * 3600000);
            InitializeDeviceTimer(deviceConnectDurationTimer);
        }

        private void InitializeDeviceTimer(int duration)
        {
            if (deviceTimer != null)
            {
                deviceTimer.Stop();
                deviceTimer.Close();
            }
            deviceTimer = new System.Timers.Timer(duration * waitOneTimer);
            // AutoReset false makes each firing a single event, so deviceTimer_Elapsed alone
            // decides whether the timer runs again.
            deviceTimer.AutoReset = false;
            // The lambda captures duration, so the handler compares against the lifetime this
            // timer was built with.
            deviceTimer.Elapsed += (sender, args) => deviceTimer_Elapsed(sender, duration);
        }

        private void deviceTimer_Elapsed(object sender, int duration)
        {
            deviceTimer.Stop();
            double spendTime = DateTime.Now.Subtract(startedTime).TotalMilliseconds;
            // Re-arms only when more than one second is left. With 60 minutes and 1,800,000 ms
            // spent, the timer restarts for the remaining 1,800,000 ms; with 3,599,500 ms spent,
            // the 500 ms left is too little and the device is detached.
            if ((duration * waitOneTimer) - (int)spendTime > 1000)
            {
                // The interval is set to the lifetime left since startedTime, so each
                // re-arm counts from startedTime, not from the last firing.
                deviceTimer.Interval = (duration * waitOneTimer) - spendTime;
                deviceTimer.Start();
            }
            else
            {
                UDPDeviceManager.Instance.DetachDevice((RadioProfile as UDPRadioProfile));
            }
        }

        public override ushort OpenSession(RadioOperation operationType, SessionParameter sessionParameter)
        {
            // The base session opens first so the sequence manager can read extended info with the
            // profile's password; this read happens for every operation type.
            ushort result = base.OpenSession(operationType, sessionParameter);
            PBBDeviceInfo deviceInfo = (SequenceManager as PBBSequenceManager).ReadExtendedDeviceInfo((RadioProfile as UDPRadioProfile).Password) as PBBDeviceInfo;
            if (operationType == RadioOperation.UpgradeOperation || operationType == RadioOperation.ReprogramOperation)
            {
                // The lifetime timer is held while an upgrade or reprogram runs, and CloseSession
                // may start it again afterwards.
                deviceTimer.Stop();

                if (deviceInfo.SerialNumber != (RadioProfile as UDPRadioProfile).UniqueIndendifier)
                {
                    // A changed serial number at the same IP address detaches the device before
                    // the exception leaves OpenSession.
                    Detach();
                    throw new CommonException(CommonErrorCode.FilelSameIpDiffSerial, string.Format("Same ip adress:{0}, but serial number changed to {1}", RadioProfile.IPAddress, deviceInfo.SerialNumber));
                }
            }

            return result;
        }

        public override void CloseSession(bool pendingDeploy)
        {
            // ValidateSession runs before the try, so DisposeSession is reached only once
            // validation has passed.
            this.ValidateSession();
            try
            {
                this.SequenceManager.CloseSession(this.ActiveSession.ID, this.ActiveSession.OperationType, pendingDeploy);

                if (ActiveSession.OperationType == RadioOperation.StageOperation)
                {
                    if (pendingDeploy)
                    {
                        // The lifetime counts from this staged close, since startedTime is reset
                        // just before the timer starts.
                        startedTime = DateTime.Now;
                        deviceTimer.Start();
                    }
                    else
                    {
                        Detach();
                    }

                    // The abort code 11 is sent after every staged close, with or without
                    // pendingDeploy.
                    try
                    {
                        (SequenceManager as PBBSequenceManager).TerminateSession(11, "Session Abort");// Ignore all exception
                    }
                    catch { }
                }
                else if (ActiveSession.OperationType == RadioOperation.UpgradeOperation || ActiveSession.OperationType == RadioOperation.ReprogramOperation)
                {
                    // Upgrade and reprogram end with code 10, "Job Complete", before the timer
                    // decision below.
                    try
                    {
                        (SequenceManager as PBBSequenceManager).TerminateSession(10, "Job Complete");// Ignore all exception
                    }
                    catch { }

                    if (radioState != RadioState.Reprogramming) //when device is rebooted, the radio usb device is removed so timer will cause deadlock
                    {
                        deviceTimer.Start();
                    }
                }
            }
            finally
            {
                // The session is disposed even when closing through the sequence manager throws.
                this.DisposeSession();
            }
        }

        public override void Prefetch()
        {
            // Only a LinkConnected device is moved on; in any other state Prefetch has no effect.
            if (radioState == RadioState.LinkConnected)
            {
                ChangeRadioState(RadioState.Linked);
                // Workaround: Linux USB composite gadget driver doesn't have valid card serial number right after being attached
                // Must run device preparation to get card serial number in a temporary thread
                if (string.IsNullOrEmpty((RadioProfile as UDPRadioProfile).UniqueIndendifier))
                {
                    (new System.Threading.Thread(new ThreadStart(PrepareDevice))).Start();
                }
                else
                {
                    // With a serial number already in the profile, no preparation thread is
                    // started and the device goes straight to Prepared.
                    ChangeRadioState(RadioState.Prepared);
                }
            }
        }

        /// <summary>
        /// Device parameters come from ReadExtendedDeviceInfo, which copies them into DeviceInfo
        /// and the profile.
        /// </summary>
        public override void InitDeviceParams()
        {
            ReadExtendedDeviceInfo();
        }

        private void PrepareDevice()
        {
            ChangeRadioState(RadioState.PreparingToUpgrade);
            bool deviceReady = false;
            // The loop body runs at most once, because it ends with break on failure or return on
            // success.
            while (radioState == RadioState.PreparingToUpgrade)
            {
                try
                {
                    // PrepareDevice calls the OpenSession override with a stage operation, so the
                    // upgrade-only serial number check is not applied.
                    this.OpenSession(RadioOperation.StageOperation, null);
                    (this as Pritatro.Common.Communication.CommunicationManager.TorlalioDevice).InitDeviceParams();
                    // The call through the TorlalioDevice cast is still virtual, so this class's
                    // InitDeviceParams runs.
                    deviceReady = true;
                }
                catch (Exception e)
                {
                    TraceLogger.Instance.WriteError("Error in InitDeviceParams {0} .", e.Message);
                }
                finally
                {
                    try
                    {
                        if (deviceReady)
                        {
                            // The Fusion timer is installed before CloseSession(true), so the
                            // timer start inside CloseSession uses the 3-minute lifetime.
                            SetDeviceConnectDurationTimer();
                            this.CloseSession(true);
                        }
                        else
                        {
                            // Closing with pendingDeploy false makes CloseSession detach the
                            // device.
                            this.CloseSession(false);
                        }
                    }
                    catch (Exception) { }
                }
                // On failure the state stays PreparingToUpgrade; close errors were already
                // swallowed above.
                if (!deviceReady)
                    break;
                ChangeRadioState(RadioState.Prepared);
                return;
            }
        }

        public void SetDeviceConnectDurationTimer()
        {
            // Other products keep the timer they already have, which is the 60-minute one unless
            // it was replaced earlier.
            if ((DeviceInfo as PBBDeviceInfo).ProductIdentifier.IsFusionByProductIdentifier())
            {
                InitializeDeviceTimer(fusionDeviceConnectDurationTimer);
            }
        }

        override public ExtendedDeviceInfo ReadExtendedDeviceInfo()
        {
            // This device's info is overwritten only when both the freshly read info and
            // DeviceInfo are PBBDeviceInfo; otherwise the read result is returned as read.
            ExtendedDeviceInfo deviceInfo = (SequenceManager as PBBSequenceManager).ReadExtendedDeviceInfo();
            if (deviceInfo is PBBDeviceInfo && DeviceInfo is PBBDeviceInfo)
            {
                PBBDeviceInfo info = deviceInfo as PBBDeviceInfo;
                (DeviceInfo as PBBDeviceInfo).IMEI = info.IMEI;
                (RadioProfile as UDPRadioProfile).UniqueIndendifier = info.SerialNumber;
                // The serial number is stored as RadioID, as SerialNumber below and as the
                // profile's UniqueIndendifier. Prefetch tests that identifier and OpenSession
                // compares against it.
                DeviceInfo.RadioID = info.SerialNumber;
                (DeviceInfo as PBBDeviceInfo).ManufacturerName = info.ManufacturerName;
                (DeviceInfo as PBBDeviceInfo).ProductIdentifier = info.ProductIdentifier;
                (DeviceInfo as PBBDeviceInfo).InactivityTimer = info.InactivityTimer;
                (DeviceInfo as PBBDeviceInfo).ModelNumber = info.ModelNumber;
                (DeviceInfo as PBBDeviceInfo).Staged = info.Staged;
                (DeviceInfo as PBBDeviceInfo).FirmwareVersion = info.FirmwareVersion;
                (DeviceInfo as PBBDeviceInfo).ResultCode = info.ResultCode;
                (DeviceInfo as PBBDeviceInfo).MCIFProfileName = info.MCIFProfileName;
                (DeviceInfo as PBBDeviceInfo).MCIFVersion = info.MCIFVersion;
                DeviceInfo.SerialNumber = info.SerialNumber;

                // The returned object is completed from this device, with its family, connection
                // info and the Prepared state.
                deviceInfo.Family = DeviceInfo.Family;

                deviceInfo.ConnectionInfo = DeviceInfo.ConnectionInfo;
                deviceInfo.RadioState = RadioState.Prepared;
            }
            return deviceInfo;
        }

        /// <summary>
        /// Stops the lifetime timer, then removes the profile from UDPDeviceManager instead of
        /// detaching it as Detach does.
        /// </summary>
        public void RemoveFromCacheCollection()
        {
            deviceTimer.Stop();
            UDPDeviceManager.Instance.Remove(RadioProfile as UDPRadioProfile);
        }

        public void Detach()
        {
            deviceTimer.Stop();
            UDPDeviceManager.Instance.DetachDevice((RadioProfile as UDPRadioProfile));
        }
    }
}
