/*
 * Runs the same codeplug write and read-back over Wi-Fi, with and without TLS-PSK, and over the
 * air. WithStart brings up a radio on the radio TCP port and a full start in permanent mode around
 * each job. It stops the manager before the start and the radio are disposed. WriteAndReadBack
 * uses File storage and a codeplug whose first byte is 7, so each path must return { 7, 2, 3, 4 }
 * and use a file-based sequence manager for the read.
 */
using System.Linq;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationManager;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.Tests.P006_Manager;
using Pritatro.Common.Parameters;
using RadioStandIn;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P002_Astro
{
    /// <summary>
    /// The Astro codeplug jobs over Wi-Fi and over the air from the start: the radio attached by
    /// the profile DNS-SD discovery reports for an Astro radio, or pushed by its info, its device and
    /// sessions, the Wi-Fi or OTAP file sequence manager, XCMP over TCP on the radio's port, and
    /// the radio stand-in.
    /// </summary>
    public class AstroWiFiTests
    {
        private static byte[] WriteAndReadBack(ITorlalioDevice device)
        {
            // File storage leads to the Wi-Fi and OTAP file sequence managers, as
            // AstroCreatorTests shows.
            device.DeviceInfo.RadioStorage = RadioStorage.File;
            device.OpenSession(RadioOperation.Write, new SessionParameter(0, false));
            device.WriteDevice(AstroCodeplugTests.Codeplug("R02.00.00", 7), null);
            device.CloseSession(false);

            device.OpenSession(RadioOperation.Read, new SessionParameter(0, false));
            // Accepts AstroFileSeqManager or any subclass of it, so the Wi-Fi and OTAP managers
            // both pass.
            Assert.IsAssignableFrom<AstroFileSeqManager>(((TorlalioDevice)device).SequenceManager);
            PbaObject read = device.ReadDevice(null);
            device.CloseSession(false);
            return read.GetCodeplugInIshItemCollection().First().Value.Data;
        }

        /// <summary>
        /// manager.Stop runs only if the job returns normally; a failing assertion skips it and
        /// leaves cleanup to the using blocks.
        /// </summary>
        private static void WithStart(System.Action<ICommunicationManager> job)
        {
            using (var radio = new StandInRadio(StandInSettings.Parse(new[] { "xcmpPort=" + Constants.RadioTCPPort, "codeplugVersion=R02.00.00" })))
            {
                radio.Start();
                using (var start = CommunicationStart.Build(new ApplicationModule()))
                {
                    var manager = start.GetInstance<ICommunicationManager>();
                    manager.Start(ProductFamily.ASTRO, WorkMode.PermanentMode);
                    job(manager);
                    manager.Stop();
                }
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ACodeplugIsWrittenAndReadBackOverWiFi(bool tlsPsk)
        {
            WithStart(manager =>
            {
                // Shaped like a profile from DNS-SD discovery: DeviceInstanceID and IMEI are both
                // the Wi-Fi PID joined to the serial number by an underscore.
                var profile = new LDTRadioProfile
                {
                    PID = DNSSDDetector.ASTRO_WIFI_PID,
                    RadioType = RadioType.WIFI,
                    ConnectMode = LDTConnectMode.WIFI,
                    RadioSerialNumber = "123ABC",
                    IPAddress = "127.0.0.1",
                    PortName = Constants.RadioTCPPort.ToString(),
                    DeviceInstanceID = DNSSDDetector.ASTRO_WIFI_PID + "_123ABC",
                    IMEI = DNSSDDetector.ASTRO_WIFI_PID + "_123ABC",
                    TlsPsk = tlsPsk
                };
                manager.AttachDevice(profile);
                ITorlalioDevice device = manager.GetDevice(profile.RadioIdString);
                // Only TlsPsk differs between the two cases, and it alone decides the device
                // class, which is compared by name.
                Assert.Equal(tlsPsk ? "AstroWifiTlsDevice" : "AstroWiFiDevice", device.GetType().Name);
                Assert.Equal(new byte[] { 7, 2, 3, 4 }, WriteAndReadBack(device));
            });
        }

        [Fact]
        public void ACodeplugIsWrittenAndReadBackOverTheAir()
        {
            WithStart(manager =>
            {
                // There is no profile here: the device is built straight from this info, with the
                // address and port carried in ConnectionInfo.
                var info = new AstroDeviceInfo
                {
                    RadioID = "ASTRO-OTAP-1",
                    Family = ProductFamily.ASTRO_T7_SERIES,
                    ConnectionInfo = new ConnectionInfo { ConnectionType = ConnectionType.OTAP, UniqueAddress = "127.0.0.1", Location = Constants.RadioTCPPort.ToString() }
                };
                ITorlalioDevice device = manager.GetDevice(info);
                // An ASTRO_T7_SERIES device over OTAP is built as an AstroOtapDevice.
                Assert.IsType<AstroOtapDevice>(device);
                Assert.Equal(new byte[] { 7, 2, 3, 4 }, WriteAndReadBack(device));
            });
        }
    }
}
