using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationManager;
using Pritatro.Common.Communication.CommunicationManager.Creators.CommunicationPipe.ASTRO;
using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.CustomException;

namespace Pritatro.Common.Communication.Service
{
    /// <summary>
    /// The discovery service: fronts the communication manager for a client of the communication
    /// service. It lists and checks the connected devices, keeps each client connection's presence
    /// registrations and reports the presence of those devices, hands the pre-shared keys to the
    /// detectors, detaches and removes devices and lists the virtual ones. What it asks of a radio
    /// runs as an operation on the operation queue, in a session on the device.
    /// </summary>
    public class DeviceServiceManager : IDeviceDiscovery
    {
        /// <summary>
        /// Index of a multi-codeplug radio's primary codeplug.
        /// </summary>
        private const int PrimaryCodeplugIndex = 0;

        private readonly CommunicationManagerClass _communicationManager;
        private readonly TorlalioDeviceDetector _deviceDetector;
        private readonly Dictionary<string, PresenceRegistration> _presence = new Dictionary<string, PresenceRegistration>();

        /// <summary>
        /// The devices one connection registered for, and its callback channel when the service is
        /// hosted with one.
        /// </summary>
        private class PresenceRegistration
        {
            public readonly HashSet<string> DeviceIDs = new HashSet<string>();

            public IDiscoveryServiceEvent Callback;
        }

        public DeviceServiceManager(CommunicationManagerClass communicationManager, TorlalioDeviceDetector deviceDetector)
        {
            _communicationManager = communicationManager;
            _deviceDetector = deviceDetector;
            _communicationManager.DeviceConnectedEventHandler += OnDeviceConnected;
            _communicationManager.DeviceLostEventHandler += OnDeviceLost;
        }

        #region Devices

        /// <summary>
        /// The connected devices of the families discovery runs for, on the connection types
        /// (ConnectionType flags; 0 for any).
        /// </summary>
        public List<DeviceInfo> ListConnectedDevices(int deviceConnectionType)
        {
            return _communicationManager.ListConnectedDevices(_communicationManager.DeviceFamilySet, deviceConnectionType);
        }

        /// <summary>
        /// The connected devices with the serial number.
        /// </summary>
        public List<DeviceInfo> CheckForDevice(int deviceConnectionType, string identifier)
        {
            return _communicationManager.CheckForDevice(_communicationManager.DeviceFamilySet, deviceConnectionType, identifier);
        }

        /// <summary>
        /// Has the detector of the device with the serial number detach it, as on unplugging; a
        /// device no detector holds is dropped from the manager. Either way it is reported lost.
        /// </summary>
        public void DetachDevice(string serialnumber)
        {
            DeviceInfo info = _communicationManager.DeviceInfoList.FirstOrDefault(device => device.SerialNumber == serialnumber);
            if (info == null)
            {
                throw new CommonException(CommonErrorCode.RadioNotFoundInCache, "No device with serial number " + serialnumber);
            }
            var device = _communicationManager.GetDevice(info.RadioID) as TorlalioDevice;
            if (device == null || device.RadioProfile == null || !_communicationManager.DetachDevice(device.RadioProfile))
            {
                _communicationManager.RemoveDevice(info.RadioID);
            }
        }

        /// <summary>
        /// Drops the device with the radio id, discovered or added by hand. A PBB unit is also
        /// forgotten by the UDP device manager, so its next announcement attaches it again.
        /// </summary>
        public void RemoveDevice(string radioId)
        {
            ITorlalioDevice device = _communicationManager.GetDevice(radioId);
            if (device == null)
            {
                throw new CommonException(CommonErrorCode.RadioNotFoundInCache, "No device with radio id " + radioId);
            }
            var pbbDevice = device as PBBDevice;
            if (pbbDevice != null)
            {
                pbbDevice.RemoveFromCacheCollection();
            }
            _communicationManager.RemoveDevice(radioId);
            _communicationManager.RemoveNonPlugPlayDevice(radioId);
        }

        public void DetectWiFiDevices()
        {
            _communicationManager.DetectWiFiDevices();
        }

        /// <summary>
        /// The virtual (simulator) devices attached now.
        /// </summary>
        public List<DeviceInfo> ListVirtualDevices()
        {
            return _deviceDetector.ScanVirtualDevices();
        }

        /// <summary>
        /// Replaces the pre-shared keys the detectors look announced password identifiers up in:
        /// those of the UDP (PBB) detector and of the LTE detectors.
        /// </summary>
        public void UpdatePassword(List<AuthenticationInfo> passwords)
        {
            UDPDeviceManager.Instance.Passwords = new List<AuthenticationInfo>(passwords);
            DNSSDDetector.Instance().UpdatePasswords(passwords);
        }

