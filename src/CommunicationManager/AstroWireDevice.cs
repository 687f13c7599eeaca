/*
 * Adapts TorlalioDevice for Astro radios that are reached through an RNDIS profile, and keeps the
 * profile's instance ID so the device can be ejected later. Opening a session first refreshes the
 * IP address and then uses the base logic. Closing a session ends it on the radio, pauses, and,
 * unless a deploy is pending or the instance looks like WiFi, switches the radio offline and may
 * eject it. The session is disposed in every case. Reading extended info merges the radio's reply
 * with the locally known connection data and accepts it only when the serial numbers agree.
 */
using System;

using CommonCommunicationError;

using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.Communication.Utility;
using Pritatro.Common.Parameters;
using Pritatro.Common.Utility;

namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// Class of Torlalio device to handle Astro devices
    /// </summary>
    internal class AstroWireDevice : TorlalioDevice
    {
        /// <summary>
        /// Copied from the profile at construction and used only by the eject call in CloseSession.
        /// </summary>
        private readonly uint instanceID;

        /// <summary>
        /// Torlalio device constructor
        /// </summary>
        /// <param name="deviceInfo">device info</param>
        /// <param name="profile">radio profile</param>
        /// <param name="sequenceManagerFactory"></param>
        /// <param name="communicationManager"></param>
        /// <param name="communicationPipeFactory"></param>
        public AstroWireDevice(DeviceInfo deviceInfo, RNDISRadioProfile profile, ISequenceManagerFactory sequenceManagerFactory,
            ICommunicationManager communicationManager, ICommunicationPipeFactory communicationPipeFactory)
            : base(deviceInfo, profile, sequenceManagerFactory, communicationManager, communicationPipeFactory)
        {
            instanceID = profile.InstanceId;
        }

        #region Override Members

        public override ushort OpenSession(RadioOperation operationType, SessionParameter sessionParameter)
        {
            // Refreshes the IP address before the base class opens the session, so the session
            // connects to the current address.
            RefreshIPAddress();
            return base.OpenSession(operationType, sessionParameter);
        }

        /// <summary>
        /// Close Sesstion
        /// </summary>
        /// <param name="pendingDeploy"></param>
        public override void CloseSession(bool pendingDeploy)
        {
            // Runs before the try block, so if it throws, the finally block and DisposeSession are
            // not reached.
            this.ValidateSession();

            try
            {
                // Close session
                this.SequenceManager.CloseSession(ActiveSession.ID, ActiveSession.OperationType, pendingDeploy);
                System.Threading.Thread.Sleep(500);


                // Set into Offline mode and un-mount the USB
                if (!pendingDeploy && DeviceInfo.ConnectionInfo.DeviceInstance.Contains("WiFi") == false)
                {
                    // Skipped when a deploy is pending or when DeviceInstance contains "WiFi". The
                    // Contains check is case-sensitive, so "wifi" does not count as WiFi.
                    this.ChangeRadioState(RadioState.Offline);
                    // The eject happens only in Dynamic discovery mode. In other modes the radio
                    // is set offline but stays mounted.
                    if (this.CommunicationManager.DiscoveryWorkMode == WorkMode.Dynamic)
                    {
                        System.Threading.Thread.Sleep(1000);
                        // Ejects the device node identified by the profile's instance ID through a
                        // native call, and the return value is not checked.
                        Pritatro.Common.Communication.DeviceDiscovery.NativeMethodsForOtherNamSpace.CM_Request_Device_Eject(instanceID, UIntPtr.Zero, UIntPtr.Zero, 0, 0);
                    }
                }
            }
            finally
            {
                // Disposes the session even if CloseSession, the state change or the eject throws.
                this.DisposeSession();
            }
        }

        /// <summary>
        /// Read Extended deviceInfo from radio
        /// </summary>
        /// <returns></returns>
        public override ExtendedDeviceInfo ReadExtendedDeviceInfo()
        {
            ExtendedDeviceInfo extDeviceInfo = this.SequenceManager.ReadExtendedDeviceInfo();
            // A null or empty RadioID from the radio is replaced with the one already held in
            // DeviceInfo.
            if (string.IsNullOrEmpty(extDeviceInfo.RadioID))
            {
                // Radio id is optional
                extDeviceInfo.RadioID = this.DeviceInfo.RadioID;
            }
            // when get the ext device info from the radio the connectionInfo get lost 
            extDeviceInfo.ConnectionInfo = this.DeviceInfo.ConnectionInfo;
            extDeviceInfo.RadioState = RadioState.Online;
            // Accepts either a plain serial-number match or a match after Base64-decoding the
            // radio's value as ASCII. For example, a stored "ABC" matches an incoming "QUJD". If
            // the plain comparison fails and the incoming value is not valid Base64,
            // Convert.FromBase64String throws a FormatException instead of the mismatch exception.
            if ((this.DeviceInfo.SerialNumber == extDeviceInfo.SerialNumber) ||
                (this.DeviceInfo.SerialNumber == System.Text.Encoding.ASCII.GetString(Convert.FromBase64String(extDeviceInfo.SerialNumber))))
            {
                this.DeviceInfo.CodeplugVersion = extDeviceInfo.CodeplugVersion;
                this.DeviceInfo.ModelNumber = extDeviceInfo.ModelNumber;
                // Stores the radio's serial number exactly as received, which may be the Base64
                // form. On a later read the plain comparison then matches first.
                this.DeviceInfo.SerialNumber = extDeviceInfo.SerialNumber;
                this.DeviceInfo.SoftwareVersion = extDeviceInfo.SoftwareVersion;
            }
            else
            {
                // On a mismatch nothing is copied into DeviceInfo, although the ConnectionInfo and
                // RadioState fields above were already set on the discarded object.
                throw new CommonCommunicationException(CommonCommunicationErrorCode.RadioDisplayInoIsNotMatch);
            }
            return extDeviceInfo;
        }

        #endregion Override Members
    }
}
