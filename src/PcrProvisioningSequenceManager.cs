/*
 * Reads identity data from a radio and writes provisioning file sets to it, sending request
 * objects through an injected IMessageExecutor and reading the reply fields back from the same
 * objects. ReadBasicInfo, reached through ReadDeviceInfo or ReadExtendedDeviceInfo, records the
 * serial number, a pair of timestamps and the radio's security mode in secureModeCMSS. WriteDevice
 * then reads PSK settings from the configuration, brings the radio's secure mode in line with
 * them, reads the software version and uploads each supported file set through SendProvFile.
 * secureModeCMSS stays null until ReadBasicInfo runs, and while it is null WriteDevice does no
 * secure-mode handling. Most of the remaining interface members are no-ops or throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Text.RegularExpressions;
using System.Xml;

using CommonCommunicationError;
using GeneralError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.ProvisioningRequest;

namespace Pritatro.Common.Communication
{
    public partial class PcrProvisioningSequenceManager : ICpsSequenceManager, ISequenceManager, IFwdl, IUpdatesMacAddress, IRadioParamSupport, IQueryRadioStatus, IIshBlockSupport, IDifferentialWritable, ILanguagePackSupport
    {
        /// <summary>
        /// Both version strings are compared through Version.Parse, so "02.08.00" means 2.8.0;
        /// TC2dot8 is the minimum version for four of the file sets in IsFileSetSupported.
        /// </summary>
        private const string TC2dot8 = "02.08.00";
        private const string TC294 = "02.09.00";
        /// <summary>
        /// secureModeCMSS is compared against these three strings; Secure and Insecure come from
        /// the radio's reply, while NotSupported is stored locally when the security-mode query
        /// fails.
        /// </summary>
        private const string Secure = "SECURE";
        private const string Insecure = "UNSECURE";
        private const string NotSupported = "NOTSUPPORTED";

        /// <summary>
        /// ReadBasicInfo sets both timestamps back to back, pairing the radio's clock with local
        /// UTC at the moment of the serial-number reply.
        /// </summary>
        private DateTime internalTimestamp;
        private DateTime CMSSTimestamp;

        /// <summary>
        /// This is null until ReadBasicInfo runs. TurnSecureModeOn and TurnSecureModeOff keep it in
        /// step with the radio during WriteDevice, and SendProvFile reads it to decide whether
        /// uploads need authentication.
        /// </summary>
        private string secureModeCMSS;

        private readonly IMessageExecutor executor;
        /// <summary>
        /// Holds the key value the radio is taken to expect right now. It is filled from the device
        /// info lookup, or copied from the configuration value once a new key has been written or
        /// secure mode switched on.
        /// </summary>
        private string authKeyValueCMSS;

        // From configuration files
        private string authKeyIdConfiguration;
        /// <summary>
        /// These three fields are filled only by GetAuthenticationPropertiesFromConfiguration and
        /// keep their earlier values when no PSK file set is present.
        /// </summary>
        private string authKeyValueConfiguration;
        private bool secureModeConfiguration;

        /// <summary>
        /// Gives derived classes access to the same executor that carries every request sent here.
        /// </summary>
        protected IMessageExecutor Executor { get { return executor; } }

        #region Constructors

        public PcrProvisioningSequenceManager(IMessageExecutor executor)
        {
            this.executor = executor;
        }

        #endregion

        #region incomplete interface implement

        /// <summary>
        /// Does nothing with the status and always reports success.
        /// </summary>
        public virtual bool UpdateProgrammingStatus(ProgrammingStatus status, ushort sessionID)
        {
            return true;
        }

        public IProgressIndicator ProgressIndicator { get; set; }
        /// <summary>
        /// In secure mode, WriteDevice casts this to DeviceInfo to look up the pre-shared key, so
        /// it must be set beforehand.
        /// </summary>
        public ExtendedDeviceInfo ExtendedDeviceInfo { get; set; }

        public bool DifferentialWriteCapableRadio
        {
            get;
            set;
        }

        /// <summary>
        /// Returns true for every session and operation.
        /// </summary>
        public bool DifferentialWriteSupported(ushort sessionID, RadioOperation operation)
        {
            return true;
        }

        /// <summary>
        /// Sessions need no setup or teardown here, so both calls return at once.
        /// </summary>
        public void OpenSession(ushort sessionID, RadioOperation operation)
        {
        }

        public void CloseSession(ushort sessionId, RadioOperation operation, bool pendingDeploy)
        {
        }

        #endregion

        #region Read

        /// <summary>
        /// Asks the radio only for its CFS hardware id and returns a new PbaObject that carries
        /// nothing else; referencePba, sessionID and skippedIshTypes are ignored. An empty,
        /// whitespace or "0" id raises TryAuthenticatingRadio.
        /// </summary>
        public virtual PbaObject ReadDevice(PbaObject referencePba, ushort sessionID, List<ushort> skippedIshTypes = null)
        {
            PbaObject pbaObject = new PbaObject();

            try
            {
                HttpProvGetCfs getCfsRequest = new HttpProvGetCfs();

                // The request object also serves as the reply, so CFSHardwareID is read from it
                // after the send returns.
                executor.SendAndReceiveMessage(getCfsRequest);

                pbaObject.CSAReadData = new CSAReadData();
                pbaObject.CSAReadData.CFSHardwareId = getCfsRequest.CFSHardwareID;

                if (string.IsNullOrWhiteSpace(getCfsRequest.CFSHardwareID) ||
                    string.Equals(getCfsRequest.CFSHardwareID, "0", StringComparison.Ordinal)) // Some radios returns 0
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.TryAuthenticatingRadio);
                }
            }
            catch (CustomException.CommonException)
            {
                // CustomException.CommonException instances pass through unchanged, and only other
                // exceptions are mapped below.
                throw;
            }
            catch (Exception ex)
            {
                // A socket timeout or refusal becomes ReadTimeout or InterfaceError inside this
                // call, and any other failure falls through to XmlReadError.
                TryHandleBaseSocketException(ex);
                TraceLogger.Instance.WriteError("Unexpected error while reading CMSS: {0}", ex.Message);
                throw new CommonCommunicationException(CommonCommunicationErrorCode.XmlReadError, ex);
            }

            return pbaObject;
        }

        #endregion

        #region Write

        /// <summary>
        /// Uploads all file items of one set in a single request, keyed by item name. A missing set
        /// or item list returns without contacting the radio, and an empty list counts as success
        /// without sending anything. Duplicate item names make Dictionary.Add throw, which goes
        /// down the non-common branch and becomes GeneralError without a retry.
        /// </summary>
        private void SendProvFile(FileSet fs)
        {
            if (fs == null || fs.FileItemsList == null)
            {
                return;
            }

            List<FileItem> files = fs.FileItemsList;
            // Trace for error 1553: the first attempt runs with count 2 and the second with 1,
            // each followed by a sleep; the third runs with count 0 and rethrows. That makes three
            // attempts in total.
            int count = 2; //up to 3 tries at writing in case 1553, too many simutaneous connections.
            bool writeSucceed = false;
            // The wait is in milliseconds, so five seconds between attempts.
            int SleepTimeBetweenRetries = 5000;

            for (; !writeSucceed && count >= 0; count--)
            {
                try
                {
                    // The payload is rebuilt on each attempt, so every attempt starts from unread
                    // streams at position zero.
                    Dictionary<string, Stream> payload = new Dictionary<string, Stream>();
                    foreach (FileItem file in files)
                    {
                        payload.Add(file.Name, new MemoryStream(file.FileContent));
                    }

                    if (payload.Count > 0)
                    {
                        HttpProvUploadConfig uploadRequest = new HttpProvUploadConfig(payload);

                        // In secure mode, every upload request gets UpgradeAuthentication applied
                        // before it is sent.
                        if (String.Equals(secureModeCMSS, Secure))
                        {
                            UpgradeAuthentication(uploadRequest);
                        }

                        executor.SendAndReceiveMessage(uploadRequest);
                    }

                    writeSucceed = true;
                }
                catch (Exception ex)
                {
                    // Each known error code is logged with the file set name and rethrown
                    // unchanged. Only 1553 is retried, and only while attempts remain; unknown
                    // codes are wrapped as GeneralError.
                    if (ex is CustomException.CommonException commonEx)
                    {
                        switch (commonEx.ErrorCode)
                        {
                            case 1565:
                                TraceLogger.Instance.WriteError("Invalid authentication scheme \"{0}\".", fs.Name);
                                throw;

                            case 1553:
                                // This break leaves only the switch. The catch then ends with
                                // writeSucceed still false, so the loop sleeps and tries again.
                                if (count > 0)
                                    break;
                                throw;

                            case 1552:
                                TraceLogger.Instance.WriteError("CMSS rejected configuration \"{0}\".", fs.Name);
                                throw;

                            case 1554:
                                TraceLogger.Instance.WriteError("CMSS license Operation failed with configuration \"{0}\".", fs.Name);
                                throw;

                            case 1555:
                                TraceLogger.Instance.WriteError("CMSS config update failed with configuration \"{0}\".", fs.Name);
                                throw;

                            case 1556:
                                TraceLogger.Instance.WriteError("Connect to CMSS failure with configuration \"{0}\".", fs.Name);
                                throw;

                            case 1557:
                                TraceLogger.Instance.WriteError("MNIS license operation failed with configuration \"{0}\".", fs.Name);
                                throw;

                            case 1558:
                                TraceLogger.Instance.WriteError("MNIS config update failed with configuration \"{0}\".", fs.Name);
                                throw;

                            case 1560:
                                TraceLogger.Instance.WriteError("UEM license operation failed with configuration \"{0}\".", fs.Name);
                                throw;

                            case 1561:
                                TraceLogger.Instance.WriteError("UEM config update failed (FUTURE) with configuration \"{0}\".", fs.Name);
                                throw;

                            case 1563:
                                TraceLogger.Instance.WriteError("IP address change failed with configuration \"{0}\".", fs.Name);
                                throw;

                            case 1564:
                                TraceLogger.Instance.WriteError("NTP address change failure with configuration \"{0}\".", fs.Name);
                                throw;

                            case 1559:
                                TraceLogger.Instance.WriteError("LCP VRCGW config update failed with configuration \"{0}\".", fs.Name);
                                throw;

                            case 1562:
                                TraceLogger.Instance.WriteError("CMB config update failed with configuration \"{0}\".", fs.Name);
                                throw;

                            default:
                                TraceLogger.Instance.WriteError("Unexpected error while provisioning \"{0}\": {1}", fs.Name, ex.Message);
                                throw new CommonCommunicationException(CommonCommunicationErrorCode.GeneralError, ex);
                        }
                    }
                    else  //Not common exception
                    {
                        // This throws for a socket timeout or refusal; every other error is logged
                        // with its innermost message and wrapped as GeneralError.
                        TryHandleBaseSocketException(ex);
                        TraceLogger.Instance.WriteError("Unexpected error during provisioning {0}: {1}\n{2}", fs.Name, ex.Message, ex.GetBaseException().Message);
                        throw new CommonCommunicationException(CommonCommunicationErrorCode.GeneralError, ex);
                    }
                }

                // No wait follows a success or the final attempt.
                if (!writeSucceed && count > 0)
                {
                    Thread.Sleep(SleepTimeBetweenRetries);
                }
            }

            if (!writeSucceed)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.GeneralError,
                                                       "Failed provisioning after retries.");
            }
        }
        /// <summary>
        /// Encodes the UTF-8 bytes, so "abc" becomes "YWJj". A null argument throws inside
        /// GetBytes.
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(plainText));
        }

        /// <summary>
        /// Returns the same object it was given. A null FileSetList returns at once without
        /// contacting the radio. Otherwise it reconciles security, reads the version, then uploads.
        /// sessionID, pcrNewPassword and hostedDepotOperation are not used.
        /// </summary>
        public virtual PbaObject WriteDevice(PbaObject pbaObject, ushort sessionID, string pcrNewPassword, bool hostedDepotOperation)
        {
            if (pbaObject.FileSetList == null)
                return pbaObject;

            string softwareVersion;
            FileSet ipFileSet = null;

            try
            {
                HttpProvGetVersion getVersionRequest = new HttpProvGetVersion();

                // Only the set named "PCRPSKProvFileSet" feeds the PSK fields. If it is absent,
                // values from an earlier call stay in effect.
                GetAuthenticationPropertiesFromConfiguration(pbaObject.FileSetList.FirstOrDefault(fset => fset.Name.Equals("PCRPSKProvFileSet")));

                // Cases: a Secure radio with a secure configuration gets its key rewritten using
                // the current key, and with an insecure configuration it is switched off. An
                // Insecure radio with a secure configuration gets the key written without
                // authentication and is then switched on. Every other combination, including
                // NotSupported and null, changes nothing.
                if (string.Equals(secureModeCMSS, Secure))  // Radio in SECURE mode
                {
                    FindAndSetAuthenticationKey(); // Read keyId from radio and look up its key
                    if (secureModeConfiguration)   // Configuration requests secure mode
                    {
                        UpdateAuthenticationKey(getVersionRequest, true);  // Write keyValueFromConfig to Radio
                    }
                    else
                    {
                        TurnSecureModeOff(getVersionRequest);  // turn secure mode off
                    }
                }
                else if (String.Equals(secureModeCMSS, Insecure) && secureModeConfiguration)
                {
                    UpdateAuthenticationKey(getVersionRequest, false); // Write keyValueFromConfig to Radio
                    TurnSecureModeOn();
                }

                // This check sees the state after the changes above. After switching off, the
                // version request goes unauthenticated; after switching on, it is upgraded using
                // the newly written key.
                if (String.Equals(secureModeCMSS, Secure))
                {
                    UpgradeAuthentication(getVersionRequest);
                }

                executor.SendAndReceiveMessage(getVersionRequest);

                ProvVersion currentVersion = getVersionRequest.VersionData;
                // The regex accepts an optional release letter followed by two to four
                // dot-separated groups of one or two digits. For example, "R02.08.00" gives
                // release "R" and version "02.08.00". With no match the version is "", and
                // Version.Parse in IsFileSetSupported then throws outside this try for the
                // version-gated sets.
                Regex versionRegex = new Regex(@"(?<release>[A|R|D|B]?)(?<version>\d{1,2}(\.\d{1,2}){1,3})", RegexOptions.Compiled | RegexOptions.Singleline);
                softwareVersion = versionRegex.Match(currentVersion.TcVersion).Groups["version"].Value;
            }
            catch (CustomException.CommonException e)
            {
                // In secure mode, error codes 1565 and 1566 are reported as SecurityFileOutdated;
                // every other common error is rethrown as it is.
                if (string.Equals(secureModeCMSS, Secure))
                {
                    if (e.ErrorCode == 1565 ||
                        e.ErrorCode == 1566)
                    {
                        throw new CommonCommunicationException(CommonCommunicationErrorCode.SecurityFileOutdated, e);
                    }
                }

                throw e;
            }
            catch (Exception ex)
            {
                // Any non-common failure in the security steps or the version read is reported as
                // XmlReadError.
                TraceLogger.Instance.WriteError("Unexpected error while reading CMSS version: {0}", ex.Message);
                throw new CommonCommunicationException(CommonCommunicationErrorCode.XmlReadError, ex);
            }

            // Supported sets are sent in list order, and unsupported ones are skipped silently. If
            // several sets are named PCRIPProvFileSet, only the last one is kept and sent.
            foreach (var fs in pbaObject.FileSetList)
            {
                if (IsFileSetSupported(fs, softwareVersion))
                {
                    if (fs.Name == "PCRIPProvFileSet")
                    {
                        ipFileSet = fs; // Do IP Cfg as last operation, CMSS IP may change after IP CFG
                        continue;
                    }
                    SendProvFile(fs);
                }
            }

            // Send IP FileSet Last
            if (ipFileSet != null)
            {
                SendProvFile(ipFileSet);
            }

            return pbaObject;
        }

        #endregion

        #region Authentication

        /// <summary>
        /// Queries the radio's alias id and looks it up in the pre-shared keys of the first auth
        /// info entry. An ExtendedDeviceInfo that is not a DeviceInfo fails the cast. With no auth
        /// info entry, no lookup happens and authKeyValueCMSS keeps its earlier value; a missed
        /// lookup clears it, which raises AuthKeyNotFound.
        /// </summary>
        private void FindAndSetAuthenticationKey()
        {
            string authKeyId = GetAuthenticationKeyId();   //PSK id of current CMSS

            ((DeviceInfo)ExtendedDeviceInfo).ConnectionInfo.AuthInfoList.FirstOrDefault()?.PreSharedKeys.TryGetValue(authKeyId, out authKeyValueCMSS);  //PSK of current radio CMSS CST

            if (string.IsNullOrEmpty(authKeyValueCMSS))
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.AuthKeyNotFound);
            }
        }

        /// <summary>
        /// Returns the alias id from the radio's reply, used as the lookup key in
        /// FindAndSetAuthenticationKey.
        /// </summary>
        private string GetAuthenticationKeyId()
        {
            HttpProvGetAliasId getAliasId = new HttpProvGetAliasId();
            executor.SendAndReceiveMessage(getAliasId);

            return getAliasId.AliasId;
        }

        /// <summary>
        /// No UpgradeAuthentication is applied to this request. Local state changes only after the
        /// send succeeds.
        /// </summary>
        private void TurnSecureModeOn()
        {
            HttpProvSecureModeOn secureModeOn = new HttpProvSecureModeOn();
            executor.SendAndReceiveMessage(secureModeOn);

            secureModeCMSS = Secure;
            authKeyValueCMSS = authKeyValueConfiguration; // No authorization required PSK becomes effective immediately.
        }

        /// <summary>
        /// UpgradeAuthentication is applied to the version request, not to the off request. Once
        /// the radio accepts the switch, the mode becomes Insecure, so WriteDevice's later check
        /// leaves the version request unupgraded.
        /// </summary>
        private void TurnSecureModeOff(HttpProvGetVersion versionRequest)
        {
            UpgradeAuthentication(versionRequest);

            HttpProvSecureModeOff secureModeOff = new HttpProvSecureModeOff();
            executor.SendAndReceiveMessage(secureModeOff);

            ClearAuthentication(); // cancels all authority

            secureModeCMSS = Insecure;
        }

        /// <summary>
        /// Sends the configured key value Base64-encoded together with the configured key id.
        /// authRequired is true only when the radio is already secure. If the key node was missing,
        /// the null value makes Base64Encode throw before anything is sent.
        /// </summary>
        private void UpdateAuthenticationKey(HttpProvGetVersion versionRequest, bool authRequired)
        {
            HttpProvUpdateAuthKey updateAuthKey = new HttpProvUpdateAuthKey(Base64Encode(authKeyValueConfiguration), authKeyIdConfiguration);
            if (authRequired)
            {
                UpgradeAuthentication(versionRequest); // Only if secure mode is On before executing HttpProvUpdateAuthKey request.
            }

            executor.SendAndReceiveMessage(updateAuthKey);

            authKeyValueCMSS = authKeyValueConfiguration;

        }

        /// <summary>
        /// Compares parsed versions, so "02.10.00" (2.10.0) passes and "02.08.05" fails; a string
        /// that does not parse throws.
        /// </summary>
        private bool IsPSKSupported(string tcVersion)
        {
            return Version.Parse(tcVersion) >= Version.Parse(TC294);
        }

        /// <summary>
        /// Only the first file item is read. A missing file set or item list leaves all three
        /// fields as they were before the call; an empty list or an unparsable document throws.
        /// </summary>
        private void GetAuthenticationPropertiesFromConfiguration(FileSet fileSet)
        {
            if (fileSet?.FileItemsList == null)
            {
                return;
            }

            try
            {
                // With an empty list this is null, and the dereference on the next step is caught
                // below and reported as XmlReadError.
                FileItem fileItem = fileSet.FileItemsList.FirstOrDefault();

                XmlDocument document = new XmlDocument();
                document.Load(new MemoryStream(fileItem.FileContent));

                // The paths are relative to the document, so the root element must be PSK_CONFIG;
                // a missing node leaves the field null rather than empty.
                authKeyIdConfiguration = document.SelectSingleNode("PSK_CONFIG/DMR3PSKDATA_PSKID")?.InnerText;
                authKeyValueConfiguration = document.SelectSingleNode("PSK_CONFIG/DMR3PSKDATA_PSKDATA")?.InnerText;
                // Only the exact text "1" enables secure mode; "true", " 1" or a missing node all
                // give false.
                secureModeConfiguration = document.SelectSingleNode("PSK_CONFIG/DMR3PSKDATA_TLSPSK_FLAG")?.InnerText?.Equals("1") ?? false;
            }
            catch (Exception ex)
            {
                TraceLogger.Instance.WriteError("Unexpected error while reading security configuration: {0}", ex.Message);
                throw new CommonCommunicationException(CommonCommunicationErrorCode.XmlReadError, ex);
            }
        }

        #endregion

        /// <summary>
        /// With "02.07.00", only the four unconditional sets pass; from "02.08.00" on, the four CMB
        /// and mapping sets pass as well. Any other name returns false. The version is parsed only
        /// for the gated names, so an unparsable version fails only when such a set is present.
        /// </summary>
        private bool IsFileSetSupported(FileSet fs, string version)
        {
            switch (fs.Name)
            {
                case "PCRIPProvFileSet":
                case "PCRTCProvFileSet":
                case "PCRMNISProvFileSet":
                case "PCRLicenceFileSet":
                    return true;

                case "CmbSysSetConfigSet":
                case "PCRCmbConfigSet":
                case "TalkGroupIDMappingTop":
                case "SubscriberIDMappingTop":
                    if (Version.Parse(version) >= Version.Parse(TC2dot8))
                        return true;
                    else
                        return false;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Each validation entry that is present must match the radio's value, ignoring case, so
        /// "r02.09.00" equals "R02.09.00". Absent entries are not checked, and any single mismatch
        /// returns false.
        /// </summary>
        private bool ValidateSoftwareVersion(PbaObject pbaObject)
        {
            var tcVersionInfo = pbaObject.ValidationInfos.FirstOrDefault(f => f.ID.Equals("TcVersion", StringComparison.Ordinal));
            var configSchemaVersionInfo = pbaObject.ValidationInfos.FirstOrDefault(f => f.ID.Equals("configSchemaVersion", StringComparison.Ordinal));
            var sacSchemaVersionInfo = pbaObject.ValidationInfos.FirstOrDefault(f => f.ID.Equals("SACSchemaVersion", StringComparison.Ordinal));
            var tgSchemaVersionInfo = pbaObject.ValidationInfos.FirstOrDefault(f => f.ID.Equals("TGSchemaVersion", StringComparison.Ordinal));

            HttpProvGetVersion getVersionRequest = new HttpProvGetVersion();

            executor.SendAndReceiveMessage(getVersionRequest);
            ProvVersion currentVersion = getVersionRequest.VersionData;

            if ((tcVersionInfo != null && !string.Equals(tcVersionInfo.Value, currentVersion.TcVersion, StringComparison.OrdinalIgnoreCase)) ||
                (configSchemaVersionInfo != null && !string.Equals(configSchemaVersionInfo.Value, currentVersion.configSchemaVersion, StringComparison.OrdinalIgnoreCase)) ||
                (sacSchemaVersionInfo != null && !string.Equals(sacSchemaVersionInfo.Value, currentVersion.SACSchemaVersion, StringComparison.OrdinalIgnoreCase)) ||
                (tgSchemaVersionInfo != null && !string.Equals(tgSchemaVersionInfo.Value, currentVersion.TGSchemaVersion, StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }
            return true; //versions are compatible in general software(if not TCC should not allow the file to be imported)
        }

        #region Device Info

        /// <summary>
        /// A failed security-mode query with error 1551 is recorded as NotSupported and reading
        /// continues. Any other failure is rethrown, and, like every failure here, leaves the
        /// method as RadioNotConnected once socket errors have been mapped.
        /// </summary>
        protected virtual void ReadBasicInfo(DeviceInfo devInfo)
        {
            try
            {
                HttpProvGetSerialNumber getSerialRequest = new HttpProvGetSerialNumber();
                executor.SendAndReceiveMessage(getSerialRequest);

                devInfo.SerialNumber = getSerialRequest.SerialNumber;
                CMSSTimestamp = getSerialRequest.Timestamp;
                internalTimestamp = DateTime.UtcNow;

                try
                {
                    HttpProvGetSecurityMode getSecModeRequest = new HttpProvGetSecurityMode();
                    executor.SendAndReceiveMessage(getSecModeRequest);

                    secureModeCMSS = getSecModeRequest.SecurityMode;
                }
                catch (Exception sme)  // security mode not supported
                {
                    // This is set before the error code is checked, so a rethrown failure also
                    // leaves the mode as NotSupported.
                    secureModeCMSS = NotSupported;
                    Console.WriteLine(sme);
                    if (!(sme is CustomException.CommonException commonEx) || commonEx.ErrorCode != 1551)
                    {
                        throw sme;
                    }
                }
            }
            catch (Exception e)
            {
                TryHandleBaseSocketException(e);
                TraceLogger.Instance.WriteError("Unexpected error while reading CMSS device info: {0}", e.Message);
                // Only the message of the caught exception is logged, and it is not attached to
                // the new exception.
                throw new CommonCommunicationException(CommonCommunicationErrorCode.RadioNotConnected);
            }
        }

        /// <summary>
        /// Returns a plain DeviceInfo holding only what ReadBasicInfo fills in.
        /// </summary>
        public DeviceInfo ReadDeviceInfo()
        {
            DeviceInfo devInfo = new DeviceInfo();
            ReadBasicInfo(devInfo);

            return devInfo;
        }

        /// <summary>
        /// The password overload is unsupported; the parameterless overload below does the read.
        /// </summary>
        public ExtendedDeviceInfo ReadExtendedDeviceInfo(string psw)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// PCRDeviceInfo is passed to ReadBasicInfo as a DeviceInfo, so this result also satisfies
        /// the cast in FindAndSetAuthenticationKey when assigned to ExtendedDeviceInfo.
        /// </summary>
        public ExtendedDeviceInfo ReadExtendedDeviceInfo()
        {
            PCRDeviceInfo devInfo = new PCRDeviceInfo();
            ReadBasicInfo(devInfo);

            return devInfo;
        }

        public void UpdateDigitalSignature(ExtendedDeviceInfo extendedDeviceInfo)
        {
        }

        #endregion

        /// <summary>
        /// Block reads are not available on this device type.
        /// </summary>
        public PbaObject ReadBlocks<T>(ICollection<T> blockList)
        {
            throw new NotSupportedException();
        }

        #region Language Pack Support

        /// <summary>
        /// Language pack operations all throw NotSupportedException.
        /// </summary>
        public LanguagePackData ReadLanguagePacksInfo()
        {
            throw new NotSupportedException();
        }

        public void WriteLanguagePacks(LanguagePackData langPackData)
        {
            throw new NotSupportedException();
        }

        public void DeleteLanguagePacks(LanguagePackData langPackData)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IFwdl

        /// <summary>
        /// Firmware download members throw NotSupportedException, except SetFWDLConfig.
        /// </summary>
        public void SwitchRadioMode(DeviceMode mode)
        {
            throw new NotSupportedException();
        }

        public void SendFPGAErase(RadioImage.UpdateFileType fileType)
        {
            throw new NotSupportedException();
        }

        public void SendFPGAReset(RadioImage.UpdateFileType fileType)
        {
            throw new NotSupportedException();
        }

        public void EnableFeature(string fwVersion, string serialNumber, string xmlHashInput, List<byte[]> featureCodeIDs)
        {
            throw new NotSupportedException();
        }

        public void EnableFeatures(FileItem capabilityFile)
        {
            throw new NotSupportedException();
        }

        public string ReadHashInputAndValidate(PbaObject validatePba, List<DataBlockItem> blockList)
        {
            throw new NotSupportedException();
        }

        public bool SetFWDLConfig(ushort tg, string version)
        {
            // Unlike its neighbours, this throws GeneralException, so a caller that catches only
            // NotSupportedException will not catch it.
            throw new GeneralException(GeneralErrorCode.OperationNotSupported);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Checks the innermost exception. Only TimedOut and ConnectionRefused throw, with the
        /// original exception as inner; every other case returns normally so the caller continues
        /// with its own mapping.
        /// </summary>
        private void TryHandleBaseSocketException(Exception ex)
        {
            Exception baseException = ex.GetBaseException();
            if (baseException is SocketException)
            {
                switch (((SocketException)baseException).SocketErrorCode)
                {
                    case SocketError.TimedOut:
                        throw new CommonCommunicationException(CommonCommunicationErrorCode.ReadTimeout, ex);

                    case SocketError.ConnectionRefused:
                        throw new CommonCommunicationException(CommonCommunicationErrorCode.InterfaceError, ex);
                }
            }
        }

        #endregion

        /// <summary>
        /// Text-to-speech language packs are unsupported as well.
        /// </summary>
        public LanguagePackData ReadTTSLanguagePacksInfo()
        {
            throw new NotSupportedException();
        }

        public void WriteTTSLanguagePacks(LanguagePackData langPackData)
        {
            throw new NotSupportedException();
        }

        public void DeleteTTSLanguagePacks(LanguagePackData langPackData)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Hardware identity updates throw NotSupportedException.
        /// </summary>
        public void UpdateMACAddress(byte[] macAddress)
        {
            throw new NotSupportedException();
        }

        public void UpdateIMEType(byte ime)
        {
            throw new NotSupportedException();
        }

        public void UpdateDateCode(byte[] datecode, ushort source)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Local password validation is unsupported.
        /// </summary>
        public PasswordStatus ValidateLocalPassword(string password)
        {
            throw new NotSupportedException();
        }

        #region IQueryRadioStatus

        /// <summary>
        /// Update status queries are unsupported.
        /// </summary>
        public byte QueryRadioUpdateStatus()
        {
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// Radio parameter reads are unsupported.
        /// </summary>
        public void ReadRadioParameters(Pritatro.Common.Parameters.RadioParameterPairs paramPairs)
        {
            throw new NotSupportedException();
        }
    }
}
