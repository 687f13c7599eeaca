namespace Pritatro.Common.Communication.CommunicationManager
{
    using Pritatro.Common.Communication.CommonUtil;
    using System;

    /// <summary>
    /// Interface to abstract the device event handler from other class
    /// </summary>
    internal interface IDeviceEventHandler
    {
        EventHandler<DeviceEventArgs> DeviceConnectedEventHandler { get; set; }
        EventHandler<DeviceEventArgs> DeviceLostEventHandler { get; set; }
    }
}
