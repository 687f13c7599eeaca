using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;
using System.Linq;
using Pritatro.Common.Communication.TetraUtility;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.TetraMessage;

namespace Pritatro.Common.Communication.CommunicationManager
{
    using NativeMethods = Pritatro.Common.Communication.DeviceDiscovery.NativeMethods;

    #region RadioCreatorUtility
    /// <summary>
    /// It is RadioCreatorUtility
    /// </summary>
    public class RadioCreatorUtility
    {
        /// <summary>
        /// Factory that builds the pipe for each radio. Every Create method asks it for a pipe and,
        /// on success, hands that pipe to the radio instance.
        /// </summary>
        private readonly ICommunicationPipeFactory _communicationPipeFactory;

        public RadioCreatorUtility(ICommunicationPipeFactory communicationPipeFactory)
        {
            _communicationPipeFactory = communicationPipeFactory;
        }

        #region The processes to download kernel images
        /// <summary>
        /// Create legacy radio
        /// </summary>
        /// <param name="radio">out: radio instance if creating sucessfully </param>
        /// <param name="hwProfile">in: hw profile of this radio</param>
        /// <param name="bCHRadio">in: is this hw profile describe a CH</param>
        /// <param name="state">in and out: status of the radio creator </param>
        /// <param name="bStandaloneCH">out: returned whether the Th and CH are standalone or not 
        /// : this is valid only when the Hw Profile describes a CH radio </param>
        /// <returns></returns>
        public bool CreateSingleLegacyRadio(
            TetraVComDevice radio,
            IRadioProfile hwProfile,
            bool bCHRadio,
            ref RadioCreatorState state,
            out bool bStandaloneCH)
        {
            //must init this return value
            bStandaloneCH = false;
            if (radio == null)
            {
                CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.CreateSingleLegacyRadio: radio instance is null");
                return false;
            }
            if (hwProfile == null)
            {
                CommLoggerManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.CreateSingleLegacyRadio: hwProfile is null");
                return false;
            }

            //The return flag
            bool bOK = false;
            bool bDeviceOK = true;

            // Parse radio node.  There are three tasks.
            // a) Attempt to open the kernal image specified with in the radio node.
            // b) If a) succeeds then attempt to download the kernel image to the radio node.
            // c) If b) succeeds then attempt to parse the returned VID/PIDs and the hardware id.
            TetraRadioProfile tr = hwProfile as TetraRadioProfile;

            // Extract the radio locate info from tr
            InitDeviceInfo(radio.DeviceInfo,hwProfile);

            // each time check the return value, before go to the next step.

            ICommunicationPipe transport = _communicationPipeFactory.CreateCommunicationPipe(radio.DeviceInfo, RadioOperation.Unknown);
            if (transport == null)
            {
                CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.CreateSingleLegacyRadio: can't create communication pipe");
                return false;
            }

            TetraCommPipe commPipe = transport as TetraCommPipe;

            // Here make sure that the Gemstone PID0100 module 802B/s case and eblocj's case that if we put series of Gemstone repeater
            // modules in eBlock, we can identify the 802B s series repeaters from Gemstone repeaters.
            // the 802B series repeators don't have display and keypad.
            // we need delay the port open for this Gemstone repeater until its usb connection has setup
            // otherwise, if we open the port now, this Gemstone repeater's usb connection has not built yet.
            // we may fail to acknowledge it's a patriot repeater.

            if (tr.PID.Equals("0100", StringComparison.InvariantCultureIgnoreCase) && TetraCommConstants.IsCPSInTestMode())
            {
                Thread.Sleep(6 * 1000);
            }

            // A port that fails to open puts the state back to IDLE, so the next call starts over
            // instead of resuming from INIT.
            if (!commPipe.OpenPort())
            {
                // failed
                state = RadioCreatorState.IDLE;
                TransportLogger.WriteInfo(tr.Path, "RadioCreatorUtility.CreateSingleLegacyRadio: Failed to open the transport");
                CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.CreateSingleLegacyRadio: Failed to open the transport : {0}", tr.Path);
                bDeviceOK = false;
            }
            if (bDeviceOK)
            {
                // This is a two-call state machine. In IDLE the call reads the mode and starts the
                // kernel download, leaving the state at INIT. In INIT the next call only asks for
                // an ACK from the booted kernel.
                switch (state)
                {
                    case RadioCreatorState.IDLE:
                        state = RadioCreatorState.INIT;

                        // Start downloading  ---------------------------------
                        DeviceMode devMode = DeviceMode.INVALID;
                        string kernelFile = string.Empty;
                        bool tm = false;
                        if (bCHRadio)
                        {
                            tm = GetOmapDevProperties(transport, hwProfile, out kernelFile, out devMode);
                        }
                        else
                        {
                            tm = GetPatriotDevProperties(transport, hwProfile, out kernelFile, out devMode);
                        }

                        if (!tm)
                        {
                            state = RadioCreatorState.IDLE;
                            string msg = "RadioCreatorUtility.CreateSingleLegacyRadio: Failed to get the device properties for " + GetRadioInfoInDetail(hwProfile);
                            TransportLogger.WriteInfo(tr.Path, "RadioCreatorUtility.CreateSingleLegacyRadio: Failed to get the device properties");
                            CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error(msg);
                        }
                        else
                        {
                            kernelFile = Path.Combine(TetraCommConstants.CommKernelDir, kernelFile);

                            // The mode is stored on the profile before GetBaseHwID and SetBaseHwID
                            // run, because both of them skip their work when the mode is UNKNOWN.
                            hwProfile.DeviceMode = devMode;

                            // After a successful kernel download, bOK stays false and the port is
                            // closed. The state remains INIT so the caller can call again once the
                            // radio has booted.
                            if (devMode == DeviceMode.KERNEL)
                            {
                                SRecord record = new SRecord();
                                if (!record.LoadFromFile(kernelFile))
                                {
                                    state = RadioCreatorState.IDLE;
                                    string msg = "RadioCreatorUtility.CreateSingleLegacyRadio: Failed to load the kernel file for " + GetRadioInfoInDetail(hwProfile);
                                    TransportLogger.WriteInfo(tr.Path, "RadioCreatorUtility.CreateSingleLegacyRadio: Failed to load the kernel file of " + kernelFile);
                                    CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error(msg);
                                }
                                else
                                {
                                    // JMP to the entry point for CH kernel S-Record 200000h for 0204
                                    Rce rce = new Rce { Transport = transport };
                                    if (!rce.DownloadImage(record.Image))
                                    {
                                        state = RadioCreatorState.IDLE;
                                        string msg = "RadioCreatorUtility.CreateSingleLegacyRadio: Failed to download kernel for " + GetRadioInfoInDetail(hwProfile);
                                        TransportLogger.WriteInfo(tr.Path, "RadioCreatorUtility.CreateSingleLegacyRadio: Failed to download kernel");
                                        CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error(msg);
                                    }
                                }
                            }
                            else
                            {
                                // Done downloading ---------------------------------
                                if (bCHRadio)
                                {
                                    // add one delay here to make sure that the AIS command will arrive at CH after it's kernel boot up.
                                    Thread.Sleep(200);
                                }
                                // Any mode other than KERNEL ends this round, so the state goes
                                // back to IDLE.
                                state = RadioCreatorState.IDLE;
                                if (devMode == DeviceMode.APP)
                                {
                                    // we can temporarily treat the radio from UI as OK if we can get the hardware id
                                    // the true value can be updated in further operation, for example: When we read
                                    // personality
                                    ushort hwid = 0;
                                    // A radio whose hardware ID maps to the GEMSTONE CPU type is
                                    // rejected on this path, and its port is closed.
                                    if (GetBaseHwID(transport, hwProfile, out hwid) && TetraUtil.GetCpuTypeViaHwId((uint)hwid) != CPUType.GEMSTONE)
                                    {
                                        bOK = true;
                                        SetBaseHwID(commPipe, hwProfile);
                                        if (bCHRadio)
                                        {
                                            if (IsStandalone(commPipe))
                                            {
                                                bStandaloneCH = true;
                                            }
                                        }

                                        // As it can't get updated when the radio keeps in restling mode, set it to normal app mode.
                                        hwProfile.DeviceMode = DeviceMode.APP;
                                    }
                                }
                                else
                                {
                                    bOK = true;
                                }
                            } // end if devStatus.IsKernelMode()
                        } // We got the device properties
                        break;
                    case RadioCreatorState.INIT:
                        if (bCHRadio)
                        {
                            // add one delay here to make sure that the AIS command will arrive at CH after it's kernel boot up.
                            Thread.Sleep(200);
                        }
                        // The INIT state always returns to IDLE, whether or not the ACK arrives,
                        // so a missing ACK makes the next call start the whole sequence again.
                        if (GetRadioACK(commPipe, false))
                        {
                            bOK = true;
                            SetBaseHwID(commPipe, hwProfile);
                            if (bCHRadio)
                            {
                                if (IsStandalone(transport))
                                {
                                    bStandaloneCH = true;
                                }
                            }
                        }
                        // here, we only know the radio has alreay got kernel downloaded in back ground
                        // we don't know if the Hardware Id can be retrieved from the radio

                        // As it can't get updated when the radio keeps in restling mode, set it to normal app mode.
                        hwProfile.DeviceMode = DeviceMode.APP;

                        state = RadioCreatorState.IDLE;
                        break;
                    default:
                        break;

                }// end of switch(state)

                // The pipe belongs to the radio only when creation succeeds. Every other path that
                // reaches here closes it, so no open port is left without an owner.
                if (bOK)
                {
                    radio.CommPipe = transport;
                }
                else
                {
                    commPipe.ClosePort();
                }
            } // end if bDeviceOK
            return bOK;

        }

