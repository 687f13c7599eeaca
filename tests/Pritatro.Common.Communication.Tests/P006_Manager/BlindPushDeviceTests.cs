/*
 * Asks the manager built from ApplicationModule for radios that no detector reported. It expects a
 * PCR radio over IP to be built from its DeviceInfo in the BUSY state and to be held apart from
 * discovered radios: only RemoveNonPlugPlayDevice drops it, and no lost event is raised. Over USB
 * the manager returns null, and a TETRA info throws.
 */
using CommonCommunicationError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationManager;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P006_Manager
{
    public class BlindPushDeviceTests
    {
        [Fact]
        public void AnUndetectedPmrRadioIsBuiltFromItsInfoAndHeldApartFromDiscoveredOnes()
        {
            using (var start = CommunicationStart.Build(new ApplicationModule()))
            {
                var manager = start.GetInstance<ICommunicationManager>();
                var lost = 0;
                manager.DeviceLostEventHandler += (sender, e) => lost++;
                var info = new DeviceInfo { RadioID = "PMR-1", Family = ProductFamily.PCR, ConnectionInfo = new ConnectionInfo { ConnectionType = ConnectionType.Ip } };

                ITorlalioDevice device = manager.GetDevice(info);
                Assert.Equal(RadioState.BUSY, device.radioState);
                // Once built, the radio is found again by its RadioID alone, and the same instance
                // is returned.
                Assert.Same(device, manager.GetDevice(new DeviceInfo { RadioID = "PMR-1" }));

                manager.RemoveDevice("PMR-1");
                // RemoveDevice leaves this radio in place; only the call on the next line drops
                // it.
                Assert.True(manager.ContainDevice("PMR-1"));
                manager.RemoveNonPlugPlayDevice("PMR-1");
                Assert.False(manager.ContainDevice("PMR-1"));
                Assert.Equal(0, lost);

                // With the same family but a USB connection, no radio is built.
                Assert.Null(manager.GetDevice(new DeviceInfo { RadioID = "PMR-2", Family = ProductFamily.PCR, ConnectionInfo = new ConnectionInfo { ConnectionType = ConnectionType.USB } }));
                var other = Assert.Throws<CommonCommunicationException>(() => manager.GetDevice(new DeviceInfo { RadioID = "T-1", Family = ProductFamily.TETRA }));
                Assert.Equal((int)CommonCommunicationErrorCode.DEVICE_FACTORY_RADIO_INFO_INVALIDED, other.ErrorCode);
            }
        }
    }
}
