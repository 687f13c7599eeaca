namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Component session actions of the Astro Wi-Fi link.
    /// </summary>
    public enum SessionAction : byte
    {
        /// <summary>
        /// The archive session a radio without differential write opens (OTAP session 7).
        /// </summary>
        OpenSession = 7,
    }
}