        /// <summary>
        /// Create single frodo radio
        /// </summary>
        /// <param name="radio">out: the radio instance if craeting sucessfully</param>
        /// <param name="hwProfile">in: the hw profile of the radio to create</param>
        /// <returns>the result of radio creating</returns>
        public bool CreateSingleFrodoRadio(TetraVComDevice radio, IRadioProfile hwProfile)
        {
            if (radio == null)
            {
                CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.CreateSingleFrodoRadio: radio is null");
                return false;
            }
            if (hwProfile == null)
            {
                CommLoggerManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.CreateSingleFrodoRadio: hwProfile is null");
                return false;
            }

            //The return flag
            bool bDeviceOK = true;
            bool bOK = false;

            // Extract the radio locate info from tr
            TetraRadioProfile tr = hwProfile as TetraRadioProfile;

            InitDeviceInfo(radio.DeviceInfo,hwProfile);

            // Parse radio node.  There are three tasks.
            // a) Attempt to open the kernal image specified with in the radio node.
            // b) If a) succeeds then attempt to download the kernel image to the radio node.
            // c) If b) succeeds then attempt to parse the returned VID/PIDs and the hardware id.
            // Begin code parsing radio node
            // Each time check the return value, before go to the next step.
            ICommunicationPipe transport = _communicationPipeFactory.CreateCommunicationPipe(radio.DeviceInfo, RadioOperation.Unknown);
            if (transport == null)
            {
                CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.CreateSingleFrodoRadio: can't create communication pipe");
                return false;
            }
            TetraCommPipe commPipe = transport as TetraCommPipe;

            if (!commPipe.OpenPort())
            {
                TransportLogger.WriteInfo(tr.Path, "RadioCreatorUtility.CreateSingleFrodoRadio: Failed to open the transport");
                CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.CreateSingleFrodoRadio: Failed to open the transport : {0}", tr.Path);
                // failed open port
                bDeviceOK = false;
            }
            if (bDeviceOK)
            {
                // A PID containing 9011 is accepted without any status query, and its mode is set
                // to UNKNOWN. That mode later makes the hardware-ID helpers skip this radio.
                if (hwProfile.PID.Contains("9011"))
                {
                    hwProfile.DeviceMode = DeviceMode.UNKNOWN;
                    bOK = true;
                }
                else
                {
                    TetraMsgOpResult opResult = TetraMsgOpResult.Fail;
                    byte bStatus = 0;
                    SBEPStatus sbepMsg = new SBEPStatus(commPipe);
                    sbepMsg.ExecuteMessage();
                    opResult = sbepMsg.OperationResult;
                    bStatus = sbepMsg.Status;
                    if (opResult == TetraMsgOpResult.Success)
                    {
                        // Only status 0x00 goes on to the hardware-ID check. Any other successful
                        // status is logged and treated as a failure.
                        if (bStatus == 0x00)
                        {
                            // need double confirm the radio kernel has downloaded 
                            SBEPGetHwID hwIdMsg = new SBEPGetHwID(commPipe);
                            hwIdMsg.ExecuteMessage();
                            if (hwIdMsg.OperationResult != TetraMsgOpResult.Success)
                            {
                                CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.CreateSingleFrodoRadio: Can't Get Radio Hardware ID for " + hwProfile.PhysicalLocation);
                            }
                            else
                            {
                                GemstoneRadioType type = GemstoneRadioType.INVALID;
                                type = TetraUtil.GetGemstoneRadioType(hwIdMsg.HwID);
                                // GPS receivers and BMP modems belong to
                                // CreateSingleGemstoneBMPRadio, so they are turned away here. That
                                // method does the reverse and rejects FRODO.
                                if (type == GemstoneRadioType.GEMSTONE_GPS_RECEIVER || type == GemstoneRadioType.GEMSTONE_BMP_MODEM)
                                {
                                    commPipe.ClosePort();
                                    return false;
                                }
                                else if (type == GemstoneRadioType.FRODO)
                                {
                                    tr.HardwareIdIsValid = true;
                                }
                                else
                                {
                                    TransportLogger.WriteInfo((hwProfile as TetraRadioProfile).Path, "RadioCreatorUtility.CreateSingleFrodoRadio: This radio hardware Id: {0:D} is not valid", hwIdMsg.HwID);
                                    CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.CreateSingleFrodoRadio: This radio hardware Id: {0:D} is not valid", hwIdMsg.HwID);
                                }
                                // An unrecognised hardware ID is logged but the radio is still
                                // accepted. Only HardwareIdIsValid is left unset.
                                hwProfile.DeviceMode = DeviceMode.APP;
                                bOK = true;
                            }
                        }
                        else
                        {
                            string msg = "RadioCreatorUtility.CreateSingleFrodoRadio: Invalid status code {0} for " + GetRadioInfoInDetail(hwProfile);
                            TransportLogger.WriteInfo(tr.Path, string.Format("RadioCreatorUtility.CreateSingleFrodoRadio: Invalid status code {0}", bStatus));
                            CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error(msg, bStatus);
                        }
                    }
                    else
                    {
                        string msg = "RadioCreatorUtility.CreateSingleFrodoRadio: Failed to get the StatusReplay for " + GetRadioInfoInDetail(hwProfile);
                        TransportLogger.WriteInfo(tr.Path, "RadioCreatorUtility.CreateSingleFrodoRadio: Failed to get the StatusReplay");
                        CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error(msg);
                    }
                }// end if (hwProfile.PID.Contains(...))
            } // end if (bDeviceOK)

            if (bOK)
            {
                radio.CommPipe = transport;
            }
            else
            {
                commPipe.ClosePort();
            }
            return bOK;
        }

