namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Implementation of XCMP WiFi Connectivity Test.
    /// Adds the additional, WiFi connection test specific, fields to the request message.
    /// </summary>
    public class XcmpWiFiConnectivityTest : XcmpConnectivityTest
    {
        /// <summary>
        /// CTor
        /// </summary>
        /// <param name="data"></param>
        public XcmpWiFiConnectivityTest(byte[] data)
            : base(global::Pritatro.Common.Communication.ConnectFunction.WiFiConnectivityTest, (ushort)data.Length, data)
        {
        }
    }
}
