using System.Linq;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.Communication.Pba;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P011_Pcr
{
    /// <summary>
    /// The Wi-Fi and OTAP jobs of a PCR radio from the start: the radio attached by the profile
    /// DNS-SD discovery reports for it, its Wi-Fi device and sessions, the Wi-Fi sequence manager
    /// with the OTAP differential helper, XCMP in UDP datagrams on the radio's FxP port, and the
    /// radio stand-in, which makes and takes the codeplug component files.
    /// </summary>
    public class PcrWiFiJobTests
    {
        private static PcrStart WiFi(params string[] settings)
        {
            return new PcrStart(WorkMode.PermanentMode, new[] { "fxpPort=" + Constants.RadioFxpPort, "kernelVersion=K01.00.00" }.Concat(settings).ToArray());
        }

        /// <summary>
        /// The radio as DNS-SD discovery reports a MOTOTRBO radio on Wi-Fi.
        /// </summary>
        private static ITorlalioDevice Attach(PcrStart pcr)
        {
            var profile = new LDTRadioProfile
            {
                PID = DNSSDDetector.PCR_WIFI_PID,
                RadioType = RadioType.BLUETOOTH,
                ProductFamily = ProductFamily.MOTOTRBO_ION,
                ConnectMode = LDTConnectMode.WIFI,
                RadioSerialNumber = "867TSA0001",
                IPAddress = "127.0.0.1",
                PortName = "8002",
                DeviceInstanceID = DNSSDDetector.PCR_WIFI_PID + "_867TSA0001",
                IMEI = DNSSDDetector.PCR_WIFI_PID + "_867TSA0001"
            };
            pcr.Manager.AttachDevice(profile);
            return pcr.Manager.GetDevice(profile.RadioIdString);
        }

        private static T InSession<T>(ITorlalioDevice device, RadioOperation operation, System.Func<T> job)
        {
            device.OpenSession(operation, null);
            try
            {
                return job();
            }
            finally
            {
                device.CloseSession(false);
            }
        }

        [Fact]
        public void TheCodeplugIsReadOverWiFi()
        {
            using (var pcr = WiFi())
            {
                ITorlalioDevice device = Attach(pcr);
                PbaObject read = InSession(device, RadioOperation.Read, () => device.ReadDevice(new PbaObject()));
                IshItemCollection codeplug = read.GetCodeplugInIshItemCollection();
                Assert.NotEmpty(codeplug.Headers);
            }
        }
    }
}
