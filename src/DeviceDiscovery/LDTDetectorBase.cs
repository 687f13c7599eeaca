/*
 * Holds discovery state shared by all LDT detectors and raises their attach and detach events.
 * Arrived profiles and known passwords live in static lists, so every instance and subclass reads
 * and changes the same data. Subclasses add profiles and call OnDeviceAdd, while DetachDevice,
 * OnRemove and ClearDevice take profiles out again. OnRemove also re-announces a Wi-Fi profile
 * that loses its USB partner. Start and Stop do nothing here, and LDTDetector overrides them.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using Pritatro.Common.Communication;
using Pritatro.Common.Communication.CommonUtil;
using System.Linq;

namespace Pritatro.Common.Communication.DeviceDiscovery
{
    // Class that provides notification of RNDIS devices as they are connected and disconnected.
    public class LDTDetectorBase : IDeviceDetector
    {
        public static readonly string LTE_REPEATER_PID = "_LTE_Repeater";
        /// <summary>
        /// Static, so there is one list per process, written by detector threads and by callers of
        /// the public methods.
        /// </summary>
        public static List<LDTRadioProfile> _arrivedDevices = new List<LDTRadioProfile>();
        public static List<AuthenticationInfo> _passwords = new List<AuthenticationInfo>();
        public DeviceDetectorType _detectorType;
        public Thread _receiveThread;
        public bool _isStopping;

        public LDTDetectorBase()
        {

        }
        public DeviceDetectorType DetectorType
        {
            get { return _detectorType; }
        }

        public virtual bool Start()
        {
            return true;
        }

        public virtual void Stop()
        {
        }

        /// <summary>
        /// Event raised when the attached device is changed.
        /// </summary>
        public event DeviceEventHandler deviceAttached;

        public event DeviceEventHandler deviceDetached;

        /// <summary>
        /// Handlers run synchronously on the caller's thread, for example LDTDetector's receive
        /// thread. With no subscribers, only the log line is written.
        /// </summary>
        internal void OnDeviceAdd(LDTRadioProfile profile)
        {
            TraceLogger.Instance.WriteVerbose("DNS-SD: New device with IPAddress: <{0}> and SerialNumber: {1} Added",
                profile.IPAddress, profile.RadioSerialNumber);

            if (deviceAttached != null)
            {
                DeviceMsgEventArgs e = new DeviceMsgEventArgs();
                e.PnPAction = DevPnPAction.DeviceAttached;
                e.RadioInfoSet.Add(profile);
                deviceAttached(this, e);
            }
        }

        internal void OnDeviceRemove(LDTRadioProfile profile)
        {
            TraceLogger.Instance.WriteVerbose("DNS-SD: Device with IPAddress: <{0}> and SerialNumber: {1} Removed",
                profile.IPAddress, profile.RadioSerialNumber);

            if (deviceDetached != null)
            {
                DeviceMsgEventArgs e = new DeviceMsgEventArgs();
                e.PnPAction = DevPnPAction.DeviceDetached;
                e.RadioInfoSet.Add(profile);
                deviceDetached(this, e);
            }
        }

        /// <summary>
        /// Takes the profile off the shared list. If it was a USB profile and a Wi-Fi profile with
        /// the same IMEI remains, that profile's IMEI is cleared and it is announced again as
        /// attached.
        /// </summary>
        internal void OnRemove(LDTRadioProfile profile)
        {
            // remove from arrived device list directly no matter it is DNSSD or WIFI profile
            _arrivedDevices.Remove(profile);

            // should change the Wi-Fi availability if there is the other Wi-Fi profile
            if (profile.ConnectMode == LDTConnectMode.USB
                    && _arrivedDevices.Count(m => m.ConnectMode == LDTConnectMode.WIFI && m.IMEI == profile.IMEI) > 0)
            {
                LDTRadioProfile wifiProfile = _arrivedDevices.First(m => m.ConnectMode == LDTConnectMode.WIFI && m.IMEI == profile.IMEI);
                // Clearing IMEI also makes this Wi-Fi profile's RadioIdString null.
                wifiProfile.IMEI = null;
                OnDeviceAdd(wifiProfile);   // notify the UI with changed Wi-Fi profile
            }
        }

        // this interface is used in windows event, so no message is handled here
        public bool DeviceChanged(OriginalPnPMsg pnpMsg)
        {
            // Returns false for every message, so no window-message PnP notification is acted on
            // here.
            return false;
        }

        public void UpdatePasswords(List<AuthenticationInfo> psws)
        {
            // Replaces the shared list's contents in place. A null argument throws from AddRange
            // after the list has already been emptied.
            _passwords.Clear();
            _passwords.AddRange(psws);
        }

        public void DetachDevice(string imei)
        {
            // Raises detach for the first profile with this IMEI only, then removes every match. A
            // null imei matches profiles whose IMEI was never set, such as those added by
            // LDTDetector.
            if (_arrivedDevices.Count(m => m.IMEI == imei) > 0)
            {
                OnDeviceRemove(_arrivedDevices.First(m =>m.IMEI == imei));  // notify the UI
                _arrivedDevices.RemoveAll(m => m.IMEI == imei);
            }
        }

        public void ClearDevice(RNDISRadioProfile device)
        {
            // Throws InvalidCastException unless the argument is an LDTRadioProfile. Entries are
            // removed only when serial number, domain name and connect mode all match, and no
            // event is raised.
            LDTRadioProfile profile = (LDTRadioProfile)device;

            _arrivedDevices.RemoveAll(m =>
                    m.RadioSerialNumber == profile.RadioSerialNumber
                    && m.DomainName == profile.DomainName
                    && m.ConnectMode == profile.ConnectMode);
        }
    }
}
