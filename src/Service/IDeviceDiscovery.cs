/*
 * Declares the WCF service contract a client uses to find, manage and configure devices and to
 * follow their presence. Each operation is a remote call, and events flow back to the client
 * through the IDiscoveryServiceEvent callback. Faults reach the client as typed SOAP faults that
 * carry the declared detail type.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.CustomException;

namespace Pritatro.Common.Communication.Service
{
    /// <summary>
    /// SessionMode.Required means the endpoint binding must support sessions, and the callback
    /// contract means it must also be duplex so the service can call the client.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IDiscoveryServiceEvent))]
    public interface IDeviceDiscovery : System.IDisposable
    {
        /// <summary>
        /// Failures declared with CommonExceptionData arrive at the client as
        /// FaultException&lt;CommonExceptionData&gt;.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CommonExceptionData))]
        List<DeviceInfo> ListConnectedDevices(int deviceConnectionType);
        [OperationContract]
        [FaultContract(typeof(CommonExceptionData))]
        List<DeviceInfo> CheckForDevice(int deviceConnectionType, string identifier);
        [OperationContract]
        [FaultContract(typeof(CommonExceptionData))]
        void RegisterForPresence(List<string> deviceIDs, PNConnectionInfo connInfo);
        [OperationContract]
        [FaultContract(typeof(CommonExceptionData))]
        void DeregisterForPresence(List<string> deviceIDs, PNConnectionInfo connInfo);
        [OperationContract]
        [FaultContract(typeof(CommonExceptionData))]
        PresenceNotification RetrievePresenceInfo(PNConnectionInfo connInfo);
        [OperationContract]
        [FaultContract(typeof(CommonExceptionData))]
        void ClosePN();
        [OperationContract]
        [FaultContract(typeof(CommonExceptionData))]
        void UpdatePassword(List<AuthenticationInfo> passwords);
        /// <summary>
        /// This operation and the next two declare CommonException as their fault detail instead of
        /// CommonExceptionData, so clients must catch FaultException&lt;CommonException&gt; for
        /// them.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CommonException))]
        void DetachDevice(string serialnumber);

        [OperationContract]
        [FaultContract(typeof(CommonException))]
        void RemoveDevice(string radioId);

        [OperationContract]
        [FaultContract(typeof(CommonException))]
        void DetectWiFiDevices();

        [OperationContract]
        [FaultContract(typeof(CommonExceptionData))]
        void ChangeDeviceProcessorToAp(DeviceInfo device);

        [OperationContract]
        [FaultContract(typeof(CommonExceptionData))]
        bool IsRadioInBpMode(DeviceInfo device);

        [OperationContract]
        [FaultContract(typeof(CommonExceptionData))]
        bool EstablishSecureConnection(DeviceInfo device, string psk);

        [OperationContract]
        [FaultContract(typeof(CommonExceptionData))]
        string GetPskId(DeviceInfo device);

        [OperationContract]
        [FaultContract(typeof(CommonExceptionData))]
        void ChangeFromBpToAp(DeviceInfo deviceInfo);

        [OperationContract]
        [FaultContract(typeof(CommonExceptionData))]
        bool SwitchToPrimaryCodeplugIfNeeded(DeviceInfo deviceInfo);

        [OperationContract]
        [FaultContract(typeof(CommonExceptionData))]
        List<DeviceInfo> ListVirtualDevices();

        [OperationContract]
        [FaultContract(typeof(CommonExceptionData))]
        bool ValidateCodeplugIndex(DeviceInfo deviceInfo, int codeplugIndex);
    }
}
