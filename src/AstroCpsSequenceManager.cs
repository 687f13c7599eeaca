using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using authAES;
using CommonCommunicationError;
using GeneralError;
using Pritatro.Common.Communication.AmpPasswords;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.IshHandler;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.Rcmp;
using Pritatro.Common.Communication.Utils;
using Pritatro.Common.Parameters;
using static Pritatro.Common.Communication.Pba.RadioImage;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Codeplug programming of an Astro radio through its ISH items over XCMP, and the base of the
    /// Astro file, OTAP and Wi-Fi sequence managers, which override the codeplug, session and
    /// program mode steps. It holds the radio's IO controller and ISH handler, reads the radio's
    /// identity, re-keys the passwords a codeplug keeps (ESN key on the radio, default key in the
    /// application) and hands the depot operations to the IO controller.
    /// </summary>
    public class AstroCpsSequenceManager : ICpsSequenceManager, IDepotSequenceManager
    {
        /// <summary>
        /// Largest XCMP data packet sent to an Astro radio.
        /// </summary>
        protected const int MaxPacketSize = ASTRODefinitions.MaxTransportPacketSize;

        /// <summary>
        /// Offset of the Wi-Fi MAC address in the radio parameter item (ISH 900): the first data
        /// byte.
        /// </summary>
        private const int RadioParamMacAddressOffset = 1;

        // The device partitions an Astro codeplug is read from when no reference names them.
        private static readonly byte[] AstroCodeplugPartitions =
        {
            (byte)AstroPartition.Application, (byte)AstroPartition.Ucl, (byte)AstroPartition.Security
        };

        // NULL, space, CR and LF, which pad the version strings a radio sends.
        private static readonly char[] VersionTrimSet = { '\0', ' ', '\r', '\n' };

        private readonly IMessageExecutor m_RcmpWrapper;
        private readonly IOController m_IOController;
        private readonly CommonIshHandler m_IshHandler;
        private ExtendedDeviceInfo m_ExtendedDeviceInfo;

        public AstroCpsSequenceManager(IMessageExecutor rcmpWrapper, SessionParameter sessionParameter)
        {
            m_RcmpWrapper = rcmpWrapper;
            m_IOController = new IOController(rcmpWrapper, MaxPacketSize, false);
            m_IshHandler = new CommonIshHandler(rcmpWrapper, MaxPacketSize);
        }

        #region Properties

        protected IMessageExecutor RcmpWrapper
        {
            get { return m_RcmpWrapper; }
        }

        protected IOController IOController
        {
            get { return m_IOController; }
        }

        public IProgressIndicator ProgressIndicator { get; set; }

        /// <summary>
        /// The radio's identity; read from the radio the first time it is needed unless the device
        /// set it.
        /// </summary>
        public ExtendedDeviceInfo ExtendedDeviceInfo
        {
            get
            {
                if (m_ExtendedDeviceInfo == null)
                {
                    ReadExtendedDeviceInfo();
                }
                return m_ExtendedDeviceInfo;
            }
            set
            {
                m_ExtendedDeviceInfo = value;
            }
        }

        public bool DifferentialWriteCapableRadio { get; set; }

        #endregion

        #region Sessions and program mode

        /// <summary>
        /// Enters read program mode for a read and write program mode for a write; other
        /// operations need neither.
        /// </summary>
        public virtual void OpenSession(ushort sessionID, RadioOperation operation)
        {
            if (operation == RadioOperation.Read)
            {
                EnterReadProgramMode();
            }
            else if (operation == RadioOperation.Write)
            {
                EnterWriteProgramMode();
            }
        }

        /// <summary>
        /// Leaves the program mode OpenSession entered; a write with a deploy pending stays in it.
        /// </summary>
        public virtual void CloseSession(ushort sessionID, RadioOperation operation, bool pendingDeploy)
        {
            if (operation == RadioOperation.Read)
            {
                ExitReadProgramMode();
            }
            else if (operation == RadioOperation.Write && !pendingDeploy)
            {
                ExitWriteProgramMode();
            }
        }

        /// <summary>
        /// Whether the radio took the archive (differential) session: it is differential-capable
        /// and has not refused an archive session action.
        /// </summary>
        public bool DifferentialWriteSupported(ushort sessionID, RadioOperation operation)
        {
            return DifferentialWriteCapableRadio && !IOController.RetryDifferentialWriteNotSupported;
        }

        public bool UpdateProgrammingStatus(ProgrammingStatus status, ushort sessionID)
        {
            return IOController.UpdateProgrammingStatus(status, sessionID);
        }

        protected void UnlockRadioPartition(byte partition)
        {
            IOController.UnlockISHPartition(partition);
        }

        /// <summary>
        /// Program mode for a firmware update.
        /// </summary>
        protected void EnterProgramMode()
        {
            IOController.EnterProgramMode((byte)RcmpIshProgramMode.Actions.EnterProgramMode);
        }

        /// <summary>
        /// Leaves the firmware update's program mode; the radio resets to run what was written.
        /// </summary>
        protected void ExitProgramMode()
        {
            IOController.ExitProgramMode((byte)RcmpIshProgramMode.Actions.ExitWithRadioReset);
        }

        protected virtual void EnterReadProgramMode()
        {
            IOController.EnterProgramMode((byte)RcmpIshProgramMode.Actions.EnterProgramMode);
        }

        /// <summary>
        /// A read changed nothing, so the radio leaves program mode without a reset.
        /// </summary>
        protected virtual void ExitReadProgramMode()
        {
            IOController.ExitProgramMode((byte)RcmpIshProgramMode.Actions.ExitWithoutRadioReset);
        }

        protected virtual void EnterWriteProgramMode()
        {
            IOController.EnterProgramMode((byte)RcmpIshProgramMode.Actions.EnterProgramMode);
        }

        /// <summary>
        /// The radio resets to load the codeplug written.
        /// </summary>
        protected virtual void ExitWriteProgramMode()
        {
            IOController.ExitProgramMode((byte)RcmpIshProgramMode.Actions.ExitWithRadioReset);
        }

        #endregion

        #region Device info

        public DeviceInfo ReadDeviceInfo()
        {
            return ReadExtendedDeviceInfo();
        }

        /// <summary>
        /// Reads the radio's identity and versions in one super bundle; the connection info the
        /// device set is kept.
        /// </summary>
        public ExtendedDeviceInfo ReadExtendedDeviceInfo()
        {
            RadioParams radioParams = DeviceInfoHelper.ReadExtendedRadioParams(RcmpWrapper);
            AstroDeviceInfo deviceInfo = new AstroDeviceInfo();
            if (m_ExtendedDeviceInfo != null && m_ExtendedDeviceInfo.ConnectionInfo != null)
            {
                deviceInfo.ConnectionInfo = m_ExtendedDeviceInfo.ConnectionInfo;
            }
            InfoMapper.MapExtendedDeviceInfo(radioParams, deviceInfo);
            deviceInfo.Family = ProductFamily.Astro;
            m_ExtendedDeviceInfo = deviceInfo;
            return deviceInfo;
        }

        /// <summary>
        /// The radio's model number, which names its product to the language pack engine.
        /// </summary>
        protected string GetRadioProductName()
        {
            return IOController.QueryRadioModelNumber().TrimEnd(VersionTrimSet);
        }

        #endregion

        #region Codeplug

        /// <summary>
        /// Reads the codeplug's ISH items from the partitions of the reference codeplug (the Astro
        /// device partitions when it names none), skipping the given types.
        /// </summary>
        public virtual PbaObject ReadDevice(PbaObject referencePba, ushort sessionID, List<ushort> skippedIshTypes = null)
        {
            if (ProgressIndicator != null)
            {
                ProgressIndicator.UpdateProgress(0, ProgressStatus.ReadStarted);
            }

            byte[] partitions = AstroCodeplugPartitions;
            if (referencePba != null && referencePba.CodeplugData != null && referencePba.CodeplugData.DataPartitions.Count > 0)
            {
                partitions = referencePba.CodeplugData.DataPartitions.Select(p => (byte)p.PartitionID).ToArray();
            }

            IshItemCollection items = new IshItemCollection();
            m_IshHandler.ReadIshPartions(items, partitions, ProgressIndicator, null, skippedIshTypes);
            PbaObject pba = new PbaObject();
            pba.SetCodeplug(items);
            pba.CodeplugData.CPVersion = IOController.QueryCodeplugVersion().TrimEnd(VersionTrimSet);

            UpdatePINPasswordAfterRead(pba);
            UpdateWiFiPasswordAfterRead(pba);
            UpdateExternalDataModemPasswordAfterRead(pba);
            pba.CodeplugData.ArchiveSessionID = sessionID;

            if (ProgressIndicator != null)
            {
                ProgressIndicator.UpdateProgress(1, ProgressStatus.ReadFinished);
            }
            return pba;
        }

        /// <summary>
        /// Writes the codeplug's ISH items after the version check (and, on a radio without
        /// differential write, the write validation); returns the codeplug as written for the
        /// archive, under the session id.
        /// </summary>
        public virtual PbaObject WriteDevice(PbaObject writePBA, ushort sessionID, string pcrNewPassword, bool hostedDepotOperation)
        {
            byte[] archiveBytes = writePBA.SerializeToBytes();
            ValidateCodeplugVersion(writePBA);
            if (!DifferentialWriteCapableRadio)
            {
                WriteValidation(writePBA);
            }

            WriteRadioCodeplug(writePBA, false, hostedDepotOperation);

            PbaObject archivePBA = PbaObject.DeserializeFromBytes(archiveBytes, false);
            archivePBA.CodeplugData.ArchiveSessionID = sessionID;
            return archivePBA;
        }

        public virtual void ForceWriteDevice(PbaObject writePBA, ushort sessionID)
        {
            WriteRadioCodeplug(writePBA, true, false);
        }

        public virtual void DepotForceWriteDevice(PbaObject writePBA, ushort sessionID)
        {
            WriteRadioCodeplug(writePBA, true, true);
        }

        /// <summary>
        /// Writes the codeplug's ISH items. Passwords are put under the radio's key except in a plain
        /// forced write; a hosted depot write also takes the radio's own MAC address.
        /// </summary>
        protected virtual void WriteRadioCodeplug(PbaObject writePBA, bool forceWrite, bool hostedDepotOperation)
        {
            if (ProgressIndicator != null)
            {
                ProgressIndicator.UpdateProgress(0, ProgressStatus.WriteStarted);
            }

            if (!forceWrite || hostedDepotOperation)
            {
                UpdatePINPasswordBeforeWrite(writePBA);
                UpdateWiFiPasswordBeforeWrite(writePBA);
                UpdateExternalDataModemPasswordBeforeWrite(writePBA);
            }
            if (hostedDepotOperation)
            {
                UpdateMacAddressBeforeWrite(writePBA);
            }

            m_IshHandler.WriteIshItems(writePBA.GetCodeplugInIshItemCollection(), ProgressIndicator);

            if (ProgressIndicator != null)
            {
                ProgressIndicator.UpdateProgress(1, ProgressStatus.WriteRunning);
            }
        }

        /// <summary>
        /// Reads the given ISH items (IshHeader objects) into a new codeplug.
        /// </summary>
        public virtual PbaObject ReadBlocks<T>(ICollection<T> blockList)
        {
            if (blockList == null || blockList.Count == 0)
            {
                throw new ArgumentNullException("blockList");
            }
            List<IshHeader> headers;
            try
            {
                headers = blockList.Select(item => (IshHeader)(object)item).ToList();
            }
            catch (InvalidCastException ice)
            {
                throw new GeneralException(GeneralErrorCode.INTERNAL_PARAMETER_ERROR, ice);
            }

            PbaObject pba = new PbaObject();
            pba.SetCodeplug(ReadIshItems(headers));
            UpdatePINPasswordAfterRead(pba);
            UpdateWiFiPasswordAfterRead(pba);
            UpdateExternalDataModemPasswordAfterRead(pba);
            return pba;
        }

        protected virtual IshItemCollection ReadIshItems(IEnumerable<IshHeader> ishHeaders)
        {
            return m_IshHandler.ReadIshItems(ishHeaders, ProgressIndicator);
        }

        /// <summary>
        /// A codeplug may only go to a radio whose codeplug version is the same or newer.
        /// </summary>
        protected void ValidateCodeplugVersion(PbaObject writePBA)
        {
            string sourceVersion = writePBA.CodeplugData == null ? null : writePBA.CodeplugData.CPVersion;
            if (string.IsNullOrEmpty(sourceVersion))
            {
                return;
            }
            string targetVersion = IOController.QueryCodeplugVersion().TrimEnd(VersionTrimSet);
            if (VersionComparator.CompareVersions(targetVersion, sourceVersion) < 0)
            {
                TraceLogger.Instance.WriteError("Codeplug version {0} is newer than the radio's {1}", sourceVersion, targetVersion);
                throw new CommonCommunicationException(CommonCommunicationErrorCode.CODEPLUG_VERSION_MISMATCH);
            }
        }

        /// <summary>
        /// A full write needs a whole codeplug: codeplug data with its partitions.
        /// </summary>
        protected void WriteValidation(PbaObject writePBA)
        {
            if (writePBA.CodeplugData == null || writePBA.CodeplugData.DataPartitions.Count == 0)
            {
                throw new GeneralException(GeneralErrorCode.INAPPROPRIATE_OBJECT);
            }
        }

        #endregion

        #region Passwords

        protected void UpdatePINPasswordAfterRead(PbaObject pba)
        {
            string esn = UnitEsn();
            if (esn != null)
            {
                AmpPasswordsHelper.UpdatePinPasswordAfterRead(pba, esn);
            }
        }

        protected void UpdateWiFiPasswordAfterRead(PbaObject pba)
        {
            string esn = UnitEsn();
            if (esn != null)
            {
                AmpPasswordsHelper.UpdateWiFiPasswordAfterRead(pba, esn);
            }
        }

        protected void UpdateExternalDataModemPasswordAfterRead(PbaObject pba)
        {
            string esn = UnitEsn();
            if (esn != null)
            {
                AmpPasswordsHelper.UpdateExternalDataModemPasswordAfterRead(pba, esn);
            }
        }

        protected void UpdatePINPasswordBeforeWrite(PbaObject pba)
        {
            string esn = UnitEsn();
            if (esn != null)
            {
                AmpPasswordsHelper.UpdatePinPasswordBeforeWrite(pba, esn);
            }
        }

        protected void UpdateWiFiPasswordBeforeWrite(PbaObject pba)
        {
            string esn = UnitEsn();
            if (esn != null)
            {
                AmpPasswordsHelper.UpdateWiFiPasswordBeforeWrite(pba, esn);
            }
        }

        protected void UpdateExternalDataModemPasswordBeforeWrite(PbaObject pba)
        {
            string esn = UnitEsn();
            if (esn != null)
            {
                AmpPasswordsHelper.UpdateExternalDataModemPasswordBeforeWrite(pba, esn);
            }
        }

        /// <summary>
        /// A codeplug written by a hosted depot to another unit takes this radio's Wi-Fi MAC address.
        /// </summary>
        protected void UpdateMacAddressBeforeWrite(PbaObject pba)
        {
            RcmpReadWriteSerialNumber macMessage = new RcmpReadWriteSerialNumber(SerialNumberOperationType.ReadWiFiMACAddress, (string)null);
            RcmpWrapper.SendAndReceiveMessage(macMessage);
            if (macMessage.ReplyResult != RcmpReplyResult.Success || macMessage.SerialRawBytes == null)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.ReadDeviceSerialNumberRadioRespondFail);
            }
            CodeplugParseHelper.WriteMacAddress(pba, macMessage.SerialRawBytes, RadioParamMacAddressOffset);
        }

        /// <summary>
        /// The unit's ESN as hex, the key its passwords are kept under; null when the radio has not
        /// given one, and then the passwords stay as they are.
        /// </summary>
        private string UnitEsn()
        {
            AstroDeviceInfo astroInfo = ExtendedDeviceInfo as AstroDeviceInfo;
            if (astroInfo == null || astroInfo.ESN == null || astroInfo.ESN.Length == 0)
            {
                return null;
            }
            return AESCryptography.HEXString(astroInfo.ESN);
        }

        #endregion

        #region Language packs

        /// <summary>
        /// Astro language packs are files; the file sequence managers handle them.
        /// </summary>
        public virtual LanguagePackData ReadLanguagePacksInfo()
        {
            throw new GeneralException(GeneralErrorCode.CommandNotSupported);
        }

        public virtual void WriteLanguagePacks(LanguagePackData langPackData)
        {
            throw new GeneralException(GeneralErrorCode.CommandNotSupported);
        }

        public virtual void DeleteLanguagePacks(LanguagePackData langPackData)
        {
            throw new GeneralException(GeneralErrorCode.CommandNotSupported);
        }

        public LanguagePackData ReadTTSLanguagePacksInfo()
        {
            throw new GeneralException(GeneralErrorCode.CommandNotSupported);
        }

        public void WriteTTSLanguagePacks(LanguagePackData langPackData)
        {
            throw new GeneralException(GeneralErrorCode.CommandNotSupported);
        }

        public void DeleteTTSLanguagePacks(LanguagePackData langPackData)
        {
            throw new GeneralException(GeneralErrorCode.CommandNotSupported);
        }

        #endregion

        #region Radio commands

        public bool SetFWDLConfig(ushort tg, string version)
        {
            return IOController.SetDownLoadTGVersion(tg, version);
        }

        public void UpdateMACAddress(byte[] macAddress)
        {
            IOController.UpdateMACAddress(macAddress);
        }

        public byte QueryRadioUpdateStatus()
        {
            return IOController.QueryRadioUpdateStatus();
        }

        public PasswordStatus ValidateLocalPassword(string password)
        {
            return IOController.ValidateLocalPassword(password);
        }

        public void UpdateSerialNumber(string serialNumber)
        {
            IOController.UpdateSerialNumber(Encoding.ASCII.GetBytes(serialNumber));
        }

        public void FactoryReset()
        {
            IOController.FactoryReset();
        }

        public void UnkillRadio(byte[] authenticationValue)
        {
            IOController.UnkillRadio(authenticationValue);
        }

        public byte[] ReadUnkillChallengeValue()
        {
            return IOController.ReadUnkillChallengeValue();
        }

        public void UpdateIMEType(byte ime)
        {
            IOController.UpdateIMEType(ime);
        }

        public void UpdateDateCode(byte[] datecode, ushort source)
        {
            IOController.UpdateDateCode(datecode, source);
        }

        public void ConnectToWiFiAccessPoint(string ssid, string password, byte securityType)
        {
            IOController.ConnectToWiFiAccessPoint(Encoding.ASCII.GetBytes(ssid), Encoding.ASCII.GetBytes(password), securityType);
        }

        public byte[] ReadCMFESN()
        {
            return IOController.ReadCMFESN();
        }

        public void EraseCertificateCN()
        {
            IOController.EraseCertificateCN();
        }

        #endregion

        #region Operations an Astro radio does not offer

        public void UpdateDigitalSignature(ExtendedDeviceInfo extendedDeviceInfo)
        {
            throw new GeneralException(GeneralErrorCode.CommandNotSupported);
        }

        public void ReadRadioParameters(RadioParameterPairs paramPairs)
        {
            throw new GeneralException(GeneralErrorCode.CommandNotSupported);
        }

        public void SwitchRadioMode(DeviceMode mode)
        {
            throw new GeneralException(GeneralErrorCode.CommandNotSupported);
        }

        public void SendFPGAErase(UpdateFileType fileType)
        {
            throw new GeneralException(GeneralErrorCode.CommandNotSupported);
        }

        public void SendFPGAReset(UpdateFileType fileType)
        {
            throw new GeneralException(GeneralErrorCode.CommandNotSupported);
        }

        public void EnableFeature(string fwVersion, string serialNumber, string xmlHashInput, List<byte[]> featureCodeIDs)
        {
            throw new GeneralException(GeneralErrorCode.CommandNotSupported);
        }

        public void EnableFeatures(FileItem capabilityFile)
        {
            throw new GeneralException(GeneralErrorCode.CommandNotSupported);
        }

        public string ReadHashInputAndValidate(PbaObject validatePba, List<DataBlockItem> blockList)
        {
            throw new GeneralException(GeneralErrorCode.CommandNotSupported);
        }

        public void CBIProgramme()
        {
            throw new GeneralException(GeneralErrorCode.CommandNotSupported);
        }

        public void EnrollBaseCertificate(int timeout)
        {
            throw new GeneralException(GeneralErrorCode.CommandNotSupported);
        }

        public void EnrollAllCertificate(string ssid, string password, byte securityType, string firstNTPServer, string secondNTPServer, int timeout)
        {
            throw new GeneralException(GeneralErrorCode.CommandNotSupported);
        }

        public void EnrollWiFiCertificate(string ssid, string password, byte securityType, string firstNTPServer, string secondNTPServer, int timeout)
        {
            throw new GeneralException(GeneralErrorCode.CommandNotSupported);
        }

        #endregion
    }
}
