using System;
using System.Collections.Generic;
using System.Linq;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;

namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// Keeps the connected devices and tells listeners as each connects, changes or is lost. It
    /// starts and stops discovery through the device detector, which in turn adds and removes the
    /// devices here, and it is the observer every device reports its state changes to. The
    /// detector is taken lazily, since the detector and the device factories need this manager.
    /// </summary>
    public class CommunicationManagerClass : DeviceEventHandler, ICommunicationManager
    {
        private readonly Lazy<TorlalioDeviceDetector> _deviceDetector;
        private readonly ISequenceManagerFactory _sequenceManagerFactory;
        private readonly ICommunicationPipeFactory _communicationPipeFactory;
        private readonly List<ITorlalioDevice> _devices = new List<ITorlalioDevice>();
        private readonly HashSet<ITorlalioDevice> _nonPlugPlayDevices = new HashSet<ITorlalioDevice>();
        private readonly object _startLock = new object();
        private bool _started;

        public CommunicationManagerClass(Lazy<TorlalioDeviceDetector> deviceDetector, ISequenceManagerFactory sequenceManagerFactory,
            ICommunicationPipeFactory communicationPipeFactory)
        {
            _deviceDetector = deviceDetector;
            _sequenceManagerFactory = sequenceManagerFactory;
            _communicationPipeFactory = communicationPipeFactory;
        }

        public WorkMode DiscoveryWorkMode { get; private set; }

        /// <summary>
        /// The families discovery was started for.
        /// </summary>
        public ProductFamily DeviceFamilySet { get; private set; }

        /// <summary>
        /// The info of every device held, discovered or added by hand.
        /// </summary>
        public List<DeviceInfo> DeviceInfoList
        {
            get
            {
                lock (_devices)
                {
                    return _devices.Select(device => device.DeviceInfo).ToList();
                }
            }
        }

        #region Discovery

        /// <summary>
        /// Starts every detector for the families; the work mode tells the device factories how far
        /// to prepare a new device. Starting again while started only changes the work mode.
        /// </summary>
        public void Start(ProductFamily deviceFamilySet, WorkMode workMode)
        {
            lock (_startLock)
            {
                DiscoveryWorkMode = workMode;
                DeviceFamilySet = deviceFamilySet;
                if (!_started)
                {
                    _deviceDetector.Value.Start(deviceFamilySet);
                    _started = true;
                }
            }
        }

        /// <summary>
        /// Stops every detector; the devices held stay until they are removed.
        /// </summary>
        public void Stop()
        {
            lock (_startLock)
            {
                if (_started)
                {
                    _started = false;
                    _deviceDetector.Value.Stop();
                }
            }
        }

        public void DetectWiFiDevices()
        {
            _deviceDetector.Value.DetectWiFiDevices();
        }

        /// <summary>
        /// Attaches a device by its profile as its detector would on plug-in.
        /// </summary>
        public bool AttachDevice(IRadioProfile radioProf)
        {
            return _deviceDetector.Value.AttachDevice(radioProf);
        }

        public bool DetachDevice(IRadioProfile radioProf)
        {
            return _deviceDetector.Value.DetachDevice(radioProf);
        }

        #endregion Discovery

        #region Devices

        /// <summary>
        /// Holds a discovered device, observes it and tells the listeners it is connected. A device
        /// with the same radio id takes the place of the one held.
        /// </summary>
        public void AddDevice(ITorlalioDevice device)
        {
            lock (_devices)
            {
                _devices.RemoveAll(held => held.DeviceInfo.RadioID == device.DeviceInfo.RadioID);
                _devices.Add(device);
            }
            device.Register(this);
            OnDeviceConnected(device.DeviceInfo);
        }

        /// <summary>
        /// Holds a device built from its info at the caller's request rather than discovered; no
        /// listener is told.
        /// </summary>
        public void AddBlindPushDevice(ITorlalioDevice device)
        {
            lock (_devices)
            {
                _devices.Add(device);
                _nonPlugPlayDevices.Add(device);
            }
            device.Register(this);
        }

        /// <summary>
        /// Drops the discovered device with the radio id and tells the listeners it is lost.
        /// </summary>
        public void RemoveDevice(string deviceID)
        {
            foreach (ITorlalioDevice device in Take(deviceID, false))
            {
                device.UnRegister(this);
                OnDeviceLost(device.DeviceInfo);
            }
        }

        /// <summary>
        /// Drops a device that was added by hand; discovered devices are left alone.
        /// </summary>
        public void RemoveNonPlugPlayDevice(string deviceID)
        {
            foreach (ITorlalioDevice device in Take(deviceID, true))
            {
                device.UnRegister(this);
            }
        }

        private List<ITorlalioDevice> Take(string deviceID, bool nonPlugPlay)
        {
            lock (_devices)
            {
                List<ITorlalioDevice> taken = _devices
                    .Where(device => device.DeviceInfo.RadioID == deviceID && _nonPlugPlayDevices.Contains(device) == nonPlugPlay)
                    .ToList();
                foreach (ITorlalioDevice device in taken)
                {
                    _devices.Remove(device);
                    _nonPlugPlayDevices.Remove(device);
                }
                return taken;
            }
        }

        /// <summary>
        /// A held device whose address changed is prepared again and announced anew.
        /// </summary>
        public void ReDetectDevice(string deviceID)
        {
            ITorlalioDevice device = GetDevice(deviceID);
            if (device != null)
            {
                device.Prefetch();
                Notify(device);
            }
        }

        /// <summary>
        /// The held device with the radio id; null when none is held.
        /// </summary>
        public ITorlalioDevice GetDevice(string deviceID)
        {
            lock (_devices)
            {
                return _devices.FirstOrDefault(device => device.DeviceInfo.RadioID == deviceID);
            }
        }

        /// <summary>
        /// The held device for the info. A device that is not held is built from the info and
        /// held as a blind-push device (ASTRO_T7_SERIES and PMR radios); other families throw.
        /// </summary>
        public ITorlalioDevice GetDevice(DeviceInfo deviceInfo)
        {
            ITorlalioDevice device = GetDevice(GetManagedRadioId(deviceInfo));
            if (device == null)
            {
                device = BlindPushDeviceFactory.CreateRadio(deviceInfo, this, _sequenceManagerFactory, _communicationPipeFactory);
            }
            return device;
        }

        /// <summary>
        /// The radio id the device is held under: its own when held, else that of the held device
        /// with the same serial number, else its own.
        /// </summary>
        public string GetManagedRadioId(DeviceInfo deviceInfo)
        {
            lock (_devices)
            {
                if (_devices.Any(device => device.DeviceInfo.RadioID == deviceInfo.RadioID) || string.IsNullOrEmpty(deviceInfo.SerialNumber))
                {
                    return deviceInfo.RadioID;
                }
                ITorlalioDevice sameSerial = _devices.FirstOrDefault(device => device.DeviceInfo.SerialNumber == deviceInfo.SerialNumber);
                return sameSerial != null ? sameSerial.DeviceInfo.RadioID : deviceInfo.RadioID;
            }
        }

        public bool ContainDevice(string radioID)
        {
            return GetDevice(radioID) != null;
        }

        /// <summary>
        /// True when a Wi-Fi device with the radio id is held.
        /// </summary>
        public bool ContainWiFiDevice(string radioID)
        {
            return GetDevice(radioID) is WiFiDevice;
        }

        /// <summary>
        /// The radio id of a held device that has the profile's address under another radio id;
        /// null when there is none.
        /// </summary>
        public string FindDeviceWithSameIpAddress(IRadioProfile radioProfile)
        {
            var profile = radioProfile as RNDISRadioProfile;
            if (profile == null || string.IsNullOrEmpty(profile.IPAddress))
            {
                return null;
            }
            lock (_devices)
            {
                ITorlalioDevice device = _devices.FirstOrDefault(held =>
                    held.DeviceInfo.ConnectionInfo != null &&
                    held.DeviceInfo.ConnectionInfo.UniqueAddress == profile.IPAddress &&
                    held.DeviceInfo.RadioID != profile.RadioIdString);
                return device != null ? device.DeviceInfo.RadioID : null;
            }
        }

        public string FindDeviceWithSameIpAddressInCache(LDTRadioProfile profile)
        {
            return FindDeviceWithSameIpAddress(profile);
        }

        /// <summary>
        /// The held devices of the families (within those discovery was started for) on the
        /// connection types (ConnectionType flags; 0 for any).
        /// </summary>
        public List<DeviceInfo> ListConnectedDevices(ProductFamily _deviceFamilySet, int _deviceConnectionType)
        {
            return DeviceInfoList.Where(info =>
                    _deviceFamilySet.HasFlag(info.Family) &&
                    (_deviceConnectionType == 0 || info.ConnectionInfo != null && ((int)info.ConnectionInfo.ConnectionType & _deviceConnectionType) != 0))
                .ToList();
        }

        /// <summary>
        /// The connected devices with the serial number.
        /// </summary>
        public List<DeviceInfo> CheckForDevice(ProductFamily _deviceFamilySet, int _deviceConnectionType, string serialNumber)
        {
            return ListConnectedDevices(_deviceFamilySet, _deviceConnectionType)
                .Where(info => info.SerialNumber == serialNumber)
                .ToList();
        }

        #endregion Devices

        /// <summary>
        /// A held device reports a change: listeners are told it is connected with its new info.
        /// </summary>
        public void Notify(object anObject)
        {
            var device = anObject as ITorlalioDevice;
            if (device == null)
            {
                return;
            }
            lock (_devices)
            {
                if (!_devices.Contains(device))
                {
                    return;
                }
            }
            OnDeviceConnected(device.DeviceInfo);
        }

        /// <summary>
        /// Stops discovery and lets go of every device.
        /// </summary>
        public void Dispose()
        {
            Stop();
            lock (_devices)
            {
                foreach (ITorlalioDevice device in _devices)
                {
                    device.UnRegister(this);
                }
                _devices.Clear();
                _nonPlugPlayDevices.Clear();
            }
        }
    }
}
