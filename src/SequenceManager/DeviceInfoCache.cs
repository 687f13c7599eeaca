namespace Pritatro.Common.Communication.SequenceManager
{
    using Communication.CommonUtil;

    /// <summary>
    /// Class DeviceInfoCache encapsulates information retrieved only once per unit/session.
    /// </summary>
    internal class DeviceInfoCache
    {
        /// <summary>
        /// Gets or sets the Device info which is required in the next update cycle.
        /// </summary>
        public PCRDeviceInfo DeviceInfo { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has low battery.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has low battery; otherwise, <c>false</c>.
        /// </value>
        public bool IsLowBattery { get; set; }
    }
}
