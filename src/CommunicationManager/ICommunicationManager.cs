/*
 * Declares a component that discovers devices of a given product family in a given work mode and
 * keeps a list of known devices. It exposes handlers for devices that connect or are lost,
 * observes other objects through IObserver, and must be disposed. Devices can be looked up by
 * DeviceInfo, device id or radio id, and radio profiles can be attached, detached or matched by IP
 * address.
 */
using System;
using System.Collections.Generic;
using Pritatro.Common.Communication.CommonUtil;
namespace Pritatro.Common.Communication.CommunicationManager
{
    public interface ICommunicationManager : IObserver, IDisposable
    {
        List<DeviceInfo> DeviceInfoList
        {
            get;
        }

        WorkMode DiscoveryWorkMode
        {
            get;
        }

        EventHandler<DeviceEventArgs> DeviceConnectedEventHandler
        {
            get;
            set;
        }

        EventHandler<DeviceEventArgs> DeviceLostEventHandler
        {
            get;
            set;
        }

        void Start(ProductFamily deviceFamilySet, WorkMode workMode);

        void Stop();

        List<DeviceInfo> CheckForDevice(ProductFamily _deviceFamilySet, int _deviceConnectionType, string serialNumber);

        List<DeviceInfo> ListConnectedDevices(ProductFamily _deviceFamilySet, int _deviceConnectionType);

        void AddDevice(ITorlalioDevice device);

        void ReDetectDevice(string deviceID);

        ITorlalioDevice GetDevice(DeviceInfo deviceInfo);

        void RemoveDevice(string deviceID);

        void RemoveNonPlugPlayDevice(string deviceID);

        void DetectWiFiDevices();

        /// <summary>
        /// Overloads GetDevice so a device can also be found by its string id instead of a
        /// DeviceInfo.
        /// </summary>
        ITorlalioDevice GetDevice(string deviceID);

        string GetManagedRadioId(DeviceInfo deviceInfo);

        bool ContainDevice(string radioID);
        string FindDeviceWithSameIpAddress(IRadioProfile radioProfile);
        bool AttachDevice(IRadioProfile radioProf);
        bool DetachDevice(IRadioProfile radioProf);
    }
}
