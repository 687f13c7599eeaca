using System;

namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// The process-wide watcher of Tetra radio plug-and-play changes: the Tetra serial links listen
    /// to it to close their port when its radio is detached, and the sequence managers to learn
    /// that a radio they reset has come back, and in which mode. The virtual COM detector reports
    /// each change here; it keeps the radios waiting for a switch to mass-storage mode.
    /// </summary>
    public sealed class TetraPnPMonitor
    {
        public static TetraPnPMonitor Instance { get; } = new TetraPnPMonitor();

        private TetraPnPMonitor()
        {
        }

        /// <summary>
        /// Raised with the radios whose devices were removed.
        /// </summary>
        public event EventHandler<TetraPnPMsgEventArgs> DeviceDetached;

        /// <summary>
        /// Raised with the radios whose devices arrived.
        /// </summary>
        public event EventHandler<TetraPnPMsgEventArgs> DeviceAttached;

        /// <summary>
        /// The radios that were told to switch to mass-storage mode, by TEI.
        /// </summary>
        public MassStorageSwitchInfo MsSwitchInfo { get; } = new MassStorageSwitchInfo();

        /// <summary>
        /// Tells the listeners that the radios in e arrived.
        /// </summary>
        public void OnDeviceAttached(TetraPnPMsgEventArgs e)
        {
            DeviceAttached?.Invoke(this, e);
        }

        /// <summary>
        /// Tells the listeners that the radios in e were removed.
        /// </summary>
        public void OnDeviceDetached(TetraPnPMsgEventArgs e)
        {
            DeviceDetached?.Invoke(this, e);
        }
    }
}
