using System.Text.RegularExpressions;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// device type are mapped to this class
    /// </summary>
    internal class ModelType
    {
        /// <summary>
        /// Gets or sets device type
        /// </summary>
        public DeviceType DeviceType
        {
            // This pairs a device type with the pattern used to recognise its model numbers.
            get; set;
        }

        /// <summary>
        /// Gets or sets model number match regex
        /// </summary>
        public Regex Regex
        {
            get; set;
        }
    }
}
