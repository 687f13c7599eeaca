using System;
using Microsoft.Win32;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.TetraUtility;

namespace Pritatro.Common.Communication.DeviceDiscovery
{
    /// <summary>
    /// Notices Tetra radios as their USB virtual COM ports come and go. A radio is a COM port
    /// interface of vendor 0CAD; its profile names the port (Path), the product ID, its location
    /// and the mode its product ID stands for. Each change is reported to the device manager and to
    /// TetraPnPMonitor, where the Tetra sequence managers learn that a radio they reset has come
    /// back, and the Tetra serial links that theirs was removed. Windows notifications drive it; on
    /// other systems a caller attaches and detaches Tetra radio profiles itself
    /// (ICommunicationManager.AttachDevice), which takes the same way.
    /// </summary>
    public class VCOMDetector : PnPDeviceDetectorBase
    {
        /// <summary>
        /// GUID_DEVINTERFACE_COMPORT.
        /// </summary>
        private static readonly Guid ComPortInterface = new Guid("86E0D1E0-8089-11D0-9CE4-08002BE10318");

        public override event DeviceEventHandler deviceAttached;
        public override event DeviceEventHandler deviceDetached;

        public VCOMDetector()
        {
            DetectorType = DeviceDetectorType.VCOMDetector;
        }

        protected override void InitDevClassGUIDList()
        {
            _radioClass = ComPortInterface;
            lstValidGuid.Add(_radioClass);
        }

        protected override void HandleDeviceAttached(OriginalPnPMsg orgPnPMsg)
        {
            DeviceEventHandler attached = deviceAttached;
            IRadioProfile profile = new TetraRadioProfile();
            if (!ExtractRadioInformation(orgPnPMsg, ref profile))
            {
                return;
            }

            lock (_currentExistDevice)
            {
                _currentExistDevice.Add(profile);
            }
            if (attached != null)
            {
                DeviceMsgEventArgs args = new DeviceMsgEventArgs { PnPAction = DevPnPAction.DeviceAttached };
                args.RadioInfoSet.Add(profile);
                attached(this, args);
            }
            TetraPnPMonitor.Instance.OnDeviceAttached(Message(profile as TetraRadioProfile));
        }

        /// <summary>
        /// A removed port is matched by its location: the instance part of the device name, or the
        /// physical location of a profile a caller detaches.
        /// </summary>
        protected override void HandleDeviceDetached(OriginalPnPMsg orgPnPMsg)
        {
            string location = orgPnPMsg.isSimulated && orgPnPMsg.radioProfile != null
                ? orgPnPMsg.radioProfile.PhysicalLocation
                : GetDevCurrentLocationFromDevName(orgPnPMsg.sDeviceName.ToUpperInvariant());
            TetraRadioProfile removed = null;
            lock (_currentExistDevice)
            {
                foreach (IRadioProfile item in _currentExistDevice)
                {
                    TetraRadioProfile profile = item as TetraRadioProfile;
                    if (profile != null && (string.Equals(profile.PhysicalLocation, location, StringComparison.OrdinalIgnoreCase)
                        || (profile.DeviceInstanceID ?? string.Empty).IndexOf(location, StringComparison.OrdinalIgnoreCase) != -1))
                    {
                        removed = profile;
                        break;
                    }
                }
                if (removed != null)
                {
                    _currentExistDevice.Remove(removed);
                }
            }
            if (removed == null)
            {
                return;
            }

            DeviceEventHandler detached = deviceDetached;
            if (detached != null)
            {
                DeviceMsgEventArgs args = new DeviceMsgEventArgs { PnPAction = DevPnPAction.DeviceDetached };
                args.RadioInfoSet.Add(removed);
                detached(this, args);
            }
            TetraPnPMonitor.Instance.OnDeviceDetached(Message(removed));
        }

        /// <summary>
        /// Reads the profile of the COM port a notification names
        /// ("\\?\USB#VID_0CAD&amp;PID_9003#5&amp;2a&amp;0&amp;1#{guid}"): its vendor and product IDs,
        /// its device instance and location, and the port name the port's registry key holds.
        /// </summary>
        protected override bool ExtractRadioInformationHelper(OriginalPnPMsg orgPnPMsg, ref IRadioProfile radioInfo)
        {
            TetraRadioProfile profile = radioInfo as TetraRadioProfile;
            string name = (orgPnPMsg.sDeviceName ?? string.Empty).ToUpperInvariant();
            int vid = name.IndexOf("VID_", StringComparison.Ordinal);
            int pid = name.IndexOf("PID_", StringComparison.Ordinal);
            string[] parts = name.TrimStart('\\', '?').Split('#');
            if (profile == null || vid < 0 || pid < 0 || parts.Length < 3 || !name.Contains(_radioClass.ToString().ToUpperInvariant()))
            {
                return false;
            }

            profile.VID = name.Substring(vid + 4, 4);
            profile.PID = name.Substring(pid + 4, 4);
            if (profile.VID != "0CAD")
            {
                return false;
            }

            profile.DeviceName = orgPnPMsg.sDeviceName;
            profile.DeviceInstanceID = parts[0] + "\\" + parts[1] + "\\" + parts[2];
            profile.PhysicalLocation = GetPhysicalLocationFromDeviceInstance(profile.DeviceInstanceID);
            profile.UniqueLocation = profile.PhysicalLocation;
            profile.TetraRadioType = TetraRadioType.GeneralTetraRadio;
            profile.DeviceMode = DeviceMode.DEVICE_MODE_CPS;
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\" + profile.DeviceInstanceID + @"\Device Parameters"))
                {
                    profile.Path = key == null ? null : key.GetValue("PortName") as string;
                }
            }
            catch (Exception e)
            {
                TraceLogger.Instance.WriteError("VCOMDetector: the port name of {0} cannot be read: {1}", profile.DeviceInstanceID, e.Message);
            }
            return !string.IsNullOrEmpty(profile.Path);
        }

        /// <summary>
        /// Only Tetra radio profiles are taken from a caller.
        /// </summary>
        public override bool DeviceChanged(OriginalPnPMsg pnpMsg)
        {
            if (pnpMsg.isSimulated && !(pnpMsg.radioProfile is TetraRadioProfile))
            {
                return false;
            }
            return base.DeviceChanged(pnpMsg);
        }

        private static TetraPnPMsgEventArgs Message(TetraRadioProfile profile)
        {
            TetraPnPMsgEventArgs args = new TetraPnPMsgEventArgs();
            args.MsgList.Add(new TetraPnPMsg
            {
                PortNumber = profile.Path,
                PhysicalLocation = profile.PhysicalLocation,
                RadioId = profile.RadioIdString,
                DevMode = profile.DeviceMode,
                RadioType = profile.TetraRadioType
            });
            return args;
        }
    }
}
