/*
 * Starts the communication manager from the test ApplicationModule container and drives
 * DeviceServiceManager against it. The tests list attached radios by connection type, find one by
 * serial number, detach and remove radios, track presence for each notification client, and list
 * virtual devices. Radios are attached directly through ICommunicationManager.AttachDevice with
 * hand-made profiles, and manager events are captured into lists so the tests can check what was
 * raised. Each test starts the manager in PCR permanent mode and stops it before the container is
 * disposed.
 */
using System.Collections.Generic;
using CommonCommunicationError;
using Common.Communication.Simulator;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationManager;
using Pritatro.Common.Communication.CommunicationManager.DeviceFactory.PCRRadioFactory;
using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.Communication.Service;
using Pritatro.Common.Communication.Tests.P006_Manager;
using Pritatro.Common.CustomException;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P014_Service
{
    public class DiscoveryServiceTests
    {
        /// <summary>
        /// A zero-config radio; one device is held per address, so each has its own.
        /// </summary>
        private static LDTRadioProfile Radio(string imei, string serial, string address)
        {
            return new LDTRadioProfile
            {
                PID = "USB_RC",
                IMEI = imei,
                IPAddress = address,
                DeviceInstanceID = "USB_RC_" + serial,
                RadioSerialNumber = serial,
                ConnectMode = LDTConnectMode.USBRestricted
            };
        }

        [Fact]
        public void ServiceListsChecksDetachesAndRemovesDevices()
        {
            using (var start = CommunicationStart.Build(new ApplicationModule()))
            {
                var manager = start.GetInstance<ICommunicationManager>();
                var service = start.GetInstance<DeviceServiceManager>();
                var lost = new List<string>();
                // Only the radio id of each lost device is kept, so the order of the detach and
                // the removal below can be checked.
                manager.DeviceLostEventHandler += (sender, e) => lost.Add(e.DeviceInfo.RadioID);
                manager.Start(ProductFamily.PCR, WorkMode.PermanentMode);
                Assert.True(manager.AttachDevice(Radio("356938035643801", "SN-1", "127.0.0.1")));
                Assert.True(manager.AttachDevice(Radio("356938035643802", "SN-2", "127.0.0.2")));

                // Both zero-config radios appear under ZeroConfigUSBRestricted and none appear
                // under OTAP, so the listing filters by connection type.
                Assert.Equal(2, service.ListConnectedDevices((int)ConnectionType.ZeroConfigUSBRestricted).Count);
                Assert.Empty(service.ListConnectedDevices((int)ConnectionType.OTAP));
                // The radio is looked up by serial number, but its RadioID is the IMEI given in
                // its profile.
                Assert.Equal("356938035643802", Assert.Single(service.CheckForDevice(0, "SN-2")).RadioID);

                // Detached by its detector, as on unplugging, or removed by radio id: either way
                // lost; a detach loses the radio named, not the first one the detector holds.
                service.DetachDevice("SN-2");
                // RemoveDevice takes the radio id, which is the IMEI, whereas DetachDevice above
                // took the serial number.
                service.RemoveDevice("356938035643801");
                Assert.Equal(new[] { "356938035643802", "356938035643801" }, lost);
                Assert.Empty(service.ListConnectedDevices(0));
                // Once a radio is gone, a second detach or removal finds nothing cached and throws
                // RadioNotFoundInCache.
                Assert.Equal(CommonErrorCode.RadioNotFoundInCache, Assert.Throws<CommonException>(() => service.DetachDevice("SN-2")).ErrorCode);
                Assert.Equal(CommonErrorCode.RadioNotFoundInCache, Assert.Throws<CommonException>(() => service.RemoveDevice("356938035643801")).ErrorCode);
                manager.Stop();
            }
        }

        [Fact]
        public void PresenceOfTheRegisteredDevicesIsReportedPerConnection()
        {
            using (var start = CommunicationStart.Build(new ApplicationModule()))
            {
                var manager = start.GetInstance<ICommunicationManager>();
                var service = start.GetInstance<DeviceServiceManager>();
                manager.Start(ProductFamily.PCR, WorkMode.PermanentMode);
                LDTRadioProfile radio = Radio("356938035643803", "SN-3", "127.0.0.1");
                Assert.True(manager.AttachDevice(radio));
                var client = new PNConnectionInfo { Address = "127.0.0.1", Port = 5000 };
                var otherClient = new PNConnectionInfo { Address = "127.0.0.1", Port = 5001 };

                // One registered id belongs to the attached radio and the other to no radio, so
                // this client's presence splits into one present device and one absent device.
                service.RegisterForPresence(new List<string> { "356938035643803", "356938035643899" }, client);
                PresenceNotification presence = service.RetrievePresenceInfo(client);
                Assert.Equal(new[] { "356938035643803" }, presence.PresentDevices);
                Assert.Equal(new[] { "356938035643899" }, presence.AbsentDevices);
                // Registrations are kept per client connection: nothing is reported absent for the
                // same address on port 5001.
                Assert.Empty(service.RetrievePresenceInfo(otherClient).AbsentDevices);

                Assert.True(manager.DetachDevice(radio));
                // After the manager detaches the radio, it is no longer reported present, and the
                // check after deregistration shows it among the absent devices.
                Assert.Empty(service.RetrievePresenceInfo(client).PresentDevices);
                service.DeregisterForPresence(new List<string> { "356938035643899" }, client);
                // Deregistering drops only the id that was never attached, which leaves the
                // detached radio as the one absent device.
                Assert.Equal(new[] { "356938035643803" }, service.RetrievePresenceInfo(client).AbsentDevices);
                service.ClosePN();
                // ClosePN clears the client's registrations, so nothing is reported absent
                // afterwards.
                Assert.Empty(service.RetrievePresenceInfo(client).AbsentDevices);
                manager.Stop();
            }
        }

        [Fact]
        public void VirtualDevicesAreListedAndTheirOperationsRunOnTheQueue()
        {
            using (var start = CommunicationStart.Build(new ApplicationModule()))
            {
                var manager = start.GetInstance<ICommunicationManager>();
                var service = start.GetInstance<DeviceServiceManager>();
                var connected = new List<DeviceInfo>();
                manager.DeviceConnectedEventHandler += (sender, e) => connected.Add(e.DeviceInfo);
                manager.Start(ProductFamily.PCR, WorkMode.PermanentMode);
                // The virtual PID sends the profile down the virtual-device path. Its
                // UniqueLocation feeds the radio id and its PhysicalLocation feeds the listed
                // location.
                var simulated = new RNDISRadioProfile { PID = VirtualDeviceDetector.VIRTUAL_DEVICE_PID, UniqueLocation = "SIM-1", PhysicalLocation = "Simulator 1" };
                Assert.True(manager.AttachDevice(simulated));

                DeviceInfo listed = Assert.Single(service.ListVirtualDevices());
                // The radio id is the fixed prefix followed by the profile's UniqueLocation.
                Assert.Equal("_Virtual_Device_SIM-1", listed.RadioID);
                Assert.Equal("Simulator 1", listed.ConnectionInfo.Location);
                // Attaching raised exactly one connected event, and it was for the same device the
                // service lists.
                Assert.Equal(listed.RadioID, Assert.Single(connected).RadioID);

                // The operation opens a session on the device from the queue; a virtual radio names
                // no family or connection, so every pipe creator fits it, and that error comes back
                // to the caller.
                var error = Assert.Throws<CommonCommunicationException>(() => service.ValidateCodeplugIndex(listed, 0));
                Assert.Equal((int)CommonCommunicationErrorCode.ERR_COMMON_COMMUNICATION_FACTORY_NO_PIPE_FOUND_DUE_TO_MULTI_PIPES, error.ErrorCode);

                Assert.True(manager.DetachDevice(simulated));
                // Detaching removes the device from both the service's virtual list and the
                // manager's device list.
                Assert.Empty(service.ListVirtualDevices());
                Assert.Empty(manager.DeviceInfoList);
                manager.Stop();
            }
        }
    }
}
