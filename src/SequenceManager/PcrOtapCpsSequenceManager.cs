using System;
using System.Collections.Generic;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.IshHandler;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.Rcmp;
using Pritatro.Common.CustomException;

namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// To support Tetra PCR data tuning operation
    /// </summary>
    public class PcrOtapCpsSequenceManager : PcrCpsSequenceManager, ICpsOtapDifferentialSequenceHelperCallback
    {
        /// <summary>
        /// device info cache for performance optmization
        /// </summary>
        private DeviceInfoCache deviceInfoCache;

        /// <summary>
        /// The helper class to manage programming sequence
        /// </summary>
        protected ICpsSequenceManagerHelper sequenceManagerHelper;

        /// <summary>
        /// Construct of PcrOtapCpsSequenceManager class
        /// </summary>
        /// <param name="maxPacketSize">The max packet size</param>
        /// <param name="ioController">The Rcmp Command instance</param>
        /// <param name="ishHandler">The Ish handler</param>
        public PcrOtapCpsSequenceManager(IMessageExecutor messageExecutor, int maxPacketSize, IRadioCommand ioController, IIshHandler ishHandler)
            : base(messageExecutor, maxPacketSize, ioController, ishHandler)
        {
            // The helper receives this instance as its callback, so it can reach members such as
            // Progress, ConnectionType, GetDeviceInfo and IsLowBattery during a session.
            this.sequenceManagerHelper = new CpsOtapDifferentialSequenceHelper(
                this.IOController,
                this,
                PcrConstants.OtapReadPartitions,
                PcrConstants.OtapWritePartitions);
        }

        /// <summary>
        /// Gets basic device info to be displayed client UI progress bar.
        /// </summary>
        /// <returns>A DeviceInfo object.</returns>
        public override DeviceInfo ReadDeviceInfo()
        {
            return this.BundleReadDeviceInfo();
        }

        /// <summary>
        /// Read extended device info
        /// </summary>
        /// <returns>Information read from device.</returns>
        public override ExtendedDeviceInfo ReadExtendedDeviceInfo()
        {
            return this.BundleReadExtendedDeviceInfo();
        }

        /// <summary>
        /// Read FileSystem, CodePlug and LanguagePack from device.
        /// </summary>
        /// <param name="referencePba">The reference obj</param>
        /// <param name="sessionID">The session id.</param>
        /// <param name="skippedIshTypes">It will be ignored.</param>
        /// <returns>An instance of PbaObject.</returns>
        public override PbaObject ReadDevice(PbaObject referencePba, ushort sessionID, List<ushort> skippedIshTypes = null)
        {
            // Language pack data is read before the partition read. A failure here aborts
            // ReadDevice, because no try block guards this call.
            LanguagePackData languagepackData = this.DeviceInfoFetcher.GetDeviceInfo<LanguagePackData>(DeviceInfoField.LanguagePackData);

            LanguagePackData ttsLanguagepackData = null;
            // TTS language pack data is optional. Any exception while reading it is swallowed, and
            // the field stays null on the returned object.
            try
            {
                ttsLanguagepackData = this.DeviceInfoFetcher.GetDeviceInfo<LanguagePackData>(DeviceInfoField.TTSLanguagePackData);
            }
            catch (Exception)
            {
            }

            PbaObject pbaObject = this.sequenceManagerHelper.ReadDevice(referencePba, sessionID);
            // These assignments overwrite any language pack data the helper may have set on the
            // object.
            pbaObject.LanguagePackData = languagepackData;
            pbaObject.TTSLanguagePackData = ttsLanguagepackData;
            // Every file set named "SensorSettings" is dropped from the result. The match is exact
            // and case-sensitive.
            pbaObject.FileSetList.RemoveAll(m => m.Name == "SensorSettings");
            return pbaObject;
        }

        /// <summary>
        /// Write device for tuning
        /// </summary>
        /// <param name="pbaObject">The instance of PbaObject.</param>
        /// <param name="sessionID">The session ID.</param>
        /// <param name="pcrNewPassword">PCR radio new password to write.</param>
        /// <param name="hostedDepotOperation">HostedDepotOperation.</param>
        /// <returns>The result of the write data operation.</returns>
        public override PbaObject WriteDevice(PbaObject pbaObject, ushort sessionID, string pcrNewPassword, bool hostedDepotOperation)
        {
            var result = this.sequenceManagerHelper.WriteDevice(pbaObject, sessionID);
            // The OTAP session is committed only after the helper write returns. If the write
            // throws, no commit is sent.
            this.IOController.CommitOtapSession(sessionID);
            return result;
        }

        /// <summary>
        /// For backward compatibility with HO unit.
        /// </summary>
        /// <param name="pbaObject">An instance of PbaObject.</param>
        /// <param name="sessionID">The session ID.</param>
        /// <returns>An instance of PbaObject</returns>
        protected PbaObject WriteDeviceInLegacyWay(PbaObject pbaObject, ushort sessionID)
        {
            // This goes straight to the base class write with no password and no hosted depot
            // flag, bypassing the differential helper.
            return base.WriteDevice(pbaObject, sessionID, null, false);
        }

        /// <summary>
        /// Initialization work before tuning.
        /// </summary>
        /// <param name="sessionID">The session ID.</param>
        /// <param name="operation">The operation to be performed.</param>
        public override void OpenSession(ushort sessionID, RadioOperation operation)
        {
            this.sequenceManagerHelper.OpenSession(sessionID, operation);
        }

        /// <summary>
        /// Close session after tuning finished.
        /// </summary>
        /// <param name="sessionId">The session Id.</param>
        /// <param name="operation">The operation to be performed.</param>
        /// <param name="pendingDeploy">True, pending deploy</param>
        public override void CloseSession(ushort sessionId, RadioOperation operation, bool pendingDeploy)
        {
            // Clearing the cache here makes the next access to DeviceInfoCache re-query the radio
            // instead of reusing values from the closed session.
            this.DeviceInfoCache = null;
            this.sequenceManagerHelper.CloseSession(sessionId, operation, pendingDeploy);
        }

        /// <summary>
        /// Get device information.
        /// </summary>
        /// <returns>Information read from device.</returns>
        public DeviceInfo GetDeviceInfo()
        {
            // If no extended read has happened since the session opened, the cache getter triggers
            // a full extended query first.
            return this.DeviceInfoCache.DeviceInfo;
        }

        /// <summary>
        /// Read Device's battery status
        /// </summary>
        /// <returns>If the battery capacity is lower than 10%, return true, else return false.</returns>
        public bool IsLowBattery()
        {
            // The value is true only when the battery-low status query succeeded and its first
            // status byte equals 1.
            return this.DeviceInfoCache.IsLowBattery;
        }

        /// <summary>
        /// To show progress
        /// </summary>
        public IProgressIndicator Progress
        {
            get
            {
                return this.ProgressIndicator;
            }
        }

        /// <summary>
        /// Connection type
        /// </summary>
        public virtual ConnectionType ConnectionType
        {
            get { return ConnectionType.Host; }
        }

        /// <summary>
        /// Query device to get the proper MAX XNL message size
        /// </summary>
        protected override void UpdateMaxDataTransferSize()
        {
            // This is intentionally empty. The packet size passed to the constructor is kept, and
            // the device is not queried for it.
            return;
        }

        /// <summary>
        /// Bundle all DeviceInfo read from PCR radio.
        /// </summary>
        /// <returns>A fully filled DeviceInfo object.</returns>
        private DeviceInfo BundleReadDeviceInfo()
        {
            var basic = new DeviceInfo();

            var infoSet = new Dictionary<string, RcmpBaseMessage>();
            // The dictionary keys are the lookup names used later by GetBasicInfo. Adding a key
            // twice throws ArgumentException.
            FillBasicInfoQuery(infoSet);

            // Every query in the set goes out in one bundled exchange, and the replies are filled
            // into the same message objects.
            this.IOController.BundleQueryInfo(infoSet.Values);

            this.GetBasicInfo(infoSet, basic);
            // The security capability check runs on the basic fields just filled, so it must
            // follow GetBasicInfo.
            CheckSecurityCapability(basic);
            // ProductFamily is resolved inside GetBasicInfo from the UUID reply on first use, so
            // this line must come after that call.
            basic.Family = this.ProductFamily.Family;
            basic.RadioState = RadioState.Programmable;
            return basic;
        }

        /// <summary>
        /// Bundle all DeviceInfo read from PCR radio.
        /// </summary>
        /// <returns>A fully filled DeviceInfo container.</returns>
        private PCRDeviceInfo BundleReadExtendedDeviceInfo()
        {
            var extended = new PCRDeviceInfo();

            var infoSet = new Dictionary<string, RcmpBaseMessage>();
            FillBasicInfoQuery(infoSet);
            // Extended queries are added to the same set as the basic ones, so a single bundled
            // exchange serves both fill steps.
            FillExtendedInfoQuery(infoSet);

            this.IOController.BundleQueryInfo(infoSet.Values);
            // The family is set before GetBasicInfo runs, so it relies on productFamilyCache
            // having been filled by an earlier read.
            extended.Family = this.ProductFamily.Family;
            this.GetBasicInfo(infoSet, extended);
            // GetExtendedInfo also calls GetBasicInfo and replaces DeviceInfoCache with this
            // object.
            this.GetExtendedInfo(infoSet, extended);
            extended.RadioState = RadioState.Programmable;
            return extended;
        }

        /// <summary>
        /// Fill in basic info query set.
        /// </summary>
        /// <param name="infoSet">A collection of all info queried.</param>
        private static void FillBasicInfoQuery(Dictionary<string, RcmpBaseMessage> infoSet)
        {
            infoSet.Add("ModelNumber", new RcmpReadWriteModelNumber(0, null)); // ModelNumber
            infoSet.Add("SerialNumber", new RcmpReadWriteSerialNumber((SerialNumberOperationType)0x00, (string)null)); // Serial Number
            infoSet.Add("CodeplugVersion", new RcmpVersionInformation((VersionInfoType)0x42)); // Codeplug info
            infoSet.Add("SoftwareVersion", new RcmpVersionInformation((VersionInfoType)0x00)); // Software info
            infoSet.Add("UUID", new RcmpReadUUID()); // UUID
        }

        /// <summary>
        /// Fill in extended info query set.
        /// </summary>
        /// <param name="infoSet">A collection of all info queried.</param>
        private static void FillExtendedInfoQuery(Dictionary<string, RcmpBaseMessage> infoSet)
        {
            infoSet.Add("PsdtVersion", new RcmpVersionInformation((VersionInfoType)0x50));

            infoSet.Add("Region", new XcmpCodeplugAttribute(CodeplugAttributeOperation.Read, CodeplugAttributeType.Regional, null));
            infoSet.Add("BootloaderVersion", new RcmpVersionInformation((VersionInfoType)0x30));
            infoSet.Add("L3BootloaderVersion", new RcmpVersionInformation((VersionInfoType)0x35));
            infoSet.Add("KernelVersion", new RcmpVersionInformation((VersionInfoType)0x52));
            infoSet.Add("ConfigurationVersion", new RcmpVersionInformation((VersionInfoType)0x51));

            infoSet.Add("AvailableMemory", new XcmpCodeplugAttribute(CodeplugAttributeOperation.Read, CodeplugAttributeType.AvailableMemory, null));
            infoSet.Add("IsLowBattery", new RcmpRadioStatus(RadioStatusCondition.BatteryLow));

            infoSet.Add("PhysicalSerialNumber", new RcmpRadioStatus(RadioStatusCondition.PhysicalSerialNumber));
            infoSet.Add("SMADate", new RcmpRadioStatus(RadioStatusCondition.SMADate));
            infoSet.Add("WarrantyDate", new RcmpRadioStatus(RadioStatusCondition.WarrantyDate));

            infoSet.Add("IsCLLCapable", new RcmpVersionInformation(VersionInfoType.RemoteSoftwareUpgradeCapability));
        }

        /// <summary>
        /// Get basic device Info from PCR radio.
        /// </summary>
        /// <param name="infoSet">A filled information.</param>
        /// <param name="basic">The instance to be filled up.</param>
        private void GetBasicInfo(Dictionary<string, RcmpBaseMessage> infoSet, DeviceInfo basic)
        {
            // Device strings may carry padding NULs, spaces or line breaks, so these characters
            // are trimmed from the reply text.
            char[] charsToTrim = { '\0', ' ', '\r', '\n' };

            var modelNo = (RcmpReadWriteModelNumber)infoSet["ModelNumber"];
            basic.ModelNumber = modelNo.ModelNumber.Trim(charsToTrim);
            var serialNo = (RcmpReadWriteSerialNumber)infoSet["SerialNumber"];
            // The serial number is decoded from raw ASCII bytes and trimmed only at the end, so
            // leading characters are kept.
            basic.SerialNumber = System.Text.Encoding.ASCII.GetString(serialNo.SerialRawBytes).TrimEnd(charsToTrim);
            var cpVersion = (RcmpVersionInformation)infoSet["CodeplugVersion"];
            basic.CodeplugVersion = cpVersion.VersionInformation.Trim(charsToTrim);
            var swVersion = (RcmpVersionInformation)infoSet["SoftwareVersion"];
            basic.SoftwareVersion = swVersion.VersionInformation.Trim(charsToTrim);
            // The product family is worked out once from the UUID and then reused. For example,
            // UUID bytes 0x1A,0x2B become the hex key "1A2B".
            if (productFamilyCache == null)
            {
                var uuid = (RcmpReadUUID)infoSet["UUID"];
                var uuidStr = BitConverter.ToString(uuid.UUID).Replace("-", string.Empty);
                productFamilyCache = PcrProductFamily.GetPcrProductFamily(uuidStr);
            }

            // The fetcher is created once, from the first model number and codeplug version seen.
            // Later reads do not refresh it.
            if (deviceInfoFetcherCache == null)
            {
                deviceInfoFetcherCache = new DeviceInfoFetcher(this.IOController, ProductFamily, basic.ModelNumber, basic.CodeplugVersion);
            }
        }

        /// <summary>
        /// Fill basic and extended device Info.
        /// </summary>
        /// <param name="infoSet">A filled information.</param>
        /// <param name="extended">The instance to be filled up.</param>
        private void GetExtendedInfo(Dictionary<string, RcmpBaseMessage> infoSet, PCRDeviceInfo extended)
        {
            this.GetBasicInfo(infoSet, extended);

            // The UUID comes from the cached product family, not from this reply set.
            extended.UUID = this.ProductFamily.UUID;

            char[] charsToTrim = { '\0', ' ', '\r', '\n' };
            var psdtVersion = (RcmpVersionInformation)infoSet["PsdtVersion"];
            extended.PsdtVersion = psdtVersion.VersionInformation.Trim(charsToTrim);
            var regional = (XcmpCodeplugAttribute)infoSet["Region"];
            extended.Region = regional.RegionalInformation;
            var bootloader = (RcmpVersionInformation)infoSet["BootloaderVersion"];
            extended.BootloaderVersion = bootloader.VersionInformation.Trim(charsToTrim);
            var l3Bootloader = (RcmpVersionInformation)infoSet["L3BootloaderVersion"];
            extended.L3BootloaderVersion = l3Bootloader.VersionInformation.Trim(charsToTrim);
            // Only repeaters answer the kernel version query.
            var kernelVersion = (RcmpVersionInformation)infoSet["KernelVersion"];
            extended.KernelVersion = kernelVersion.VersionInformation?.Trim(charsToTrim);
            var configVersion = (RcmpVersionInformation)infoSet["ConfigurationVersion"];
            extended.ConfigurationVersion = configVersion.VersionInformation.Trim(charsToTrim);

            var availableMem = (XcmpCodeplugAttribute)infoSet["AvailableMemory"];
            // The reported total allowable memory is narrowed to int. Values above int.MaxValue
            // would wrap in an unchecked context.
            extended.AvailableMemory = (int)availableMem.TotalAllowableMemory;
            RcmpRadioStatus radioStatus = (RcmpRadioStatus)infoSet["PhysicalSerialNumber"];
            // Optional status fields are set only when the radio answered with Success. Otherwise
            // they keep their defaults.
            if (radioStatus.ReplyResult == RcmpReplyResult.Success)
            {
                // The status bytes are rendered as uppercase hex with no separators, e.g.
                // 0x0A,0xFF gives "0AFF".
                extended.PhysicalSerialNumber = BitConverter.ToString(radioStatus.Status).Replace("-", "");
            }

            radioStatus = (RcmpRadioStatus)infoSet["SMADate"];
            if (radioStatus.ReplyResult == RcmpReplyResult.Success)
            {
                // Only the first status byte is stored. The reply must hold at least one byte, or
                // the index throws.
                extended.SMADate = radioStatus.Status[0];
            }

            radioStatus = (RcmpRadioStatus)infoSet["WarrantyDate"];
            if (radioStatus.ReplyResult == RcmpReplyResult.Success)
            {
                extended.WarrantyDate = radioStatus.Status[0];
            }

            // The capability comes from whether the query succeeded, not from the content of the
            // reply.
            extended.IsCLLCapable = infoSet["IsCLLCapable"].ReplyResult == RcmpReplyResult.Success;

            // Each extended read replaces the whole cache, including the low-battery flag.
            this.DeviceInfoCache = new DeviceInfoCache();
            this.DeviceInfoCache.DeviceInfo = extended;
            this.DeviceInfoCache.IsLowBattery = infoSet["IsLowBattery"].ReplyResult == RcmpReplyResult.Success && ((RcmpRadioStatus)infoSet["IsLowBattery"]).Status[0] == 1;
            // The password status is read last, after the cache has been populated.
            this.ReadPasswordStatus(extended);
        }

        /// <summary>
        /// Gets or sets device info cache
        /// </summary>
        private DeviceInfoCache DeviceInfoCache
        {
            get
            {
                // A missing cache is filled by a full extended query. That query sets
                // deviceInfoCache through the setter as a side effect.
                if (this.deviceInfoCache == null)
                {
                    // has some cost, but ok
                    this.ReadExtendedDeviceInfo();
                }

                return this.deviceInfoCache;
            }

            set
            {
                this.deviceInfoCache = value;
            }
        }

        /// <summary>
        /// Switch radio mode.
        /// </summary>
        /// <param name="mode">The mode to be switched.</param>
        public override void SwitchRadioMode(DeviceMode mode)
        {
            base.SwitchRadioMode(mode);
        }
    }
}
