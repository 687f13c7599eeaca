using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.DeviceDiscovery
{
    /// <summary>
    /// Base of the detectors fed by Windows plug-and-play notifications: a hidden window
    /// (PnPMsgWnd) registered for the device interface classes in lstValidGuid turns each arrival
    /// or removal into an OriginalPnPMsg for the derived detector.
    /// </summary>
    public abstract class PnPDeviceDetectorBase : IDeviceDetector
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DBT_DEVTYP_DEVICEINTERFACE = 5;

        protected Guid _radioClass;
        protected Guid _devClass;
        protected readonly List<Guid> lstValidGuid = new List<Guid>();
        protected readonly List<IRadioProfile> _currentExistDevice = new List<IRadioProfile>();
        private readonly List<IntPtr> _notifyHandles = new List<IntPtr>();
        private PnPMsgWnd _msgWnd;

        public DeviceDetectorType DetectorType { get; protected set; }

        public abstract event DeviceEventHandler deviceAttached;

        public abstract event DeviceEventHandler deviceDetached;

        /// <summary>
        /// Fills lstValidGuid with the device interface classes to watch.
        /// </summary>
        protected abstract void InitDevClassGUIDList();

        protected abstract void HandleDeviceAttached(OriginalPnPMsg orgPnPMsg);

        protected abstract void HandleDeviceDetached(OriginalPnPMsg orgPnPMsg);

        /// <summary>
        /// Reads the profile of the device a system notification names.
        /// </summary>
        protected abstract bool ExtractRadioInformationHelper(OriginalPnPMsg orgPnPMsg, ref IRadioProfile radioInfo);

        /// <summary>
        /// Runs the message window on a thread of its own. Device notifications come from Windows
        /// only; on other systems the detector starts with nothing to listen to.
        /// </summary>
        public virtual bool Start()
        {
            lstValidGuid.Clear();
            InitDevClassGUIDList();
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                TraceLogger.Instance.WriteVerbose("{0}: plug-and-play notifications are Windows only", DetectorType);
                return true;
            }

            ManualResetEvent created = new ManualResetEvent(false);
            Thread thread = new Thread(() => RunMessageWindow(created)) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            created.WaitOne();
            return _msgWnd != null;
        }

        private void RunMessageWindow(ManualResetEvent created)
        {
            PnPMsgWnd wnd = null;
            try
            {
                wnd = new PnPMsgWnd(this);
                foreach (Guid guid in lstValidGuid)
                {
                    IntPtr handle = NativeAPISet.WrapperRegisterDeviceNotification(wnd.Handle, guid);
                    if (handle != IntPtr.Zero)
                    {
                        _notifyHandles.Add(handle);
                    }
                }
                _msgWnd = wnd;
            }
            catch (Exception e)
            {
                TraceLogger.Instance.WriteError("{0}: message window failed: {1}", DetectorType, e.Message);
            }
            created.Set();
            if (_msgWnd == wnd && wnd != null)
            {
                Application.Run(wnd);
            }
        }

        public virtual void Stop()
        {
            foreach (IntPtr handle in _notifyHandles)
            {
                NativeAPISet.WrapperUnregisterDeviceNotification(handle);
            }
            _notifyHandles.Clear();
            if (_msgWnd != null)
            {
                _msgWnd.BeginInvoke(new MethodInvoker(_msgWnd.Close));
                _msgWnd = null;
            }
        }

        /// <summary>
        /// Hands an attach or detach to the derived detector; returns false for any other action,
        /// for a simulated message of a UDP unit (the UDP detectors hold those) and for a simulated
        /// detach of a profile this detector does not hold.
        /// </summary>
        public virtual bool DeviceChanged(OriginalPnPMsg pnpMsg)
        {
            if (pnpMsg.isSimulated && pnpMsg.radioProfile is UDPRadioProfile)
            {
                return false;
            }
            if (pnpMsg.m_DeviceAction == DevPnPAction.DeviceAttached)
            {
                HandleDeviceAttached(pnpMsg);
                return true;
            }
            if (pnpMsg.m_DeviceAction == DevPnPAction.DeviceDetached && (!pnpMsg.isSimulated || _currentExistDevice.Contains(pnpMsg.radioProfile)))
            {
                if (pnpMsg.isSimulated && string.IsNullOrEmpty(pnpMsg.sDeviceName))
                {
                    // The derived detector finds a removed device by its name; a held profile is named
                    // by its device instance ID, so no other device matches.
                    pnpMsg.sDeviceName = (pnpMsg.radioProfile as RNDISRadioProfile)?.DeviceInstanceID ?? string.Empty;
                }
                HandleDeviceDetached(pnpMsg);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A simulated message brings its profile along; for a system notification the derived
        /// detector reads the profile of the named device.
        /// </summary>
        protected bool ExtractRadioInformation(OriginalPnPMsg orgPnPMsg, ref IRadioProfile radioInfo)
        {
            if (orgPnPMsg.isSimulated && orgPnPMsg.radioProfile != null)
            {
                radioInfo = orgPnPMsg.radioProfile;
                return true;
            }
            return ExtractRadioInformationHelper(orgPnPMsg, ref radioInfo);
        }

        /// <summary>
        /// The instance part of a device interface name: "\\?\USB#VID_0CAD&amp;PID_1234#5&amp;2a&amp;0&amp;1#{guid}"
        /// gives "5&amp;2a&amp;0&amp;1", which ends the device instance ID of the same device.
        /// </summary>
        protected string GetDevCurrentLocationFromDevName(string devName)
        {
            string[] parts = devName.Split('#');
            return parts.Length > 2 ? parts[2] : devName;
        }

        /// <summary>
        /// The last part of a device instance ID ("USB\VID_0CAD&amp;PID_1234\5&amp;2A&amp;0&amp;1" gives
        /// "5&amp;2A&amp;0&amp;1"), which tells apart devices of the same kind.
        /// </summary>
        protected string GetPhysicalLocationFromDeviceInstance(string deviceInstance)
        {
            return deviceInstance.Substring(deviceInstance.LastIndexOf('\\') + 1);
        }

        /// <summary>
        /// Called by the message window for every message; a device interface arrival or removal
        /// of a watched class becomes an OriginalPnPMsg.
        /// </summary>
        internal void WndProc(ref System.Windows.Forms.Message m)
        {
            if (m.Msg != WM_DEVICECHANGE || m.LParam == IntPtr.Zero)
            {
                return;
            }
            long wParam = m.WParam.ToInt64();
            if ((wParam != DBT_DEVICEARRIVAL && wParam != DBT_DEVICEREMOVECOMPLETE)
                || Marshal.ReadInt32(m.LParam, 4) != DBT_DEVTYP_DEVICEINTERFACE)
            {
                return;
            }

            Guid interfaceClass = (Guid)Marshal.PtrToStructure(m.LParam + 12, typeof(Guid));
            if (!lstValidGuid.Contains(interfaceClass))
            {
                return;
            }

            OriginalPnPMsg msg = new OriginalPnPMsg
            {
                m_DeviceAction = wParam == DBT_DEVICEARRIVAL ? DevPnPAction.DeviceAttached : DevPnPAction.DeviceDetached,
                sDeviceName = Marshal.PtrToStringUni(m.LParam + 28),
                isSimulated = false
            };
            try
            {
                DeviceChanged(msg);
            }
            catch (Exception e)
            {
                TraceLogger.Instance.WriteError("{0}: device change failed: {1}", DetectorType, e.Message);
            }
        }
    }
}
