/*
 * Builds and deactivates TETRA radio devices that connect over RS232. CreateRadio checks the
 * DeviceInfo and constructs a TetraRS232Device. It then fills a TetraRadioProfile keyed on the
 * connection location and passes both to RadioCreatorUtility.CreateUARTRadio, which reports
 * success and flags an NGCH or ASTRO radio. On success the device's family is rewritten from those
 * flags and the device is marked active and CLIENT_PRESENT; on failure or an exception the caller
 * gets null. RemoveRadio marks a registered RS232 device inactive, and
 * TetraRS232Device.CloseSession removes inactive devices from the communication manager.
 */
using System;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.CustomException;

namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// factory for tetra RS232 device
    /// </summary>
    public class RS232ConnectionDeviceFactory
    {
        #region private var
        /// <summary>
        /// Static, so every factory instance shares one utility, and it is replaced by a new one at
        /// the start of each CreateRadio call.
        /// </summary>
        private static RadioCreatorUtility _createUtility; //RadioCreatorUtility for tetra RS232 device creator.
        /// <summary>
        /// The three injected dependencies are stored as given, without null checks, and handed to
        /// each TetraRS232Device this factory builds.
        /// </summary>
        private readonly ICommunicationManager _communicationManager; //CommunicationManager for tetra RS232 device creator.
        private readonly ICommunicationPipeFactory _communicationPipeFactory; //CommunicationPipeFactory for tetra RS232 device creator.
        private readonly ISequenceManagerFactory _sequenceManagerFactory; //SequenceManagerFactory for tetra RS232 device creator.
        #endregion

        #region public method
        /// <summary>
        /// constructor for RS232ConnectionDeviceFactory
        /// </summary>
        /// <param name="communicationManager">communicationManager.</param>
        /// <param name="communicationPipeFactory">communicationPipeFactory.</param>
        /// <param name="sequenceManagerFactory">sequenceManagerFactory</param>
        public RS232ConnectionDeviceFactory(ICommunicationManager communicationManager, 
                                            ICommunicationPipeFactory communicationPipeFactory,
                                            ISequenceManagerFactory sequenceManagerFactory)
        {
            _communicationManager = communicationManager;
            _communicationPipeFactory = communicationPipeFactory;
            _sequenceManagerFactory = sequenceManagerFactory;
        }

        /// <summary>
        /// create tetra RS232 devices
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <returns></returns>
        public ITorlalioDevice CreateRadio(DeviceInfo deviceInfo)
        {
            // Only assigned on the TETRA/RS232 branch; every other path returns or throws before
            // the check near the end reads it.
            bool isSuccess; 
            _createUtility = new RadioCreatorUtility(_communicationPipeFactory);
            // deviceInfo itself must not be null because it is dereferenced here. An empty RadioID
            // returns null, while a wrong family or connection type below throws
            // RadioNotFoundInCache.
            if (string.IsNullOrEmpty(deviceInfo.RadioID))
            {
                return null;
            }

            TetraRS232Device comRadio = null;

            // Only TETRA over RS232 is accepted; for example, TETRA over USB reaches the else
            // branch and throws.
            if (deviceInfo.Family == ProductFamily.TETRA && deviceInfo.ConnectionInfo.ConnectionType == ConnectionType.RS232)
            {
                comRadio = new TetraRS232Device(deviceInfo, _sequenceManagerFactory, _communicationManager, _communicationPipeFactory);
                if (comRadio == null)
                {
                    throw new CommonException(CommonErrorCode.RadioNotFoundInCache);
                }

                bool isNgch = false;
                bool isAstro = false;
                // The profile describes the serial link in upgrade mode. Path and PhysicalLocation
                // both take the location string, and UniqueLocation adds a prefix: a location of
                // COM3 gives "UART_PIPE_COM3". VID and PID start empty;
                // TetraRS232Device.ConstructUARTInfo later fills them and replaces UniqueLocation
                // on its first session.
                TetraRadioProfile profile = new TetraRadioProfile();
                profile.DeviceMode = DeviceMode.UPGRADE;
                profile.TetraRadioType = TetraRadioType.GeneralTetraRadio;
                profile.Path = deviceInfo.ConnectionInfo.Location;
                profile.UniqueLocation = "UART_PIPE_" + deviceInfo.ConnectionInfo.Location;
                profile.VID = string.Empty;
                profile.PID = string.Empty;
                profile.PhysicalLocation = deviceInfo.ConnectionInfo.Location;
                profile.PreAttached = false;
                profile.DevInstanceNum = 0;
                profile.ParentDevInstanceNum = 0;

                try
                {
                    // CreateUARTRadio reports the radio kind through the two out flags. Any
                    // exception is swallowed and the new device is discarded by returning null.
                    isSuccess = _createUtility.CreateUARTRadio(comRadio, deviceInfo, profile, out isNgch, out isAstro);
                }
                catch (Exception)
                {
                    return null;
                }

                if (isSuccess)
                {
                    // The authentication info is reset. Family defaults to PCR and is then
                    // overridden by the flags; if both flags are set, ASTRO wins because it is
                    // checked last.
                    comRadio.DeviceInfo.ConnectionInfo.ConnectionType = ConnectionType.RS232;
                    comRadio.DeviceInfo.ConnectionInfo.AuthInfo = new AuthenticationInfo();
                    comRadio.DeviceInfo.Family = ProductFamily.PCR;

                    if (isNgch)
                    {
                        comRadio.DeviceInfo.Family = ProductFamily.NGCH;
                    }

                    if (isAstro)
                    {
                        comRadio.DeviceInfo.Family = ProductFamily.ASTRO;
                    }

                    // Setting radioState on a TetraRS232Device also copies the state into its
                    // DeviceInfo.RadioState.
                    comRadio.Active = true;
                    comRadio.radioState = RadioState.CLIENT_PRESENT;
                }
                else
                {
                    // An unsuccessful device is marked inactive but is never returned, because the
                    // check below turns it into null.
                    comRadio.Active = false;
                }
            }
            else
            {
                throw new CommonException(CommonErrorCode.RadioNotFoundInCache);
            }

            // Both failure paths return null, so a non-null result is always an active device in
            // CLIENT_PRESENT.
            if(!isSuccess)
            {
                return null;
            }
            return comRadio;
        }

        /// <summary>
        /// remove RS232 radio
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <returns></returns>
        public bool RemoveRadio(DeviceInfo deviceInfo)
        {
            // Unlike CreateRadio, which returns null for the same input, an empty RadioID throws
            // here.
            if (string.IsNullOrEmpty(deviceInfo.RadioID))
            {
                throw new CommonException(CommonErrorCode.RadioNotFoundInCache);
            }

            // The lookup is by RadioID. That ID must match the one the device currently carries,
            // which ConstructUARTInfo rewrites to the "UART_PIPE_" unique location.
            ITorlalioDevice radio = _communicationManager.GetDevice(deviceInfo.RadioID);

            // An unknown ID or a non-RS232 device returns false. A match is only deactivated here;
            // its next CloseSession removes it from the manager.
            if (radio != null && radio.DeviceInfo.ConnectionInfo.ConnectionType == ConnectionType.RS232)
            {
                radio.Active = false;
                return true;
            }
            return false;
        }
        #endregion
    }
}
