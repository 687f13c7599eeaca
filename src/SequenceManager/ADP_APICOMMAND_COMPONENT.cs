namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// Component session actions sent for a radio component.
    /// </summary>
    public enum ADP_APICOMMAND_COMPONENT : ushort
    {
        /// <summary>
        /// Ends the Wi-Fi OTAP component's session (the component session's reset action).
        /// </summary>
        ADP_APICOMMAND_COMPONENT_WIFI_OTAP = 0x0001
    }
}
