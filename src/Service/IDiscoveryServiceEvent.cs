using Pritatro.Common.Communication.CommonUtil;
using System.ServiceModel;

namespace Pritatro.Common.Communication.Service
{
    /// <summary>
    /// Device Discovery event Operation contract
    /// </summary>
    public interface IDiscoveryServiceEvent
    {
        /// <summary>
        /// On Device Connected Event.
        /// </summary>
        /// <param name="args">Device info args</param>
        [OperationContract(IsOneWay = true)]
        void OnDeviceConnected(DeviceEventArgs args);

        /// <summary>
        /// On Device Lost Event.
        /// </summary>
        /// <param name="args">Device info args</param>
        [OperationContract(IsOneWay = true)]
        void OnDeviceLost(DeviceEventArgs args);

        /// <summary>
        /// On device SwitchOver Event.
        /// </summary>
        /// <param name="args">SwitchOver info args</param>
        [OperationContract(IsOneWay = true)]
        void OnDeviceSwitchOver(SwitchOverEventArgs args);
    }
}
