using Pritatro.Common.Communication.CommonUtil;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P002_Astro
{
    public class AmpBpTests
    {
        [Fact]
        public void TheBasebandIdentityIsReadItsDspPasswordResetAndUsbRoutedToTheApplicationProcessor()
        {
            // These settings become the values that the identity and extended-info reads must echo
            // back.
            using (var astro = new AstroStart(ProductFamily.Amp, "serial=867TSA0001", "model=H98QDH9PW7AN", "hostVersion=R21.00.00", "psdtVersion=R06.69.00", "optionBoardFlashImageType=OBF1"))
            {
                // Open presets NvmOnly storage, so the NvmAndFile asserted below has to come from
                // the read and not from this preset.
                var manager = astro.Open<AmpBpSequenceManager>(RadioStorage.NvmOnly, RadioOperation.Prefetch);

                var identity = (AmpDeviceInfo)manager.ReadDeviceInfo();
                Assert.Equal("867TSA0001", identity.SerialNumber);
                Assert.Equal("H98QDH9PW7AN", identity.ModelNumber);
                Assert.Equal("R21.00.00", identity.SoftwareVersion);
                Assert.Equal(ProductFamily.Amp, identity.Family);
                Assert.Equal(global::ProcessorType.Bp, identity.ProcessorType);
                // A PSDT before 06.70.00 keeps data in NVM and files.
                Assert.Equal(RadioStorage.NvmAndFile, identity.RadioStorage);

                var extended = (AstroDeviceInfo)manager.ReadExtendedDeviceInfo();
                Assert.Equal("6f9619ff-8b86-d011-b42d-00c04fc964ff", extended.UUID);
                Assert.Equal(OTAPConnectionType.Wired, extended.ConnectionInfo.OtapConnectionType);
                // An option board flash image whose host version the radio does not answer.
                Assert.Equal("OBF1", extended.OptionBoardFlashImageType);
                Assert.Null(extended.OptionBoardFlashImageVersion);

                Assert.True(manager.ResetPassword(new byte[] { 1, 2, 3 }));
                Assert.Equal(new byte[] { 1, 2, 3 }, astro.Radio.Xcmp.DspPasswordReset);
                manager.SwitchDeviceToAp();
                Assert.Equal((byte)UsbRouteControlFunction.SetRouteToAp, astro.Radio.Xcmp.UsbRouteFunction);
                astro.Device.CloseSession(false);
            }
        }
    }
}
