/*
 * Builds the communication start with ZeroConfigModule and checks what it resolves. The manager
 * serves both ICommunicationManager and IObserver, and the pipe factory finds the stub creator by
 * its attribute. Then a radio is attached by its LDT profile and the test checks how it is listed,
 * found by serial number and detached, with the events it raises along the way.
 */
using System.Collections.Generic;
using Autofac;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationManager;
using Pritatro.Common.Communication.CommunicationManager.DeviceFactory.PCRRadioFactory;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.DeviceDiscovery;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P006_Manager
{
    public class CommunicationStartTests
    {
        /// <summary>
        /// The attribute matches the DeviceInfo used below: PCR over ZeroConfigUSBRestricted, with
        /// every operation, including Read.
        /// </summary>
        [Initializer(ConnectionType.ZeroConfigUSBRestricted, ProductFamily.PCR, RadioStorage.NvmOnly, RadioOperation.RADIO_OPERATION_ALL)]
        private class ZeroConfigPipeCreator : ICommunicationPipeCreator
        {
            /// <summary>
            /// It returns null because the test only looks the creator up and never opens a pipe.
            /// </summary>
            public ICommunicationPipe Create(DeviceInfo deviceInfo) { return null; }
        }

        /// <summary>
        /// The library's USB network detector and zero-config radio factory, with one pipe creator.
        /// </summary>
        private class ZeroConfigModule : Module
        {
            protected override void Load(ContainerBuilder builder)
            {
                // Registered as single instances, so each service resolves to one shared object.
                builder.RegisterType<RNDISDetector>().As<IDeviceDetector>().SingleInstance();
                builder.RegisterType<PcrZeroConfigDeviceFactory>().As<IDeviceFactory>().SingleInstance();
                builder.RegisterType<ZeroConfigPipeCreator>().As<ICommunicationPipeCreator>().SingleInstance();
            }
        }

        [Fact]
        public void DeviceAttachedByProfileIsPreparedListedAndDetached()
        {
            using (var start = CommunicationStart.BuildWith(new ZeroConfigModule()))
            {
                var manager = start.GetInstance<ICommunicationManager>();
                Assert.IsType<CommunicationManagerClass>(manager);
                // One object serves both interfaces, so the manager receives what it observes.
                Assert.Same(manager, start.GetInstance<IObserver>());
                Assert.IsType<ZeroConfigPipeCreator>(start.GetInstance<ICommunicationPipeFactory>().FindCommunicationPipeCreator(
                    new DeviceInfo { Family = ProductFamily.PCR, ConnectionInfo = new ConnectionInfo { ConnectionType = ConnectionType.ZeroConfigUSBRestricted } },
                    RadioOperation.Read));

                var connected = new List<DeviceInfo>();
                var lost = new List<DeviceInfo>();
                // The handlers are attached before Start and AttachDevice, so the connect and lost
                // events of this radio are captured.
                manager.DeviceConnectedEventHandler += (sender, e) => connected.Add(e.DeviceInfo);
                manager.DeviceLostEventHandler += (sender, e) => lost.Add(e.DeviceInfo);
                manager.Start(ProductFamily.PCR, WorkMode.PermanentMode);

                var profile = new LDTRadioProfile
                {
                    PID = "USB_RC",
                    IMEI = "356938035643809",
                    IPAddress = "127.0.0.1",
                    PortName = "8002",
                    DeviceInstanceID = "USB_RC_SN-7",
                    RadioSerialNumber = "SN-7",
                    RadioModelNumber = "M-7",
                    ConnectMode = LDTConnectMode.USBRestricted
                };
                // The profile's IMEI becomes the RadioID, RadioSerialNumber becomes the serial
                // number, and IPAddress becomes the unique address, as the assertions below
                // expect.
                Assert.True(manager.AttachDevice(profile));

                // The manager was started for PCR, yet the test expects the radio listed when
                // asked for PMR, with the connection type passed as its int value.
                DeviceInfo info = Assert.Single(manager.ListConnectedDevices(ProductFamily.PMR, (int)ConnectionType.ZeroConfigUSBRestricted));
                Assert.Equal("356938035643809", info.RadioID);
                Assert.Equal("SN-7", info.SerialNumber);
                Assert.Equal("127.0.0.1", info.ConnectionInfo.UniqueAddress);
                Assert.Equal(RadioState.Connected, info.RadioState);
                // The connected event carries the same DeviceInfo instance that the list returns.
                Assert.Same(info, Assert.Single(connected));
                Assert.Equal("356938035643809", manager.CheckForDevice(ProductFamily.PCR, 0, "SN-7")[0].RadioID);
                Assert.Empty(manager.ListConnectedDevices(ProductFamily.ASTRO, 0));

                // Detaching by the same profile empties DeviceInfoList and raises one lost event
                // with the same DeviceInfo.
                Assert.True(manager.DetachDevice(profile));
                Assert.Empty(manager.DeviceInfoList);
                Assert.Same(info, Assert.Single(lost));
                manager.Stop();
            }
        }
    }
}
