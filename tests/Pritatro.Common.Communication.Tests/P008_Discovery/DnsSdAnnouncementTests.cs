using System.Collections.Concurrent;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationManager;
using Pritatro.Common.Communication.Tests.P006_Manager;
using RadioStandIn;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P008_Discovery
{
    public class DnsSdAnnouncementTests
    {
        [Fact]
        public void StandInOnWiFiIsConnectedThroughTheStartAndLostWhenItSaysGoodbye()
        {
            using (var start = CommunicationStart.Build(new ApplicationModule()))
            {
                var manager = start.GetInstance<ICommunicationManager>();
                var connected = new BlockingCollection<DeviceInfo>();
                var lost = new BlockingCollection<DeviceInfo>();
                manager.DeviceConnectedEventHandler += (sender, e) => connected.Add(e.DeviceInfo);
                manager.DeviceLostEventHandler += (sender, e) => lost.Add(e.DeviceInfo);
                // Starting the manager after the handlers are attached means the first event
                // cannot be missed.
                manager.Start(ProductFamily.ASTRO, WorkMode.Dynamic);
                try
                {
                    DeviceInfo info;
                    using (var radio = new StandInRadio(StandInSettings.Parse(new[] { "announce=dns-sd", "serial=SN-WIFI-1" })))
                    {
                        radio.Start();
                        // Up to 30 s is allowed for the announcement to be seen.
                        Assert.True(connected.TryTake(out info, 30000));
                        Assert.Equal(ProductFamily.Astro, info.Family);
                        // The ID is "WiFi_APX_" followed by the announced serial.
                        Assert.Equal("WiFi_APX_SN-WIFI-1", info.RadioID);
                        Assert.Equal("127.0.0.1", info.ConnectionInfo.UniqueAddress);
                        Assert.Equal("8002", info.ConnectionInfo.Location);
                    }

                    Assert.True(lost.TryTake(out DeviceInfo gone, 30000));
                    // The lost event must carry the very same DeviceInfo object that the connected
                    // event carried.
                    Assert.Same(info, gone);
                    Assert.Empty(manager.DeviceInfoList);
                }
                finally
                {
                    // Stopping in the finally block ends discovery even if an assertion has
                    // failed.
                    manager.Stop();
                }
            }
        }
    }
}
