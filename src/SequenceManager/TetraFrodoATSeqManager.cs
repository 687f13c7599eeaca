/*
 * Adapts the inherited AT sequence manager to one device type. Mode switches return without
 * waiting, and a few general commands are handled. A CPU ID is made up when the device info has
 * none. GeneralOperation turns the input buffer into a typed value where a command needs one, runs
 * the matching operation and serializes its result. Failures are logged to the transport logger
 * and the comm logger, then surface as CCustomException. CpuID reads and writes the shared DevInfo
 * under PropertyLock.
 */
using System;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.TetraMessage;
using Pritatro.Common.Communication.TetraUtility;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.DeviceDiscovery;

namespace Pritatro.Common.Communication.SequenceManager
{
    public class TetraFrodoATSeqManager : TetraBMPATSeqManager
    {
        public TetraFrodoATSeqManager(ICommunicationPipe transport, DeviceInfo devInfo) : base(transport, devInfo) { }

        /// <summary>
        /// Switch the radio to the given mode without waiting.
        /// </summary>
        /// <param name="mode"></param>
        /// <exception cref="CCustomException" />
        public override void SwitchRadioMode(DeviceMode mode)
        {
            SwitchModeNoWait(mode);
        }

        public override void GeneralOperation(TetraGeneralCommandCode commandCode, byte[] inputBuffer, out byte[] outputBuffer)
        {
            // An out parameter must be assigned on every path, so the open and close commands
            // leave it null.
            outputBuffer = null;
            try
            {
                switch (commandCode)
                {
                    case TetraGeneralCommandCode.Reset_Radio_To_Prog_Mode:
                        {
                            // The buffer must deserialize to a bool; any other payload makes the
                            // cast throw, which the generic handler wraps as GENERIC_ERROR.
                            bool validateRadio = (bool)DeserializeBinary(inputBuffer);
                            CommRC rc = ATResetRadioToProgMode(validateRadio);
                            // The return code goes back to the caller in the output buffer instead
                            // of being thrown.
                            outputBuffer = SerializeBinary(rc);
                            break;
                        }
                    case TetraGeneralCommandCode.Open_Pipe_Device:
                        OpenPipe();
                        break;
                    case TetraGeneralCommandCode.Close_Pipe_Device:
                        ClosePipe();
                        break;

                    default:
                        {
                            // Unlisted codes go through the CCustomException handler below, so
                            // they are logged and rethrown unchanged.
                            throw new CCustomException(CommRC.CI_NOT_IMPLEMENTED.ToString());
                        }
                }
            }
            catch (CCustomException customEx)
            {
                TransportLogger.Error(customEx, (Profile as TetraRadioProfile).Path, customEx.ErrorID);
                // Add To CommLogger
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(customEx, customEx.ErrorID);
                // This handler comes before the generic one, so custom errors keep their ErrorID
                // and stack and are not wrapped a second time.
                throw;
            }
            catch (Exception ex)
            {
                TransportLogger.Error(ex, (Profile as TetraRadioProfile).Path, "Generic exception");
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
                throw new CCustomException(CommRC.GENERIC_ERROR.ToString(), "Generic exception", ex);
            }
        }

        /// <summary>
        /// Frodo has fake CPU ID 
        /// </summary>
        public override string CpuID
        {
            get
            {
                lock (PropertyLock)
                {
                    TetraDeviceInfo da = DevInfo as TetraDeviceInfo;
                    // For example, a PhysicalLocation of "3" gives "Fake3". The value is stored in
                    // DevInfo, so later reads return the same ID until the setter replaces it.
                    if (string.IsNullOrEmpty(da.CpuID))
                    {
                        da.CpuID = @"Fake" + Profile.PhysicalLocation;
                    }
                    return da.CpuID;
                }
            }
            set
            {
                lock (PropertyLock)
                {
                    (DevInfo as TetraDeviceInfo).CpuID = value;
                }
            }
        }
    }
}