        /// <summary>
        /// Create single GemstoneBMP radio
        /// </summary>
        /// <param name="radio">out: the radio instance if craeting sucessfully</param>
        /// <param name="hwProfile">in: the hw profile of the radio to create</param>
        /// <returns>the result of radio creating</returns>
        public bool CreateSingleGemstoneBMPRadio(TetraVComDevice radio, IRadioProfile hwProfile)
        {
            if (radio == null)
            {
                CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.CreateSingleGemstoneBMPRadio: radio is null");
                return false;
            }
            if (hwProfile == null)
            {
                CommLoggerManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.CreateSingleGemstoneBMPRadio: hwProfile is null");
                return false;
            }

            //The return flag
            bool bDeviceOK = true;
            bool bOK = false;

            // Extract the radio locate info from tr
            TetraRadioProfile tr = hwProfile as TetraRadioProfile;

            InitDeviceInfo(radio.DeviceInfo,hwProfile);

            // Parse radio node.  There are three tasks.
            // a) Attempt to open the kernal image specified with in the radio node.
            // b) If a) succeeds then attempt to download the kernel image to the radio node.
            // c) If b) succeeds then attempt to parse the returned VID/PIDs and the hardware id.
            // Begin code parsing radio node
            // Each time check the return value, before go to the next step.
            ICommunicationPipe transport = _communicationPipeFactory.CreateCommunicationPipe(radio.DeviceInfo, RadioOperation.Unknown);
            if (transport == null)
            {
                CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.CreateSingleGemstoneBMPRadio: can't create communication pipe");
                return false;
            }
            TetraCommPipe commPipe = transport as TetraCommPipe;

            if (!commPipe.OpenPort())
            {
                TransportLogger.WriteInfo(tr.Path, "RadioCreatorUtility.CreateSingleGemstoneBMPRadio: Failed to open the transport");
                CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.CreateSingleGemstoneBMPRadio: Failed to open the transport : {0}", tr.Path);
                // failed open port
                bDeviceOK = false;
            }
            if (bDeviceOK)
            {
                // A PID of 9012 or 9013 is accepted only when the profile already says
                // GEMSTONE_BMP_MODEM; any other type is refused here.
                if (hwProfile.PID.Contains("9013") || hwProfile.PID.Contains("9012"))
                {
                    //this is a reserver Pair for Evasion repeater, the Rast repeater's code will pair with it to save some PC time 
                    if (tr.TetraRadioType == TetraRadioType.GEMSTONE_BMP_MODEM)
                    {
                        tr.DeviceMode = DeviceMode.UNKNOWN;
                        bOK = true;
                    }
                    else
                    {
                        bOK = false;
                    }
                }
                else
                {
                    TetraMsgOpResult opResult = TetraMsgOpResult.Fail;
                    byte bStatus = 0;
                    SBEPStatus sbepMsg = new SBEPStatus(commPipe);
                    sbepMsg.ExecuteMessage();
                    opResult = sbepMsg.OperationResult;
                    bStatus = sbepMsg.Status;
                    if (opResult == TetraMsgOpResult.Success)
                    {
                        if (bStatus == 0x00)
                        {
                            // need double confirm the radio kernel has downloaded 
                            SBEPGetHwID hwIdMsg = new SBEPGetHwID(commPipe);
                            hwIdMsg.ExecuteMessage();
                            if (hwIdMsg.OperationResult != TetraMsgOpResult.Success)
                            {
                                CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.CreateSingleGemstoneBMPRadio: Can't Get Radio Hardware ID for " + hwProfile.PhysicalLocation);
                            }
                            else
                            {
                                // verify the hardware ID 
                                // only allow "GEMSTONE_BMP_MODEM, GEMSTONE_GPS_RECEIVER" to be added.
                                GemstoneRadioType type = GemstoneRadioType.INVALID;
                                type = TetraUtil.GetGemstoneRadioType(hwIdMsg.HwID);
                                // A FRODO hardware ID is refused here and its port is closed,
                                // because FRODO radios are created by CreateSingleFrodoRadio.
                                if (type == GemstoneRadioType.FRODO)
                                {
                                    commPipe.ClosePort();
                                    return false;
                                }
                                else if (type == GemstoneRadioType.GEMSTONE_BMP_MODEM || type == GemstoneRadioType.GEMSTONE_GPS_RECEIVER)
                                {
                                    tr.HardwareIdIsValid = true;
                                }
                                else
                                {
                                    TransportLogger.WriteInfo((hwProfile as TetraRadioProfile).Path, "RadioCreatorUtility.CreateSingleGemstoneBMPRadio: This radio hardware Id: {0:D} is not valid", hwIdMsg.HwID);
                                    CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.CreateSingleFrodoRadio: This radio hardware Id: {0:D} is not valid", hwIdMsg.HwID);
                                }
                                hwProfile.DeviceMode = DeviceMode.APP;
                                bOK = true;
                            }
                        }
                        else
                        {
                            string msg = "RadioCreatorUtility.CreateSingleGemstoneBMPRadio: Invalid status code {0} for " + GetRadioInfoInDetail(hwProfile);
                            CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error(msg, bStatus);
                        }
                    }
                    else
                    {
                        string msg = "RadioCreatorUtility.CreateSingleGemstoneBMPRadio: Failed to get the StatusReplay for " + GetRadioInfoInDetail(hwProfile);
                        CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error(msg);
                    }
                }// end if (hwProfile.PID.Contains(...))
            } // end if (bDeviceOK)

            if (bOK)
            {
                radio.CommPipe = transport;
            }
            else
            {
                commPipe.ClosePort();
            }
            return bOK;
        }

        /// <summary>
        /// Create mass storage radio
        /// </summary>
        /// <param name="radio">out: the radio instance if craeting sucessfully</param>
        /// <param name="hwProfile">in: the hw profile of the radio to create</param>
        /// <returns>the result of radio creating</returns>
        public bool CreateMassStorageRadio(TetraVComDevice radio, IRadioProfile hwProfile)
        {
            if (radio == null)
            {
                CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.CreateMassStorageRadio: radio is null");
                return false;
            }
            if (hwProfile == null)
            {
                CommLoggerManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.CreateMassStorageRadio: hwProfile is null");
                return false;
            }

            // No port is opened for mass storage. The radio is only marked MASS_STORAGE, and it
            // never receives a CommPipe.
            hwProfile.DeviceMode = DeviceMode.MASS_STORAGE;

            return true;

        }
        #endregion

        #region Limited function set for paired transceiver

