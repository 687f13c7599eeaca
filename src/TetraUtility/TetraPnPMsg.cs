using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// One radio in a plug-and-play change.
    /// </summary>
    public class TetraPnPMsg
    {
        /// <summary>
        /// The serial port of the radio, for example COM5.
        /// </summary>
        public string PortNumber { get; set; }

        /// <summary>
        /// Where the radio is plugged in (its profile's PhysicalLocation).
        /// </summary>
        public string PhysicalLocation { get; set; }

        /// <summary>
        /// The radio's ID as its profile gives it (RadioIdString).
        /// </summary>
        public string RadioId { get; set; }

        /// <summary>
        /// The mode the radio came up in.
        /// </summary>
        public DeviceMode DevMode { get; set; }

        public TetraRadioType RadioType { get; set; }
    }
}
