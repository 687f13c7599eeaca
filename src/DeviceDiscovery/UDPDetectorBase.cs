using System.Threading;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.DeviceDiscovery
{
    /// <summary>
    /// Base of the detectors that listen for UDP announcements: runs the listening loop of the
    /// derived class on its own thread and raises the attach and detach events.
    /// </summary>
    public abstract class UDPDetectorBase : IDeviceDetector
    {
        protected DeviceDetectorType _detectorType;
        protected volatile bool _isStopping;
        private Thread _receiveThread;

        public DeviceDetectorType DetectorType
        {
            get { return _detectorType; }
        }

        public event DeviceEventHandler deviceAttached;

        public event DeviceEventHandler deviceDetached;

        /// <summary>
        /// Receives announcements until _isStopping is set.
        /// </summary>
        protected abstract void BackgroundThread();

        public virtual bool Start()
        {
            _isStopping = false;
            _receiveThread = new Thread(BackgroundThread) { IsBackground = true };
            _receiveThread.Start();
            return true;
        }

        /// <summary>
        /// Only sets the flag; the loop ends after its current receive.
        /// </summary>
        public virtual void Stop()
        {
            _isStopping = true;
        }

        /// <summary>
        /// Takes a simulated attach or detach of a UDP profile; other messages are not for this
        /// detector.
        /// </summary>
        public virtual bool DeviceChanged(OriginalPnPMsg pnpMsg)
        {
            UDPRadioProfile profile = pnpMsg.radioProfile as UDPRadioProfile;
            if (profile == null)
            {
                return false;
            }

            if (pnpMsg.m_DeviceAction == DevPnPAction.DeviceAttached)
            {
                profile.HostDetector = this;
                if (UDPDeviceManager.Instance.AddProfile(profile))
                {
                    OnDeviceAdd(profile);
                }
                return true;
            }
            if (pnpMsg.m_DeviceAction == DevPnPAction.DeviceDetached)
            {
                UDPDeviceManager.Instance.DetachDevice(profile);
                return true;
            }
            return false;
        }

        protected void OnDeviceAdd(UDPRadioProfile profile)
        {
            TraceLogger.Instance.WriteVerbose("UDP: New device with IPAddress: <{0}> Added", profile.IPAddress);
            Raise(deviceAttached, DevPnPAction.DeviceAttached, profile);
        }

        internal void OnDeviceRemove(UDPRadioProfile profile)
        {
            TraceLogger.Instance.WriteVerbose("UDP: Device with IPAddress: <{0}> Removed", profile.IPAddress);
            Raise(deviceDetached, DevPnPAction.DeviceDetached, profile);
        }

        private void Raise(DeviceEventHandler handler, DevPnPAction action, UDPRadioProfile profile)
        {
            if (handler != null)
            {
                DeviceMsgEventArgs e = new DeviceMsgEventArgs { PnPAction = action };
                e.RadioInfoSet.Add(profile);
                handler(this, e);
            }
        }
    }
}