        /// <summary>
        /// Create a transceiver radio which is paired with a CM850 CH --for normal trs' case.
        /// </summary>
        /// <param name="radio">out: a TetraVComRadio instance</param>
        /// <param name="hwProfile">in: Hw profile of this radio</param>
        /// <param name="bFrodoRadio">out: whether the radio can be traced as a Frodo radio </param>
        /// <returns></returns>
        public bool CreateTransRadioPairedWithCH(TetraVComDevice radio, IRadioProfile hwProfile, out bool bFrodoRadio)
        {
            bFrodoRadio = false;
            if (radio == null)
            {
                CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.CreateTransRadioPairedWithCH: radio instance is null");
                return false;
            }
            if (hwProfile == null)
            {
                CommLoggerManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.CreateTransRadioPairedWithCH: hwProfile is null");
                return false;
            }

            //The return flag
            bool bOK = false;
            bool bDevPropertiesOK = true;
            string kernelFileName = string.Empty;
            DeviceMode devMode = DeviceMode.INVALID;

            TetraRadioProfile tr = hwProfile as TetraRadioProfile;
            // Extract the radio locate info from tr
            InitDeviceInfo(radio.DeviceInfo,hwProfile);

            // Parse radio node.  There are three tasks.
            // a) Attempt to open the kernal image specified with in the radio node.
            // b) If a) succeeds then attempt to download the kernel image to the radio node.
            // c) If b) succeeds then attempt to parse the returned VID/PIDs and the hardware id.
            // Begin code parsing radio node
            // Each time check the return value, before go to the next step.
            ICommunicationPipe transport = _communicationPipeFactory.CreateCommunicationPipe(radio.DeviceInfo, RadioOperation.Unknown);
            if (transport == null)
            {
                CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.CreateSingleLegacyRadio: can't create communication pipe");
                return false;
            }
            TetraCommPipe commPipe = transport as TetraCommPipe;

            if (!commPipe.OpenPort())
            {
                TransportLogger.WriteInfo(tr.Path, "RadioCreatorUtility.CreateTransRadioPairedWithCH: Failed to open the transport");
                CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.CreateTransRadioPairedWithCH: Failed to open the transport : {0}", tr.Path);
                // failed
                bDevPropertiesOK = false;
            }
            if (bDevPropertiesOK)
            {
                // This is the TR radio which like M20 mobile
                // Get ACK to make sure we are in the kernal mode...do that by calling down
                // on the ACK routine....
                GetRadioACK(transport, true);
                if (!GetNewPatriotDevProperties(transport, hwProfile, out kernelFileName, out devMode))
                {
                    string msg = "RadioCreatorUtility.CreateTransRadioPairedWithCH: Failed to get the device properties for " + GetRadioInfoInDetail(hwProfile);
                    TransportLogger.WriteInfo(tr.Path, "RadioCreatorUtility.CreateTransRadioPairedWithCH: Failed to get the device properties");
                    CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error(msg);
                    bDevPropertiesOK = false;
                }
            }

            if (bDevPropertiesOK)
            {
                kernelFileName = Path.Combine(TetraCommConstants.CommKernelDir, kernelFileName);

                hwProfile.DeviceMode = devMode;
            }


            // The kernel is loaded, downloaded and then acknowledged, and each step runs only if
            // the one before it succeeded. The slow ACK check gives the kernel up to 10 s to
            // answer.
            if (bDevPropertiesOK && devMode == DeviceMode.KERNEL)
            {
                // load the image
                SRecord record = new SRecord();
                if (!record.LoadFromFile(kernelFileName))
                {
                    TransportLogger.WriteInfo(tr.Path, "RadioCreatorUtility.CreateTransRadioPairedWithCH: Failed to load the kernel file of " + kernelFileName);
                    CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.CreateTransRadioPairedWithCH: Failed to load the kernel file : {0}", kernelFileName);
                    // failed
                    bDevPropertiesOK = false;
                }
                if (bDevPropertiesOK)
                {
                    // JMP to the entry point for CH kernel S-Record 200000h for 0204
                    Rce rce = new Rce { Transport = transport };
                    if (!rce.DownloadImage(record.Image))
                    {
                        TransportLogger.WriteInfo(tr.Path, "RadioCreatorUtility.CreateTransRadioPairedWithCH: Failed to download kernel to the radio");
                        CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.CreateTransRadioPairedWithCH: Failed to download kernel to the radio");
                        // failes
                        bDevPropertiesOK = false;
                    }
                }

                // by right, we should let the CH to wait until the kernel boot into app mode.
                if (bDevPropertiesOK && !GetRadioACK(transport, false))
                {
                    TransportLogger.WriteInfo(tr.Path, "RadioCreatorUtility.CreateTransRadioPairedWithCH: Failed to get tr kernel ack");
                    CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.CreateTransRadioPairedWithCH: Failed to get tr kernel ack");
                    // failed
                    bDevPropertiesOK = false;
                }
                if (bDevPropertiesOK)
                {
                    SetBaseHwID(transport, hwProfile);
                    // As it can't get updated when the radio keeps in restling mode, set it to normal app mode.
                    hwProfile.DeviceMode = DeviceMode.APP;
                }
            }

            // Clear the error flag to avoid the CHandTr case in sitting mode can't be added
            if (bDevPropertiesOK)
            {
                if (TransceiverIsFrodo(transport, hwProfile))
                {
                    bFrodoRadio = true;
                }
                bOK = true;
            }

            // If we have successfully get the operation mode of the radio, we can add this radio
            // otherwise it's normal
            if (bOK)
            {
                radio.CommPipe = transport;
            }
            else
            {
                commPipe.ClosePort();
            }
            return bOK;
        }