        #endregion Devices

        #region Presence

        /// <summary>
        /// Adds the device ids to those the connection is told about. Hosted with a callback
        /// channel, the connection is also called back as each of them connects and is lost.
        /// </summary>
        public void RegisterForPresence(List<string> deviceIDs, PNConnectionInfo connInfo)
        {
            lock (_presence)
            {
                PresenceRegistration registration;
                if (!_presence.TryGetValue(Key(connInfo), out registration))
                {
                    registration = new PresenceRegistration();
                    _presence[Key(connInfo)] = registration;
                }
                registration.DeviceIDs.UnionWith(deviceIDs);
                if (OperationContext.Current != null)
                {
                    registration.Callback = OperationContext.Current.GetCallbackChannel<IDiscoveryServiceEvent>();
                }
            }
        }

        /// <summary>
        /// Removes the device ids; a connection left with none is forgotten.
        /// </summary>
        public void DeregisterForPresence(List<string> deviceIDs, PNConnectionInfo connInfo)
        {
            lock (_presence)
            {
                PresenceRegistration registration;
                if (_presence.TryGetValue(Key(connInfo), out registration))
                {
                    registration.DeviceIDs.ExceptWith(deviceIDs);
                    if (registration.DeviceIDs.Count == 0)
                    {
                        _presence.Remove(Key(connInfo));
                    }
                }
            }
        }

        /// <summary>
        /// Which of the devices the connection registered for are connected now and which are not.
        /// </summary>
        public PresenceNotification RetrievePresenceInfo(PNConnectionInfo connInfo)
        {
            var notification = new PresenceNotification();
            lock (_presence)
            {
                PresenceRegistration registration;
                if (_presence.TryGetValue(Key(connInfo), out registration))
                {
                    foreach (string deviceID in registration.DeviceIDs)
                    {
                        (_communicationManager.ContainDevice(deviceID) ? notification.PresentDevices : notification.AbsentDevices).Add(deviceID);
                    }
                }
            }
            return notification;
        }

        /// <summary>
        /// Ends presence notification for every connection.
        /// </summary>
        public void ClosePN()
        {
            lock (_presence)
            {
                _presence.Clear();
            }
        }

        private static string Key(PNConnectionInfo connInfo)
        {
            return connInfo.Address + ":" + connInfo.Port;
        }

        private void OnDeviceConnected(object sender, DeviceEventArgs e)
        {
            CallBack(e, (callback, args) => callback.OnDeviceConnected(args));
        }

        private void OnDeviceLost(object sender, DeviceEventArgs e)
        {
            CallBack(e, (callback, args) => callback.OnDeviceLost(args));
        }

        /// <summary>
        /// Calls back each connection registered for the device; a connection whose channel fails
        /// is no longer called back.
        /// </summary>
        private void CallBack(DeviceEventArgs e, Action<IDiscoveryServiceEvent, DeviceEventArgs> call)
        {
            List<PresenceRegistration> registrations;
            lock (_presence)
            {
                registrations = _presence.Values.Where(registration => registration.Callback != null && registration.DeviceIDs.Contains(e.DeviceInfo.RadioID)).ToList();
            }
            foreach (PresenceRegistration registration in registrations)
            {
                try
                {
                    call(registration.Callback, e);
                }
                catch (Exception ex)
                {
                    TraceLogger.Instance.WriteError("DeviceServiceManager - presence callback failed: {0}", ex.Message);
                    registration.Callback = null;
                }
            }
        }

        #endregion Presence

        #region Operations on a radio

        /// <summary>
        /// Routes an AMP radio's USB to its application processor (AP).
        /// </summary>
        public void ChangeDeviceProcessorToAp(DeviceInfo device)
        {
            RunInSession(device, "ChangeDeviceProcessorToAp", sequenceManager =>
            {
                Capability<IAmpProcessorSwitch>(sequenceManager).SwitchDeviceToAp();
                return true;
            });
        }

        /// <summary>
        /// True for an AMP radio whose info was read from its baseband processor (BP).
        /// </summary>
        public bool IsRadioInBpMode(DeviceInfo device)
        {
            var ampInfo = device as AmpDeviceInfo;
            if (ampInfo == null)
            {
                ITorlalioDevice held = _communicationManager.GetDevice(_communicationManager.GetManagedRadioId(device));
                ampInfo = held == null ? null : (held.ExtendedDeviceInfo ?? held.DeviceInfo) as AmpDeviceInfo;
            }
            return ampInfo != null && ampInfo.ProcessorType == ProcessorType.Bp;
        }

