using System.Collections.Generic;
using System.Linq;
using Pritatro.Common.Communication;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;

namespace Common.Communication.Simulator
{
    /// <summary>
    /// Detector of the simulator's virtual radios. A virtual radio has no hardware that announces
    /// it: it is attached and detached in software by its profile (PID VIRTUAL_DEVICE_PID), and
    /// the detector reports it as the other detectors report theirs.
    /// </summary>
    public class VirtualDeviceDetector : IDeviceDetector
    {
        public static readonly string VIRTUAL_DEVICE_PID = "_Virtual_Device";

        private readonly List<IRadioProfile> _devices = new List<IRadioProfile>();

        /// <summary>
        /// The one detector of the process.
        /// </summary>
        public static VirtualDeviceDetector Instance()
        {
            return SingletonBase<VirtualDeviceDetector>.Instance();
        }

        public DeviceDetectorType DetectorType
        {
            get { return DeviceDetectorType.VirtualDeviceDetector; }
        }

        public event DeviceEventHandler deviceAttached;

        public event DeviceEventHandler deviceDetached;

        /// <summary>
        /// Nothing is listened to: virtual radios come only through DeviceChanged.
        /// </summary>
        public bool Start()
        {
            return true;
        }

        public void Stop()
        {
        }

        /// <summary>
        /// Takes the attach or detach of a virtual radio's profile and reports it; messages for
        /// other profiles are left to the other detectors (false).
        /// </summary>
        public bool DeviceChanged(OriginalPnPMsg pnpMsg)
        {
            IRadioProfile profile = pnpMsg.radioProfile;
            if (profile == null || profile.PID != VIRTUAL_DEVICE_PID)
            {
                return false;
            }

            DeviceEventHandler handler;
            lock (_devices)
            {
                if (pnpMsg.m_DeviceAction == DevPnPAction.DeviceAttached)
                {
                    _devices.RemoveAll(device => device.RadioIdString == profile.RadioIdString);
                    _devices.Add(profile);
                    handler = deviceAttached;
                }
                else if (pnpMsg.m_DeviceAction == DevPnPAction.DeviceDetached)
                {
                    if (_devices.RemoveAll(device => device.RadioIdString == profile.RadioIdString) == 0)
                    {
                        return true;
                    }
                    handler = deviceDetached;
                }
                else
                {
                    return false;
                }
            }

            var args = new DeviceMsgEventArgs { PnPAction = pnpMsg.m_DeviceAction };
            args.RadioInfoSet.Add(profile);
            if (handler != null)
            {
                handler(this, args);
            }
            return true;
        }

        /// <summary>
        /// The info of the virtual radios attached now, as their devices carry it.
        /// </summary>
        public List<DeviceInfo> ScanVirtualDevices()
        {
            lock (_devices)
            {
                return _devices.Select(CreateDeviceInfo).ToList();
            }
        }

        /// <summary>
        /// The info of a virtual radio: known by its profile's radio id, at the profile's location.
        /// </summary>
        public static DeviceInfo CreateDeviceInfo(IRadioProfile profile)
        {
            return new DeviceInfo
            {
                RadioID = profile.RadioIdString,
                ConnectionInfo = new ConnectionInfo { Location = profile.PhysicalLocation, DeviceInstance = profile.UniqueLocation }
            };
        }
    }
}