        /// <summary>
        /// Create a UART radio
        /// </summary>
        /// <param name="radio">out: the radio instance if craeting sucessfully</param>
        /// <param name="devInfo">info in: radio location, usbhub instance and usb hub port number</param>
        /// <param name="hwProfile">in: the hw profile of the radio to create</param>
        /// <param name="bFrodoRadio">out: whether the radio can be traced as a Frodo radio </param>
        /// <returns>the result of radio creating</returns>
        public bool CreateUARTRadio(TetraRS232Device radio, DeviceInfo devInfo, IRadioProfile hwProfile, out bool bFrodoRadio, out bool bGemstonePortableRadio)
        {
            bFrodoRadio = false;
            bGemstonePortableRadio = false;
            Rce m_rce = new Rce();

            //The return flag
            bool bOK = false;
            bool bDeviceOK = true;

            // Temp Port which will be used to get the connected radio device properties
            TetraCommPipe tempPort = null;

            // Extract the radio locate info from tr
            TetraRadioProfile tr = hwProfile as TetraRadioProfile;

            try
            {
                // Extract the radio locate info from tr
                InitDeviceInfo(devInfo,hwProfile);

                ICommunicationPipe transport = _communicationPipeFactory.CreateCommunicationPipe(devInfo, RadioOperation.Unknown);
                if (transport == null)
                {
                    CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.CreateSingleLegacyRadio: can't create communication pipe");
                    return false;
                }

                tempPort = transport as TetraCommPipe;
                // The read and write timeouts are set before the first SBEP exchange on the UART
                // pipe, giving 5 s to read and 3 s to write.
                tempPort.ReadTimeout = 5000;//five seconds
                tempPort.WriteTimeout = 3000;

                // Parse radio node.  There are three tasks.
                // a) Attempt to open the kernal image specified with in the radio node.
                // b) If a) succeeds then attempt to download the kernel image to the radio node.
                // c) If b) succeeds then attempt to parse the returned VID/PIDs and the hardware id.
                // Begin code parsing radio node
                // Each time check the return value, before go to the next step.

                DeviceMode devMode = DeviceMode.INVALID;
                string kernelFile = Path.Combine(TetraCommConstants.CommKernelDir, TetraCommConstants.PATRIOT_KERNEL_NAME);
                string miniKernelFile = Path.Combine(TetraCommConstants.CommKernelDir, TetraCommConstants.PATRIOT_MINI_KERNEL_NAME);

                // This check runs after InitDeviceInfo and after the pipe is created, both of
                // which already use hwProfile.
                if (hwProfile == null)
                {
                    CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.CreateUARTRadio: hwProfile is null");
                    bDeviceOK = false;
                }
                if (bDeviceOK && !tempPort.OpenPort())
                {
                    TransportLogger.WriteInfo(tr.Path, "RadioCreatorUtility.CreateUARTRadio: Failed to open the transport");
                    CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.CreateUARTRadio: Failed to open the transport : {0}", tr.Path);
                    // failed
                    bDeviceOK = false;
                }
                if (bDeviceOK)
                {
                    // GetUartDevProperties never returns false once it has a pipe and a profile. A
                    // failed status is read as KERNEL mode, so a radio that does not answer goes
                    // down the download path.
                    bDeviceOK = GetUartDevProperties(transport, hwProfile, true, out devMode);
                    hwProfile.DeviceMode = devMode;
                }
                if (!bDeviceOK)
                {
                    string msg = "RadioCreatorUtility.CreateUARTRadio: Failed to get the device properties.";
                    TransportLogger.WriteInfo(tr.Path, "RadioCreatorUtility.CreateUARTRadio: Failed to get the device properties");
                    CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error(msg);
                }

                ushort hwid = 0;
                // Valid PID and VIDS possible.
                if (bDeviceOK)
                {
                    m_rce.Transport = transport;
                    hwProfile.DeviceMode = devMode;
                }
                // if we met the mini kernel mode, go so the app mode;
                if (bDeviceOK && devMode == DeviceMode.KERNEL)
                {
                    // Now we will attempt to load the kernel image file....
                    SRecord record = new SRecord();
                    if (!record.LoadFromFile(miniKernelFile))
                    {
                        string msg = "RadioCreatorUtility.CreateUARTRadio: Failed to load the mini kernel file.";
                        TransportLogger.WriteInfo(tr.Path, "RadioCreatorUtility.CreateUARTRadio: Failed to load the kernel file of " + kernelFile);
                        CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error(msg);
                        // failed
                        bDeviceOK = false;
                    }
                    if (bDeviceOK && !m_rce.DownloadUartMiniKernelImage(record.Image))
                    {
                        string msg = "RadioCreatorUtility.CreateUARTRadio: Failed to download mini kernel.";
                        TransportLogger.WriteInfo(tr.Path, "RadioCreatorUtility.CreateUARTRadio: Failed to download kernel");
                        CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error(msg);
                        // failed
                        bDeviceOK = false;
                    }
                    if (bDeviceOK)
                    {
                        Thread.Sleep(50);

                        if (!record.LoadFromFile(kernelFile))
                        {
                            string msg = "RadioCreatorUtility.CreateUARTRadio: Failed to load the kernel file.";
                            TransportLogger.WriteInfo(tr.Path, "RadioCreatorUtility.CreateUARTRadio: Failed to load the kernel file of " + kernelFile);
                            CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error(msg);
                            // failed
                            bDeviceOK = false;
                        }
                    }
                    if (bDeviceOK && !m_rce.DownloadUartPatriotKernelImage(record.Image))
                    {
                        string msg = "RadioCreatorUtility.CreateUARTRadio: Failed to download kernel.";
                        TransportLogger.WriteInfo(tr.Path, "RadioCreatorUtility.CreateUARTRadio: Failed to download kernel");
                        CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error(msg);
                        // failed
                        bDeviceOK = false;
                    }
                    if (bDeviceOK)
                    {
                        // The status is checked again after 3 s of boot time. Only an APP reply
                        // makes this path succeed.
                        Thread.Sleep(3000);//by default, the radio will boot for 3 seconds
                        bDeviceOK = GetUartDevProperties(tempPort, hwProfile, true, out devMode);
                        if (bDeviceOK && devMode == DeviceMode.APP)
                        {
                            hwProfile.DeviceMode = DeviceMode.APP;
                            bOK = true;
                        }
                    }
                }
                else if (bDeviceOK && devMode == DeviceMode.APP)
                {
                    //check hardware id, if does not support TETRA, just return error
                    hwProfile.DeviceMode = DeviceMode.APP;

                    // Check Hardware ID
                    // Is this different from a gemstone frodo?  If it does not return valid VID the send GetFrodoHwID if it 
                    // exists we know its a gemstone factory UART...which will not be connectable by the tool....

                    bDeviceOK = GetBaseHwID(transport, hwProfile, out hwid);

                    // In APP mode, success needs only the hardware-ID read. The CPU and Gemstone
                    // type checks below just set the out flags and the valid marker.
                    if (bDeviceOK)
                    {
                        bOK = true;
                        CPUType cpu = TetraUtil.GetCpuTypeViaHwId((uint)hwid);

                        // only for gemstone radio and frodo, this verification is meaningful, because the two base hw id exist
                        //if valid, the base hw id series is  0x1600-->0x1620
                        if (cpu == CPUType.GEMSTONE)
                        {
                            GemstoneRadioType gtype = TetraUtil.GetGemstoneRadioType(hwid);
                            if (gtype == GemstoneRadioType.FRODO)
                            {
                                bFrodoRadio = true;
                            }
                            else if (gtype == GemstoneRadioType.GEMSTONE_BMP_MODEM || gtype == GemstoneRadioType.GEMSTONE_GPS_RECEIVER)
                            {
                                bGemstonePortableRadio = true;
                            }
                            else // for FRODO, the order of 2nd triplet of PID and VID are 901<->9010, if the PID is 9010, treat it as FRODO
                            {
                                if (hwProfile.PID.Equals("9010", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    bFrodoRadio = true;
                                }
                            }
                        }

                        if (cpu != CPUType.TTWP)
                        {
                            // If this Radio  includes FRODO UARTCCB, please move it to CH's side, PAI and Personality are grouped in GUI side, not the block side
                            tr.HardwareIdIsValid = true;
                        }
                    }
                }

                // for GenStone CCB, we will not go in below code
                if (devMode == DeviceMode.APP && !hwProfile.PID.Equals("9010", StringComparison.InvariantCultureIgnoreCase))
                {
                    SetBaseHwID(transport, hwProfile);
                }
                // The radio is given the pipe even when bOK is false, and the finally block below
                // always closes the port. The radio therefore keeps a pipe that is closed.
                radio.CommPipe = transport;
            }// end of try
            finally
            {
                // This runs whether the method returns or throws, so the profile is always
                // attached to the radio and the temporary port is always closed.
                radio.Profile = tr;
                if (tempPort != null)
                {
                    tempPort.ClosePort();
                }
            }

            return bOK;
        }

        /// <summary>
        /// Get the new patriot device properties 
        /// according to the kernle, stratPatriot.exe and Decoder_FOH_USBUARTDownloadDll.dll code
        /// </summary>
        /// <param name="transport">the CommunicationPipe </param>
        /// <param name="hwProfile">the hw profile of the component on the node</param>
        /// <param name="kernelFileName">kernel file name</param>
        /// <param name="deviceMode">The patriot operation mode</param>
        /// <returns>the result of getting device properties</returns>
        private bool GetPatriotDevProperties(ICommunicationPipe transport, IRadioProfile hwProfile, out string kernelFileName, out DeviceMode deviceMode)
        {
            kernelFileName = string.Empty;
            deviceMode = DeviceMode.INVALID;
            if (transport == null)
            {
                CommLoggerManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.GetPatriotDevProperties: The transport is null");
                return false;
            }
            if (hwProfile == null)
            {
                CommLoggerManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.GetPatriotDevProperties: The hwProfile is null");
                return false;
            }
            if (string.IsNullOrEmpty(hwProfile.VID) || string.IsNullOrEmpty(hwProfile.PID))
            {
                CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.GetPatriotDevProperties: The PID/VID is null");
                return false;
            }

            bool bOK = true;

            // A PID containing 0100 skips the status query. It returns UNKNOWN with no kernel
            // file, and this still counts as success.
            if (hwProfile.PID.Contains("0100"))
            {
                deviceMode = DeviceMode.UNKNOWN;
                kernelFileName = string.Empty;
                return bOK;
            }

            // If the radio answers the status request, it is already running, so it is reported as
            // APP and no kernel is downloaded.
            SBEPStatus sbepMsg = new SBEPStatus(transport, true);
            sbepMsg.ExecuteMessage();
            if (sbepMsg.OperationResult == TetraMsgOpResult.Success)
            {
                // download the Patriot kernel again, so that the radio can work under new 
                // regulation for trunking network ID
                deviceMode = DeviceMode.APP;
                kernelFileName = TetraCommConstants.PATRIOT_KERNEL_NAME;
                return bOK;
            }
            // this issue may cause some radios work incorrect as the GetStatusReplay retrieved at first time does not expected
            // For example: In Addition case normally following below steps: Reset CH -> Add CH and TR -> Set PEI personality , the tr show be back to App mode if it is in kernel mode at beginning. 
            // but if we load kernel first and retrieve some information, it's possible that the cps can't see mand and can't set PEI personality before reset CH and reset CH and TR;
            bool bMtiDetected = false;
            TetraRadioProfile tr = hwProfile as TetraRadioProfile;
            // The USB diagnosis tells apart a radio that has already had its kernel and needs no
            // second download. Only when the radio is flashstrap and no MTI is detected is it
            // reported as APP.
            bool bRet = USBDiagnose.IsFlashstrapRadio(tr.USBHubInstance, tr.USBHubPortNumber, tr.Path, out bMtiDetected);
            // Optimize to make sure that download kernel for Patriot radio only once, 
            // because when we detect it's in kernel mode, but the radio has kernel downloaded and is going to reset or about to power off, the SetPEI may cause CH abnormal directly.
            if (bRet && !bMtiDetected)
            {
                string msg = "The radio has been downloaded kernel, no need to download twice!";
                TransportLogger.WriteInfo(tr.Path, msg);
                deviceMode = DeviceMode.APP;
            }
            else
            {
                // always reset the CH even it's out of reseting and no harm to the trs
                deviceMode = DeviceMode.KERNEL;
            }


            kernelFileName = TetraCommConstants.PATRIOT_KERNEL_NAME;


            return bOK;
        }

        /// <summary>
        /// Get the device properties for UART
        /// </summary>
        /// <param name="transport">the CommunicationPipe </param>
        /// <param name="hwProfile">the hw profile of the component on the node</param>
        /// <param name="bQuickCheck">quickly check the device mode </param>
        /// <param name="deviceMode">device mode</param>
        /// <returns>the result of getting device properties</returns>
        private bool GetUartDevProperties(ICommunicationPipe transport, IRadioProfile hwProfile, bool bQuickCheck, out DeviceMode deviceMode)
        {
            deviceMode = DeviceMode.INVALID;
            if (transport == null)
            {
                CommLoggerManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.GetPatriotDevProperties: The transport is null");
                return false;
            }
            if (hwProfile == null)
            {
                CommLoggerManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.GetPatriotDevProperties: The hwProfile is null");
                return false;
            }

            //Support External UART radio
            bool bOK = true;

            (transport as TetraCommPipe).BaudRate = TetraCommConstants.BAUD_RATE_SBEP;
            SBEPStatus sbepMsg = new SBEPStatus(transport, bQuickCheck);
            sbepMsg.OperationFlag = 0;
            sbepMsg.ExecuteMessage();
            if (sbepMsg.OperationResult == TetraMsgOpResult.Success)
            {
                // in CPS 12.15 we use the application code image as task_uart_av.abs
                // the backward compatiblity will be in the long-term to avoid too much development code)
                deviceMode = DeviceMode.APP;
                return bOK;
            }
            else
            {
                deviceMode = DeviceMode.KERNEL;
                return bOK;
            }
        }

        /// <summary>
        /// Get the new patriot device properties 
        /// according to the kernel, stratPatriot.exe and Decoder_FOH_USBUARTDownloadDll.dll code
        /// </summary>
        /// <param name="transport">the CommunicationPipe </param>
        /// <param name="hwProfile">the hw profile of the component on the node</param>
        /// <param name="kernelFileName">kernel file name</param>
        /// <param name="deviceMode">The patriot operation mode</param>
        /// <returns>the result of getting device properties</returns>
        private bool GetNewPatriotDevProperties(ICommunicationPipe transport, IRadioProfile hwProfile, out string kernelFileName, out DeviceMode deviceMode)
        {
            kernelFileName = string.Empty;
            deviceMode = DeviceMode.INVALID;
            if (transport == null)
            {
                CommLoggerManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.GetPatriotDevProperties: The transport is null");
                return false;
            }
            if (hwProfile == null)
            {
                CommLoggerManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.GetPatriotDevProperties: The hwProfile is null");
                return false;
            }
            if (string.IsNullOrEmpty(hwProfile.VID) || string.IsNullOrEmpty(hwProfile.PID))
            {
                CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.GetPatriotDevProperties: The PID/VID is null");
                return false;
            }

            bool bOK = true;

            // A profile already marked UNKNOWN is passed through without querying the radio.
            if (hwProfile.DeviceMode == DeviceMode.UNKNOWN)
            {
                deviceMode = DeviceMode.UNKNOWN;
                kernelFileName = string.Empty;
                return bOK;
            }

            SBEPStatus sbepMsg = new SBEPStatus(transport, true);
            sbepMsg.ExecuteMessage();
            if (sbepMsg.OperationResult == TetraMsgOpResult.Success)
            {
                deviceMode = DeviceMode.APP;
                kernelFileName = TetraCommConstants.PATRIOT_RF_KERNEL_NAME;
                return bOK;
            }
            else
            {
                // bundle kernel to radio which come from factory, these radio may not be ready for true patriot kernel(not factory programmed) and GBS.
                deviceMode = DeviceMode.KERNEL;
                kernelFileName = TetraCommConstants.PATRIOT_RF_KERNEL_NAME;
                return bOK;
            }
        }

        /// <summary>
        /// Get the omap device properties
        /// </summary>
        /// <param name="transport">the CommunicationPipe </param>
        /// <param name="hwProfile">the hw profile of the component on the node</param>
        /// <param name="kernelFileName">kernel file name</param>
        /// <param name="deviceMode">The patriot operation mode</param>
        /// <returns>the result of getting device properties</returns>
        private bool GetOmapDevProperties(ICommunicationPipe transport, IRadioProfile hwProfile, out string kernelFileName, out DeviceMode deviceMode)
        {
            kernelFileName = string.Empty;
            deviceMode = DeviceMode.INVALID;

            if (transport == null)
            {
                CommLoggerManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.GetOmapDevProperties: The transport is null");
                return false;
            }
            if (hwProfile == null)
            {
                CommLoggerManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.GetOmapDevProperties: The hwProfile is null");
                return false;
            }
            if (string.IsNullOrEmpty(hwProfile.VID) || string.IsNullOrEmpty(hwProfile.PID))
            {
                CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.GetOmapDevProperties: The PID/VID is null");
                return false;
            }

            bool bOK = true;

            SBEPStatus sbepMsg = new SBEPStatus(transport, true);
            sbepMsg.ExecuteMessage();
            // Only a successful status reply is decoded. If the status request fails, the mode is
            // UNKNOWN with no kernel file and the method still returns true, so the caller takes
            // the non-kernel branch.
            if (sbepMsg.OperationResult == TetraMsgOpResult.Success)
            {
                // There is a list of THals in latest gemstone and tetra SBEP:
                // 1. Bootstrap app mode (LSB is 1) success, we give 0xE1, 11100001, refer to InitializeStatus
                // 2. Bootstrap App Mode (LSB is 1) failure 0x01, 
                // 3. Bootstrap ROM Mode (LSB is 0) success,set the MSB to 1 standling kernel status, refer to InitializeStatus
                // 4. Bootstrap ROM mode fail 0x00.
                if (sbepMsg.Status == 0xe1)
                {
                    deviceMode = DeviceMode.KERNEL;
                    kernelFileName = TetraCommConstants.OMAP_KERNEL_NAME;
                }
                else if ((sbepMsg.Status & 0x80) == 0x80)
                {
                    deviceMode = DeviceMode.APP;
                    kernelFileName = TetraCommConstants.OMAP_KERNEL_NAME;
                }
                else
                {
                    CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("FrodoDataBox.GetPatriotDevProperties: The StatusReplay is not recognized {0}", sbepMsg.Status);
                    bOK = false;
                }
            }
            else
            {
                deviceMode = DeviceMode.UNKNOWN;
                kernelFileName = string.Empty;
            }

            return bOK;
        }

        /// <summary>
        /// Set the base hw ID
        /// </summary>
        /// <param name="transport">the CommunicationPipe </param>
        /// <param name="hwProfile">the hw profile of the radio</param>
        private void SetBaseHwID(ICommunicationPipe transport, IRadioProfile hwProfile)
        {
            // A radio whose mode is UNKNOWN is never queried, and its profile is left unchanged.
            if (hwProfile.DeviceMode == DeviceMode.UNKNOWN)
            {
                return;
            }

            uint hwValue = 0;       // 4 byte hw id
            SBEPGetHwID hwIdMsg = new SBEPGetHwID(transport);
            hwIdMsg.ExecuteMessage();
            if (hwIdMsg.OperationResult != TetraMsgOpResult.Success)
            {
                //get status replay failed, may probably the radio is in unsupported mode 
                CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.SetBaseHwID: Can't Get Radio Hardware ID for " + hwProfile.PhysicalLocation);
                return;
            }
            hwValue = hwIdMsg.HwID;
            HwIDRecord baseHwIDRecord = null;
            // The lookup is a linear search through the configured hardware-ID table, and the
            // first match wins. An ID that is not in the table leaves HardwareIdIsValid false and
            // sends nothing to the radio.
            foreach (HwIDRecord record in CommConfigManager.Instance.HwIDTable.RecordsList)
            {
                if (hwValue == record.HwID)
                {
                    baseHwIDRecord = record;
                    break;
                }
            }
            if (baseHwIDRecord == null)
            {
                string msg = string.Format("RadioCreatorUtility.SetBaseHwID: Can't Query Radio Hardware ID Record from system hardware table, the hardware Id value is: {0:D}", hwValue);
                TransportLogger.WriteInfo((hwProfile as TetraRadioProfile).Path, msg);
                CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error(msg);
                return;
            }

            (hwProfile as TetraRadioProfile).HardwareIdIsValid = true;

            // The base ID is narrowed to 16 bits for the message. Failure is only logged, because
            // HardwareIdIsValid has already been set to true before this point.
            SBEPSetBaseHwID sbepSetBaseHwIDMsg = new SBEPSetBaseHwID(transport, (ushort)baseHwIDRecord.BaseHwID);
            sbepSetBaseHwIDMsg.ExecuteMessage();
            if (sbepSetBaseHwIDMsg.OperationResult != TetraMsgOpResult.Success)
            {
                // patriot kernel came from factory does't support this command
                string msg = string.Format("RadioCreatorUtility.SetBaseHwID: Failed to set base hardware ID to radio, the base hardware id is: {0:D}", baseHwIDRecord.BaseHwID);
                TransportLogger.WriteInfo((hwProfile as TetraRadioProfile).Path, msg);
                CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error(msg);
            }
        }

        /// <summary>
        /// Get the base hw ID
        /// </summary>
        /// <param name="transport">the CommunicationPipe </param>
        /// <param name="hwProfile">the hw profile of the radio</param>
        /// <param name="hwID">ushort hw id returned</param>
        /// <returns>the result of getting the base hw id</returns>
        private bool GetBaseHwID(ICommunicationPipe transport, IRadioProfile hwProfile, out ushort hwID)
        {
            hwID = 0;

            // The UNKNOWN mode returns false with an ID of 0, so callers that need the ID treat
            // this radio as a failure.
            if (hwProfile.DeviceMode == DeviceMode.UNKNOWN)
            {
                return false;
            }

            bool bOK = true;
            SBEPGetHwID hwIdMsg = new SBEPGetHwID(transport);
            hwIdMsg.ExecuteMessage();
            if (hwIdMsg.OperationResult == TetraMsgOpResult.Success)
            {
                hwID = hwIdMsg.HwID;
            }
            else
            {
                //get status replay failed, may probably the radio is in unsupported mode 
                TransportLogger.WriteInfo((hwProfile as TetraRadioProfile).Path, "RadioCreatorUtility.GetBaseHwID: Can't Get Radio Hardware ID");
                CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.GetBaseHwID: Can't Get Radio Hardware ID for " + hwProfile.PhysicalLocation);
                bOK = false;
            }

            return bOK;
        }

        /// <summary>
        /// Check if the Th and CH are standalone status
        /// </summary>
        /// <param name="transport">the CommunicationPipe </param>
        /// <returns>the result</returns>
        private bool IsStandalone(ICommunicationPipe transport)
        {
            bool bIsStandalone = false;
            int retryCount = 3;

            SBEPStatus sbepStatusMsg = new SBEPStatus(transport, true);
            // The loop ends early on the first negative reply, which returns false, or on a failed
            // request, which returns the last value seen. It only returns true after three
            // positive replies in a row.
            while (retryCount > 0)
            {
                sbepStatusMsg.ExecuteMessage();
                if (sbepStatusMsg.OperationResult == TetraMsgOpResult.Success)
                {
                    // if the second request of obtaining CH and TR connection status is positive, we will retrieve it's standalone2 (both CH and Transceivers are connected via serial cable and kernel has been downloaded) status,
                    // else, we will treat it as standalone three status(it's in app mode, but CH and Transceiver are not connected via serial cable);
                    // but there's a potential issues, we don't know at the firt time, the con.... status, then we have to retry all the way from CPSManager...then all the way down to Radio Manager..then tell GUI...
                    if ((sbepStatusMsg.Status & 0x71) == 0x71)
                    {
                        bIsStandalone = true;
                        if (transport != null)
                        {
                            TransportLogger.WriteInfo((transport as TetraCommPipe).PortName, "RadioCreatorUtility.IsStandalone, will retry the GetStatus Command after 500 ms to make sure getting the right connection status between CH and Trans");
                        }
                        Thread.Sleep(500);
                        retryCount--;
                    }
                    else
                    {
                        bIsStandalone = false;
                        break;
                    }

                }
                else
                {
                    break;
                }
            }
            return bIsStandalone;
        }

        /// <summary>
        /// Get the radio ACK
        /// </summary>
        /// <param name="transport">the CommunicationPipe </param>
        /// <param name="bQuickCheck">quickly check the device mode</param>
        /// <returns>the result of getting radio ACK</returns>
        private bool GetRadioACK(ICommunicationPipe transport, bool bQuickCheck)
        {
            Rce rce = new Rce();
            bool bOK = false;

            TetraCommPipe tetraPort = transport as TetraCommPipe;

            // The caller's read timeout is saved here and put back in the finally block, so a
            // quick or slow ACK check never leaves the port with a changed timeout, even when
            // GetAcknowledge throws.
            int originalReadtimeOut = tetraPort.ReadTimeout;
            if (bQuickCheck)
            {
                tetraPort.ReadTimeout = 1000;//one second
            }
            else
            {
                // Give it 10 seconds if the radio is in power-up self test, because GBS test takes about 4 seconds.
                // if we should return earlier, it'd better do that,otherwise, just wait...
                // if this change impact the ProgrammTransceiverDialog.CheckStatus(), TransCrewSM or some UI behavior, 
                // don't do that for now.
                tetraPort.ReadTimeout = 10000;
            }

            rce.Transport = transport;

            try
            {
                bOK = rce.GetAcknowledge();
                return bOK;
            }
            catch (Exception msgEx)
            {
                if (transport != null)
                {
                    TransportLogger.Error(msgEx, tetraPort.PortName, "Generic Error");
                }
                //Failed to create a radio instance, set the radio instance to NULL in TransportDetacher will remove it;
                throw; //rethrow the exception again.
            }
            finally
            {
                tetraPort.ReadTimeout = originalReadtimeOut;
            }
        }

        /// <summary>
        /// Check if the transceiver is frodo
        /// </summary>
        /// <param name="transport">the CommunicationPipe </param>
        /// <param name="profile"> the profile of the radio </param>
        /// <returns>The result of check</returns>
        private bool TransceiverIsFrodo(ICommunicationPipe transport, IRadioProfile profile)
        {
            if (profile.DeviceMode == DeviceMode.UNKNOWN)
            {
                return false;
            }

            ushort hwID = 0;
            bool bFrodoRadio = false;
            if (GetBaseHwID(transport, profile, out hwID))
            {
                // gemstone radio may be supported first. 
                CPUTypeRecord cputype = TetraUtil.GetCpuTypeConfig(hwID);
                // A hardware ID with no CPU record returns false and leaves HardwareIdIsValid
                // unset.
                if (null == cputype)
                    return false;

                if (cputype.CPUType == CPUType.GEMSTONE)
                {
                    bFrodoRadio = true;
                }

                // If we don't suppuot a cpu of this hardware id, mark it anyway
                // If we can't find the hw id record at all, leave it alone
                if (cputype.CPUType != CPUType.TTWP)
                {
                    (profile as TetraRadioProfile).HardwareIdIsValid = true;
                }
            }
            return bFrodoRadio;
        }

        /// <summary>
        /// A helper method to show some readable details of hwProfile in messages which will be shown to diagnose our issues, 
        /// </summary>
        /// <param name="hwProfile">the hw Profile of the radio to create</param>
        /// <returns>a humanized string</returns>
        private string GetRadioInfoInDetail(IRadioProfile hwProfile)
        {
            string result = string.Empty;
            if (hwProfile != null)
            {
                // No space is inserted before "stands", so the text reads, for example,
                // "COM3stands on 1-2".
                result = (hwProfile as TetraRadioProfile).Path + "stands on " + hwProfile.PhysicalLocation;
            }
            return result;
        }

        /// <summary>
        /// Extract the device instance ID according to the specific device name
        /// </summary>
        /// <param name="apiWrapper">the WINAPI wrapper used to get the device instance ID</param>
        /// <param name="devClass">the device class ID</param>
        /// <param name="devName">the device name</param>
        /// <param name="devInstanceID">out: the device instance ID</param>
        /// <returns>the result of extracting the device instance ID</returns>
        private bool ExtractDevInstanceID(WinAPIWrapper apiWrapper, Guid devClass, string devName, out string devInstanceID)
        {
            // The return value
            bool rv = true;

            // unmanaged data
            NativeMethods.SP_DEVINFO_DATA devInfoData;
            devInfoData = new NativeMethods.SP_DEVINFO_DATA();
            NativeMethods.SP_DEVICE_INTERFACE_DATA devInterfaceData;
            devInterfaceData = new NativeMethods.SP_DEVICE_INTERFACE_DATA();
            IntPtr hDevInfo = IntPtr.Zero;
            devInstanceID = string.Empty;
            IntPtr hTmpDevRegKey = IntPtr.Zero;

            // make sure everythings ready...
            if (apiWrapper == null || string.IsNullOrEmpty(devName))
            {
                rv = false;
            }
            // Get a device information set for the specified class
            if (rv && !apiWrapper.WrapperSetupDiGetClassDevs(ref hDevInfo, ref devClass, IntPtr.Zero))
            {
                // Something went bad...exit.
                rv = false;
                if (hDevInfo != IntPtr.Zero)
                {
                    apiWrapper.WrapperSetupDiDestroyDeviceInfoList(hDevInfo);
                    hDevInfo = IntPtr.Zero;
                }
            }

            // All the devices should be in the Ports list
            // find the one with the name specified, get the
            // instance id...need and want this to be as quick
            // as possible.
            if (rv)
            {
                rv = false;
                // Initialize and loop for all devices in the ports class until
                // something says to quit....
                // Init static structures
                devInfoData.cbSize = (uint)Marshal.SizeOf(typeof(NativeMethods.SP_DEVINFO_DATA));
                devInterfaceData.cbSize = (uint)Marshal.SizeOf(typeof(NativeMethods.SP_DEVICE_INTERFACE_DATA));
                // loop until no more devices....
                for (int i = 0; apiWrapper.WrapperSetupDiEnumDeviceInterfaces(hDevInfo, (uint)i, ref devInterfaceData, ref devClass); i++)
                {
                    int iRequiredSize = 0;
                    uint iDevDetailSize = 0;
                    // get the details....
                    if (apiWrapper.WrapperSetupDiGetDeviceInterfaceDetail(hDevInfo, ref devInterfaceData, IntPtr.Zero, 0, out iDevDetailSize, ref devInfoData, out iRequiredSize))
                    {
                        // Got the details...get the value to find out if this is 
                        // our device...
                        string tmpString = string.Empty;
                        // open the key for this device....
                        if (apiWrapper.WrapperSetupDiOpenDevRegKey(hDevInfo, ref devInfoData, ref hTmpDevRegKey))
                        {
                            // Get the name value...check to see if its the one were looking for....
                            if (!apiWrapper.WrapperRegQueryVComName(hTmpDevRegKey, ref tmpString))
                            {
                                // Something went bad...close the key and continue to the next one...
                                apiWrapper.WrapperRegCloseKey(hTmpDevRegKey);
                            }
                            else
                            {
                                // Close the key....
                                apiWrapper.WrapperRegCloseKey(hTmpDevRegKey);
                                // The whole name must match, so a devName of "COM1" does not match
                                // "COM10". The first device in enumeration order wins.
                                if (string.Equals(tmpString.TrimEnd('\0'), devName, StringComparison.OrdinalIgnoreCase))
                                {
                                    // We found the one were looking for....now get the 
                                    // device instance ID and exit....
                                    rv = apiWrapper.WrapperSetupDiGetDeviceInstanceId(hDevInfo, devInfoData, ref devInstanceID, 1024);
                                    break;
                                }// end if the name matches devName
                            }// end if we got the name of this device
                        }// end if we got the key for this device...
                    }// end if we got the device details
                }// End for all devices in the ports class...
            }

            // All done....free up resources
            if (hDevInfo != IntPtr.Zero)
            {
                apiWrapper.WrapperSetupDiDestroyDeviceInfoList(hDevInfo);
                hDevInfo = IntPtr.Zero;
            }
            return rv;
        }

        /// <summary>
        /// Get the RS232 port instance ID according to the specific COM port name
        /// </summary>
        /// <param name="comPortName">the COM port name</param>
        /// <param name="instanceID">out: the RS232 port instance ID</param>
        /// <returns>the result of getting the RS232 port instance ID</returns>
        public bool GetRS232PortInstanceID(string comPortName, out string instanceID)
        {
            instanceID = string.Empty;
            // The return value
            bool rv = true;

            // Other tmp variables used
            Guid[] devGuids = null;
            WinAPIWrapper apiWrapper = new WinAPIWrapper();

            // make sure that the data is valid...
            if (string.IsNullOrEmpty(comPortName))
            {
                rv = false;
            }
            // Get the device class....
            if (rv)
            {
                // The "Ports" setup class name can map to more than one class GUID. Each GUID is
                // searched in turn until one of them yields an instance ID.
                rv = apiWrapper.Wrapper_SetupDiClassGuidsFromName("Ports", out devGuids);
            }

            // For RS232...one should suffice...saves time...
            if (rv)
            {
                rv = false;
                for (int i = 0; i < devGuids.Length; i++)
                {
                    rv = ExtractDevInstanceID(apiWrapper, devGuids[i], comPortName, out instanceID);
                    if (rv)
                    {
                        break;
                    }
                }// end for all devices...
            }

            return rv;

        }

        private string GetPhysicalLocationFromDeviceInstance(string instance_id)
        {
            // An instance ID with at least two backslashes returns everything after the second
            // one. For example, "USB\VID_x&PID_y\5&1A2B&0&3" gives "5&1A2B&0&3". With no backslash
            // at all, both indexes are -1 and the whole string comes back.
            int ind1 = instance_id.IndexOf('\\');
            int ind2 = instance_id.IndexOf('\\', ind1 + 1);
            return instance_id.Substring(ind2 + 1);
        }

        private void InitDeviceInfo(DeviceInfo devInfo, IRadioProfile profile)
        {
            TetraRadioProfile tr = profile as TetraRadioProfile;
            TetraDeviceInfo tetraInfo = devInfo as TetraDeviceInfo;
            tetraInfo.ConnectionInfo.Location = tr.Path;
            tetraInfo.Location = tr.PhysicalLocation;
            tetraInfo.UsbHubInstance = tr.USBHubInstance;
            tetraInfo.UsbHubPortNumber = tr.USBHubPortNumber;
            tetraInfo.PID = tr.PID;
        }
        #endregion
    }
    #endregion
}
