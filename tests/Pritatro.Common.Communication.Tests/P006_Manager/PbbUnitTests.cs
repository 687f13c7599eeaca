using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationManager;
using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.Communication.Service;
using Pritatro.Common.CustomException;
using RadioStandIn;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P006_Manager
{
    /// <summary>
    /// The stand-in announces itself as a wired PBB unit on UDP 9998 every 1.5 s (the detector reads
    /// at most one datagram a second) and answers the unit's HTTPS remote management on 8443.
    /// </summary>
    [Collection("UDP announcement port")]
    public class PbbUnitTests
    {
        private static readonly AuthenticationInfo StandInKey = new AuthenticationInfo
        {
            AuthType = AuthenticationType.PreSharedKey,
            PreSharedKey_ID = "STANDIN-01",
            PreSharedKey_Material = "placeholder"
        };

        /// <summary>
        /// Starts the stand-in; a unit another test's stand-in left in the UDP device manager at the
        /// same address is forgotten first, so the announcement attaches anew.
        /// </summary>
        private static StandInRadio StartStandIn()
        {
            UDPDeviceManager.Instance.Remove(new UDPRadioProfile { IPAddress = "127.0.0.1" });
            var radio = new StandInRadio(StandInSettings.Parse(new[] { "pbbPort=8443", "announceInterval=1500" }));
            radio.Start();
            return radio;
        }

        /// <summary>
        /// Starts the manager on the families in Dynamic mode with the stand-in's key, its connected
        /// and lost devices gathered.
        /// </summary>
        private static ICommunicationManager Watch(StructureMap.IContainer start, ProductFamily families,
            BlockingCollection<DeviceInfo> connected, BlockingCollection<DeviceInfo> lost)
        {
            var manager = start.GetInstance<ICommunicationManager>();
            start.GetInstance<DeviceServiceManager>().UpdatePassword(new List<AuthenticationInfo> { StandInKey });
            manager.DeviceConnectedEventHandler += (sender, e) => connected.Add(e.DeviceInfo);
            manager.DeviceLostEventHandler += (sender, e) => lost.Add(e.DeviceInfo);
            manager.Start(families, WorkMode.Dynamic);
            return manager;
        }

        [Fact]
        public void StandInAnnouncementConnectsTheUnitAndASessionFailedAfterItsEndLosesIt()
        {
            using (var start = CommunicationStart.Build(new ApplicationModule()))
            {
                var connected = new BlockingCollection<DeviceInfo>();
                var lost = new BlockingCollection<DeviceInfo>();
                ICommunicationManager manager = Watch(start, ProductFamily.PBB, connected, lost);

                ITorlalioDevice unit;
                using (StartStandIn())
                {
                    Assert.True(connected.TryTake(out DeviceInfo info, 15000));
                    Assert.Equal(ProductFamily.PBB, info.Family);
                    Assert.Equal("_PBB_Device_127.0.0.1", info.RadioID);
                    Assert.Equal("127.0.0.1", info.ConnectionInfo.UniqueAddress);
                    unit = manager.GetDevice(info.RadioID);
                }
                Thread.Sleep(1600);

                // Nothing times a silent unit out (its idle timer runs only after a session). A
                // session on it fails now, and closing that session, as the unit's own preparation
                // does, detaches it from the UDP device manager: the unit is lost.
                Assert.Empty(lost);
                Assert.Throws<HttpRequestException>(() => unit.OpenSession(RadioOperation.StageOperation, null));
                unit.CloseSession(false);
                Assert.True(lost.TryTake(out DeviceInfo gone, 5000));
                Assert.Equal("_PBB_Device_127.0.0.1", gone.RadioID);
                Assert.Empty(manager.DeviceInfoList);
                manager.Stop();
            }
        }

        [Fact]
        public void UnitInfoIsReadInASessionAndItsSessionsAreTerminatedOverHttps()
        {
            using (var start = CommunicationStart.Build(new ApplicationModule()))
            {
                var connected = new BlockingCollection<DeviceInfo>();
                var lost = new BlockingCollection<DeviceInfo>();
                ICommunicationManager manager = Watch(start, ProductFamily.PBB, connected, lost);
                var service = start.GetInstance<DeviceServiceManager>();

                using (StandInRadio radio = StartStandIn())
                {
                    Assert.True(connected.TryTake(out DeviceInfo info, 15000));
                    ITorlalioDevice unit = manager.GetDevice(info.RadioID);

                    // A stage session signs in with the key of the announced identifier and reads
                    // the unit's info; the unit is known by its serial number from then on.
                    unit.OpenSession(RadioOperation.StageOperation, null);
                    unit.InitDeviceParams();
                    var read = Assert.IsType<PBBDeviceInfo>(unit.DeviceInfo);
                    Assert.Equal("867TSA0001", read.SerialNumber);
                    Assert.Equal("867TSA0001", read.RadioID);
                    Assert.Equal("356938035643809", read.IMEI);
                    Assert.Equal("PBB-LTE", read.ProductIdentifier);
                    Assert.Equal("R01.02.03", read.FirmwareVersion);
                    unit.CloseSession(true);
                    Assert.Equal(11, radio.Pbb.ResultCode);

                    // An upgrade session of the same unit ends "Job Complete".
                    unit.OpenSession(RadioOperation.UpgradeOperation, null);
                    unit.CloseSession(false);
                    Assert.Equal(10, radio.Pbb.ResultCode);

                    // Another unit answering at the address is refused for an upgrade and detached.
                    radio.Settings.Set("serial", "867TSA0002");
                    var refused = Assert.Throws<CommonException>(() => unit.OpenSession(RadioOperation.UpgradeOperation, null));
                    Assert.Equal(CommonErrorCode.FilelSameIpDiffSerial, refused.ErrorCode);
                    Assert.Equal("867TSA0001", Assert.Single(lost).RadioID);
                }
                Thread.Sleep(1600);

                // The next announcement attached it anew; removing it also lets the UDP device
                // manager forget it.
                foreach (DeviceInfo held in manager.DeviceInfoList)
                {
                    service.RemoveDevice(held.RadioID);
                }
                Assert.False(UDPDeviceManager.Instance.Remove(new UDPRadioProfile { IPAddress = "127.0.0.1" }));
                manager.Stop();
            }
        }

        [Fact]
        public void UnitDetachedThroughTheDiscoveryServiceIsLost()
        {
            using (var start = CommunicationStart.Build(new ApplicationModule()))
            {
                var connected = new BlockingCollection<DeviceInfo>();
                var lost = new BlockingCollection<DeviceInfo>();
                ICommunicationManager manager = Watch(start, ProductFamily.PBB | ProductFamily.PCR, connected, lost);
                var service = start.GetInstance<DeviceServiceManager>();

                using (StartStandIn())
                {
                    Assert.True(connected.TryTake(out DeviceInfo info, 15000));
                    ITorlalioDevice unit = manager.GetDevice(info.RadioID);
                    unit.OpenSession(RadioOperation.StageOperation, null);
                    unit.InitDeviceParams();
                    unit.CloseSession(true);

                    // The detach reaches the UDP detector that heard the unit, not the USB one.
                    service.DetachDevice("867TSA0001");
                    Assert.True(lost.TryTake(out DeviceInfo gone, 5000));
                    Assert.Equal("867TSA0001", gone.SerialNumber);
                    Assert.Empty(service.ListConnectedDevices(0));
                }
                manager.Stop();
            }
        }

        [Fact]
        public void UnitAttachedByItsProfileBesideAWiredRadioIsTheOneDetached()
        {
            using (var start = CommunicationStart.Build(new ApplicationModule()))
            {
                var manager = start.GetInstance<ICommunicationManager>();
                var lost = new List<string>();
                manager.DeviceLostEventHandler += (sender, e) => lost.Add(e.DeviceInfo.RadioID);
                manager.Start(ProductFamily.PBB | ProductFamily.PCR, WorkMode.PermanentMode);
                var wired = new RNDISRadioProfile { PID = PCRRadioFactory.PCR_RNDIS_PID, IPAddress = "127.0.0.5", DeviceInstanceID = "USB_PCR_1" };
                var unit = new UDPRadioProfile { PID = PBBDetector.PBB_PID, IPAddress = "127.0.0.9" };
                Assert.True(manager.AttachDevice(wired));
                Assert.True(manager.AttachDevice(unit));

                // The unit is held by the UDP detectors, so its detach loses it and not the radio
                // the USB detector holds.
                Assert.True(manager.DetachDevice(unit));
                Assert.Equal(new[] { "_PBB_Device_127.0.0.9" }, lost);
                Assert.Single(manager.DeviceInfoList);
                manager.Stop();
            }
        }

        [Fact]
        public void LteUnitAttachedByItsProfileIsPreparedInADeploySessionOverHttps()
        {
            using (var start = CommunicationStart.Build(new ApplicationModule()))
            using (var radio = new StandInRadio(StandInSettings.Parse(new[] { "pbbPort=8443", "announcePort=9999" })))
            {
                var manager = start.GetInstance<ICommunicationManager>();
                manager.Start(ProductFamily.PBB, WorkMode.PermanentMode);
                var profile = new LDTRadioProfile
                {
                    PID = LDTDetectorBase.LTE_REPEATER_PID,
                    IMEI = "356938035643809",
                    IPAddress = "127.0.0.1",
                    PasswordId = StandInKey.PreSharedKey_ID,
                    Password = StandInKey.PreSharedKey_Material,
                    ConnectMode = LDTConnectMode.USB
                };
                Assert.True(manager.AttachDevice(profile));
                ITorlalioDevice unit = manager.GetDevice("356938035643809");

                // With the unit not yet answering, its preparation fails and it can be prepared
                // again once it answers.
                for (int i = 0; i < 100 && unit.DeviceInfo.RadioState != RadioState.Detected; i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Equal(RadioState.Detected, unit.DeviceInfo.RadioState);
                radio.Start();
                manager.ReDetectDevice("356938035643809");

                // Its preparation signs in with the profile's key in a deploy session, reads the
                // unit's info and leaves the deploy pending ("Session Abort").
                for (int i = 0; i < 100 && unit.DeviceInfo.RadioState != RadioState.Detached; i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Equal(RadioState.Detached, unit.DeviceInfo.RadioState);
                var read = Assert.IsType<PBBDeviceInfo>(unit.DeviceInfo);
                Assert.Equal(ProductFamily.PBB, read.Family);
                Assert.Equal("867TSA0001", read.SerialNumber);
                Assert.Equal("PBB-LTE", read.ProductIdentifier);
                Assert.Equal(11, radio.Pbb.ResultCode);
                manager.Stop();
            }
        }
    }
}