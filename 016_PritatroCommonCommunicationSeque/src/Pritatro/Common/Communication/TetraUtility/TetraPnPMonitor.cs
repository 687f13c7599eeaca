using System;

namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// The process-wide watcher of Tetra radio plug-and-play changes: the Tetra serial links listen
    /// to it to close their port when its radio is detached.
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
    }
}
