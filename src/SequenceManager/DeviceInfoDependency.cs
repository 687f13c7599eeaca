using System;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// DeviceInfoDependency
    /// </summary>
    internal class DeviceInfoDependency
    {
        /// <summary>
        /// Initializes a new instance of the DeviceInfoDependency class
        /// </summary>
        /// <param name="codeplugVersion">Codeplug version</param>
        /// <param name="deviceType">Device type</param>
        public DeviceInfoDependency(string codeplugVersion, DeviceType deviceType)
        {
            this.CodeplugVersion = codeplugVersion;
            this.Model = deviceType;
        }

        /// <summary>
        /// Gets or sets codeplug version
        /// </summary>
        private string CodeplugVersion { get; set; }

        /// <summary>
        /// Gets or sets device type
        /// </summary>
        private DeviceType Model { get; set; }

        /// <summary>
        /// Check if two device info dependency matches
        /// </summary>
        /// <param name="other">DeviceInfoDependency instance</param>
        /// <returns>TRUE if matches</returns>
        public bool Match(DeviceInfoDependency other)
        {
            // A null dependency never matches.
            if (other == null)
            {
                return false;
            }

            // matches current has more limitation
            if ((other.Model & this.Model) != this.Model)
            {
                return false;
            }

            // for empty to match any
            if (!string.IsNullOrEmpty(this.CodeplugVersion) &&
                !string.IsNullOrEmpty(other.CodeplugVersion) &&
                string.Compare(this.CodeplugVersion, other.CodeplugVersion, StringComparison.Ordinal) < 0)
            {
                return false;
            }

            return true;
        }
    }
}
