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
    }
}
