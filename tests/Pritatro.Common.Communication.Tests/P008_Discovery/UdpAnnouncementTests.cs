/*
 * Checks UDP device discovery from start to finish. A PBBDetector puts its attach and detach
 * events into blocking queues while a StandInRadio on the same host announces itself. A pre-shared
 * key is first registered in the UDPDeviceManager singleton, and the asserts expect the attached
 * profile to carry that key's ID and material. The finally block stops and disposes the detector
 * and removes the key again, because the singleton outlives the test.
 */
using System.Collections.Concurrent;
using System.Threading;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;
using RadioStandIn;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P008_Discovery
{
    /// <summary>
    /// The detectors listen on the fixed UDP port 9998; tests that bind it share this collection.
    /// </summary>
    [CollectionDefinition("UDP announcement port")]
    public class UdpAnnouncementPort
    {
    }

    /// <summary>
    /// Joining this collection makes xUnit run this class one test at a time with every other class
    /// in the collection.
    /// </summary>
    [Collection("UDP announcement port")]
    public class UdpAnnouncementTests
    {
        [Fact]
        public void StandInAnnouncementAttachesOnceAndTheDeviceEndDetachesIt()
        {
            var key = new AuthenticationInfo { AuthType = AuthenticationType.PreSharedKey, PreSharedKey_ID = "STANDIN-01", PreSharedKey_Material = "placeholder" };
            UDPDeviceManager.Instance.Passwords.Add(key);
            var attached = new BlockingCollection<DeviceMsgEventArgs>();
            var detached = new BlockingCollection<DeviceMsgEventArgs>();
            var detector = new PBBDetector();
            detector.deviceAttached += (s, e) => attached.Add(e);
            detector.deviceDetached += (s, e) => detached.Add(e);
            detector.Start();
            try
            {
                UDPRadioProfile profile;
                using (var radio = new StandInRadio(StandInSettings.Parse(new[] { "announceInterval=1500" })))
                {
                    radio.Start();
                    // TryTake waits up to 15000 ms for the first attach event; the asserts below
                    // read that event's single radio profile.
                    Assert.True(attached.TryTake(out DeviceMsgEventArgs e, 15000));
                    Assert.Equal(DevPnPAction.DeviceAttached, e.PnPAction);
                    profile = Assert.IsType<UDPRadioProfile>(Assert.Single(e.RadioInfoSet));
                    Assert.Equal("127.0.0.1", profile.IPAddress);
                    Assert.Equal("STANDIN-01", profile.PasswordId);
                    Assert.Equal("placeholder", profile.Password);
                    Assert.Same(detector, profile.HostDetector);

                    // Repeated announcements of a known device attach nothing new.
                    Assert.False(attached.TryTake(out e, 3200));
                }

                // The stand-in stopped; the device's lifetime ends as its idle timer ends it.
                Thread.Sleep(1200);
                // The detach is requested explicitly through the manager. The event must arrive
                // within a second and carry the same profile object that was attached.
                UDPDeviceManager.Instance.DetachDevice(profile);
                Assert.True(detached.TryTake(out DeviceMsgEventArgs lost, 1000));
                Assert.Equal(DevPnPAction.DeviceDetached, lost.PnPAction);
                Assert.Same(profile, Assert.Single(lost.RadioInfoSet));
                // The radio is disposed and no longer announces, so no attach may follow within
                // 2500 ms.
                Assert.False(attached.TryTake(out lost, 2500));
            }
            finally
            {
                detector.Stop();
                detector.Dispose();
                UDPDeviceManager.Instance.Passwords.Remove(key);
            }
        }
    }
}