        /// <summary>
        /// Moves an AMP radio in BP mode to its AP; a radio not in BP mode is left as it is.
        /// </summary>
        public void ChangeFromBpToAp(DeviceInfo deviceInfo)
        {
            if (IsRadioInBpMode(deviceInfo))
            {
                ChangeDeviceProcessorToAp(deviceInfo);
            }
        }

        /// <summary>
        /// The identity of the device's pre-shared key: the one its connection holds, else the
        /// radios' default identity.
        /// </summary>
        public string GetPskId(DeviceInfo device)
        {
            AuthenticationInfo authInfo = device != null && device.ConnectionInfo != null ? device.ConnectionInfo.AuthInfo : null;
            return authInfo != null && !string.IsNullOrEmpty(authInfo.PreSharedKey_ID) ? authInfo.PreSharedKey_ID : TlsPskConstants.Apx.DefaultPskId;
        }

        /// <summary>
        /// Gives the device's connection the pre-shared key under the device's key identity and
        /// opens a session with it; false when the radio does not accept it.
        /// </summary>
        public bool EstablishSecureConnection(DeviceInfo device, string psk)
        {
            return RunOperation(device, "EstablishSecureConnection", held =>
            {
                held.DeviceInfo.ConnectionInfo.AuthInfo = new AuthenticationInfo
                {
                    AuthType = AuthenticationType.PreSharedKey,
                    PreSharedKey_ID = GetPskId(held.DeviceInfo),
                    PreSharedKey_Material = psk
                };
                try
                {
                    held.OpenSession(RadioOperation.Read, null);
                }
                catch (CommonException e)
                {
                    TraceLogger.Instance.WriteError("DeviceServiceManager - secure connection refused: {0}", e.Message);
                    return false;
                }
                held.CloseSession(false);
                return true;
            });
        }

        /// <summary>
        /// Makes the primary codeplug of a multi-codeplug radio the active one; false when it is
        /// already active or the radio does not switch.
        /// </summary>
        public bool SwitchToPrimaryCodeplugIfNeeded(DeviceInfo deviceInfo)
        {
            return RunInSession(deviceInfo, "SwitchToPrimaryCodeplugIfNeeded", sequenceManager =>
            {
                var multiCodeplug = Capability<IMultiCodeplugSequences>(sequenceManager);
                return !multiCodeplug.ValidateCodeplugIndex(PrimaryCodeplugIndex) && multiCodeplug.SwitchCodeplug(PrimaryCodeplugIndex);
            });
        }

        /// <summary>
        /// True when the codeplug with the index is the radio's active one.
        /// </summary>
        public bool ValidateCodeplugIndex(DeviceInfo deviceInfo, int codeplugIndex)
        {
            return RunInSession(deviceInfo, "ValidateCodeplugIndex",
                sequenceManager => Capability<IMultiCodeplugSequences>(sequenceManager).ValidateCodeplugIndex(codeplugIndex));
        }

        /// <summary>
        /// Runs the job in a session opened on the device for the operation.
        /// </summary>
        private T RunInSession<T>(DeviceInfo deviceInfo, string name, Func<ISequenceManager, T> job)
        {
            return RunOperation(deviceInfo, name, device =>
            {
                device.OpenSession(RadioOperation.Read, null);
                try
                {
                    return job(((TorlalioDevice)device).SequenceManager);
                }
                finally
                {
                    device.CloseSession(false);
                }
            });
        }

        /// <summary>
        /// Queues the job on the device as an operation and waits for its result; an error of the
        /// job is thrown here as a CommonException.
        /// </summary>
        private T RunOperation<T>(DeviceInfo deviceInfo, string name, Func<ITorlalioDevice, T> job)
        {
            var operation = new OperationAsyncResult(name + "_" + Guid.NewGuid(), null, null);
            operation.Operation += (sender, e) => operation.Output = job(_communicationManager.GetDevice(deviceInfo));
            OperationController.Instance().AddPendingOperation(operation);
            return (T)OperationController.GetOperationResult(operation);
        }

        private static T Capability<T>(ISequenceManager sequenceManager) where T : class
        {
            var capability = sequenceManager as T;
            if (capability == null)
            {
                throw new CommonException(CommonErrorCode.UnsupportedOperation,
                    string.Format("{0} does not support {1}.", sequenceManager.GetType().Name, typeof(T).Name));
            }
            return capability;
        }

        #endregion Operations on a radio

        /// <summary>
        /// Ends presence notification and stops listening to the manager.
        /// </summary>
        public void Dispose()
        {
            _communicationManager.DeviceConnectedEventHandler -= OnDeviceConnected;
            _communicationManager.DeviceLostEventHandler -= OnDeviceLost;
            ClosePN();
        }
    }
}
