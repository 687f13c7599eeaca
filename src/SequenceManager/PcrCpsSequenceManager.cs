using System;
using System.Collections.Generic;
using System.Linq;
using CommonCommunicationError;
using GeneralError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.IshHandler;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.Rcmp;
using Pritatro.Common.Parameters;

namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// The wired CPS sequence manager of the PCR radios: reads and writes the codeplug partitions
    /// of the product family, the language and TTS packs and the files (voice announcements,
    /// sensor settings, welcome bitmap) through the radio command and ISH handler. The product
    /// family is found from the radio's UUID on first use; the device info fetcher from it.
    /// </summary>
    public class PcrCpsSequenceManager : CpsFileSequenceManagerBase, ICpsSequenceManager
    {
        private const string VoiceAnnouncementSet = "VoiceAnnouncement";
        private const string SensorSettingsSet = "SensorSettings";
        private const string WelcomeBitmapSet = "WelcomeBitmap";
        private const string WoCConfigSet = "WoCConfigFile";

        private readonly IMessageExecutor messageExecutor;
        private readonly int maxPacketSize;

        /// <summary>
        /// Product family found from the radio's UUID; filled on first use or by a bundled read.
        /// </summary>
        private protected PcrProductFamily productFamilyCache;

        /// <summary>
        /// Device info fetcher for the family; filled on first use or by a bundled read.
        /// </summary>
        private protected DeviceInfoFetcher deviceInfoFetcherCache;

        /// <summary>
        /// Feature-enable exchange; set by the managers that are given one.
        /// </summary>
        protected fxpcommunication.FxpCommunication featureEnable;

        /// <summary>
        /// When set, the CFS item (partition 0x87) of the written codeplug is written as well.
        /// </summary>
        protected bool isCfsModifiedForCllDevice;

        public PcrCpsSequenceManager(IMessageExecutor messageExecutor, int maxPacketSize, IRadioCommand ioController, IIshHandler ishHandler)
        {
            this.messageExecutor = messageExecutor;
            this.maxPacketSize = maxPacketSize;
            IOController = ioController;
            IshHandler = ishHandler;
        }

        #region Properties

        public IProgressIndicator ProgressIndicator { get; set; }

        public ExtendedDeviceInfo ExtendedDeviceInfo { get; set; }

        public bool DifferentialWriteCapableRadio { get; set; }

        protected IIshHandler IshHandler { get; private set; }

        /// <summary>
        /// The radio's product family, found from its UUID on first use.
        /// </summary>
        protected PcrProductFamily ProductFamily
        {
            get
            {
                if (productFamilyCache == null)
                {
                    string uuid = BitConverter.ToString(IOController.QueryRadioUUID()).Replace("-", string.Empty);
                    productFamilyCache = PcrProductFamily.GetPcrProductFamily(uuid);
                }

                return productFamilyCache;
            }
        }

        /// <summary>
        /// Device info queries gated by the family's rules; reads the model and codeplug version on
        /// first use.
        /// </summary>
        private protected DeviceInfoFetcher DeviceInfoFetcher
        {
            get
            {
                if (deviceInfoFetcherCache == null)
                {
                    deviceInfoFetcherCache = new DeviceInfoFetcher(IOController, ProductFamily);
                }

                return deviceInfoFetcherCache;
            }
        }

        #endregion

        #region Session

        /// <summary>
        /// A session that writes or updates puts the radio into program mode; a refusal ends the
        /// open with the radio's error.
        /// </summary>
        public virtual void OpenSession(ushort sessionId, RadioOperation operation)
        {
            UpdateMaxDataTransferSize();
            if ((operation & (RadioOperation.Write | RadioOperation.UpdateDevice)) != 0)
            {
                IOController.EnterProgramMode(0, null);
            }
        }

        /// <summary>
        /// A session that wrote or updated leaves program mode, unless a deploy is pending.
        /// </summary>
        public virtual void CloseSession(ushort sessionId, RadioOperation operation, bool pendingDeploy)
        {
            if (!pendingDeploy && (operation & (RadioOperation.Write | RadioOperation.UpdateDevice)) != 0)
            {
                IOController.EnterProgramMode(1, null);
            }
        }

        public virtual bool UpdateProgrammingStatus(ProgrammingStatus status, ushort sessionID)
        {
            return IOController.UpdateProgrammingStatus(status, sessionID);
        }

        public bool DifferentialWriteSupported(ushort sessionID, RadioOperation operation)
        {
            return DifferentialWriteCapableRadio;
        }

        public void UpdateDigitalSignature(ExtendedDeviceInfo extendedDeviceInfo)
        {
            ExtendedDeviceInfo = extendedDeviceInfo;
        }

        #endregion

        #region Device info

        public virtual DeviceInfo ReadDeviceInfo()
        {
            DeviceInfo info = new DeviceInfo();
            ReadBasicInfo(info);
            CheckSecurityCapability(info);
            return info;
        }

        public virtual ExtendedDeviceInfo ReadExtendedDeviceInfo()
        {
            PCRDeviceInfo info = new PCRDeviceInfo();
            ReadBasicInfo(info);
            info.UUID = ProductFamily.UUID;
            info.PsdtVersion = IOController.QueryPsdtVersion().TrimEnd('\0');
            info.Region = DeviceInfoFetcher.GetDeviceInfo<byte>(DeviceInfoField.Region);
            info.AvailableMemory = DeviceInfoFetcher.GetDeviceInfo<int>(DeviceInfoField.AvailableMemory);
            info.BootloaderVersion = DeviceInfoFetcher.GetDeviceInfo<string>(DeviceInfoField.BootloaderVersion);
            info.L3BootloaderVersion = DeviceInfoFetcher.GetDeviceInfo<string>(DeviceInfoField.L3BootloaderVersion);
            info.KernelVersion = DeviceInfoFetcher.GetDeviceInfo<string>(DeviceInfoField.KernelVersion);
            info.ConfigurationVersion = DeviceInfoFetcher.GetDeviceInfo<string>(DeviceInfoField.ConfigurationVersion);
            info.PhysicalSerialNumber = DeviceInfoFetcher.GetDeviceInfo<string>(DeviceInfoField.PhysicalSerialNumber);
            info.SMADate = DeviceInfoFetcher.GetDeviceInfo<byte>(DeviceInfoField.SMADate);
            info.WarrantyDate = DeviceInfoFetcher.GetDeviceInfo<byte>(DeviceInfoField.WarrantyDate);
            info.IsCLLCapable = DeviceInfoFetcher.GetDeviceInfo<bool>(DeviceInfoField.IsCLLCapable);
            ReadPasswordStatus(info);
            ExtendedDeviceInfo = info;
            return info;
        }

        private void ReadBasicInfo(DeviceInfo info)
        {
            info.ModelNumber = DeviceInfoFetcher.ModelNumber.Trim('\0', ' ');
            info.SerialNumber = DeviceInfoFetcher.GetDeviceInfo<string>(DeviceInfoField.SerialNumber);
            info.SoftwareVersion = IOController.QuerySoftwareVersion().TrimEnd('\0');
            info.CodeplugVersion = DeviceInfoFetcher.CodeplugVersion;
            info.Family = DeviceInfoFetcher.ProductFamily;
            info.RadioState = RadioState.Programmable;
        }

        /// <summary>
        /// Records whether the radio can take a TLS-PSK connection (its security capability is
        /// non-zero).
        /// </summary>
        public void CheckSecurityCapability(DeviceInfo deviceInfo)
        {
            byte capability = IOController.QuerySecurityCapability(ProductFamily.Family);
            if (deviceInfo.ConnectionInfo != null)
            {
                deviceInfo.ConnectionInfo.IsTlsPskCompatible = capability != 0;
            }
        }

        /// <summary>
        /// The password status, where the family supports it; none for a radio without a password.
        /// </summary>
        protected void ReadPasswordStatus(PCRDeviceInfo deviceInfo)
        {
            try
            {
                deviceInfo.PasswordStatus = DeviceInfoFetcher.GetDeviceInfo<PasswordStatus>(DeviceInfoField.PasswordStatus);
            }
            catch (CommonCommunicationException ex)
            {
                if (ex.ErrorCode != (int)CommonCommunicationErrorCode.PasswordNotConfigured)
                {
                    throw;
                }
            }
        }

        public byte QueryRadioUpdateStatus()
        {
            return DeviceInfoFetcher.QueryRadioUpdateStatus();
        }

        /// <summary>
        /// Fills each pair whose key names a device info field with its value read from the radio.
        /// </summary>
        public void ReadRadioParameters(RadioParameterPairs paramPairs)
        {
            foreach (string key in paramPairs.Keys.ToList())
            {
                DeviceInfoField field;
                if (Enum.TryParse(key, out field))
                {
                    object value = DeviceInfoFetcher.GetDeviceInfo<object>(field);
                    paramPairs[key] = value == null ? null : value.ToString();
                }
            }
        }

        public PasswordStatus ValidateLocalPassword(string password)
        {
            return IOController.ValidateLocalPassword(password);
        }

        #endregion

        #region Read

        /// <summary>
        /// Reads the family's codeplug partitions, the language and TTS packs the family supports
        /// and its files.
        /// </summary>
        public virtual PbaObject ReadDevice(PbaObject referencePba, ushort sessionID, List<ushort> skippedIshTypes = null)
        {
            UpdateMaxDataTransferSize();
            PbaObject pba = new PbaObject();

            IshItemCollection items = new IshItemCollection();
            IshHandler.ReadIshPartions(items, ProductFamily.ReadPartitions.ToArray(), new IteratedProgressIndicator(ProgressIndicator, 0.7), null, skippedIshTypes);
            pba.SetCodeplug(items);
            pba.CodeplugData.CPVersion = DeviceInfoFetcher.CodeplugVersion;

            if (DeviceInfoFetcher.IsInfoSupported(DeviceInfoField.LanguagePackInfo))
            {
                pba.LanguagePackData = ReadLanguagePacksInfo();
            }

            if (DeviceInfoFetcher.IsInfoSupported(DeviceInfoField.TTSLanguagePackInfo))
            {
                pba.TTSLanguagePackData = ReadTTSLanguagePacksInfo();
            }

            ReadFileItems(pba, referencePba, 0.75);
            ProgressIndicator?.UpdateProgress(1.0, ProgressStatus.Done);
            return pba;
        }

        /// <summary>
        /// Adds the family's file sets to the read PBA: voice announcements, sensor settings (from
        /// codeplug 160000 on), the welcome bitmap and the WoC configuration file (from 252200 on).
        /// Files the reference PBA already holds with the same name, partition and size are not
        /// read again.
        /// </summary>
        protected void ReadFileItems(PbaObject pba, PbaObject referencePba, double startProgress)
        {
            ProgressIndicator?.UpdateProgress(startProgress);
            IProgressIndicator share = new IteratedProgressIndicator(ProgressIndicator, (1.0 - startProgress) / 4);

            if (IsParadiseOrLightFamilies(ProductFamily.Family))
            {
                FileSet radioFiles = ReadVoiceAnnouncementFilesList(ProductFamily.VAReadFileLists);
                List<FileItem> known = referencePba?.GetFileListBySetName(VoiceAnnouncementSet) ?? new List<FileItem>();
                pba.FileSetList.Add(ReadFilesNotKnown(radioFiles, known, share,
                    read => new VoiceAnnouncementFileReadHelper(this, known, read)));
            }

            if (IsParadiseOrPrimeFamilies(ProductFamily.Family)
                && string.Compare(DeviceInfoFetcher.CodeplugVersion, PcrConstants.ParadiseSensorFileSupportCodeplugVersion, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                FileSet radioFiles = ReadSensorSettingsFilesList(ProductFamily.SensorReadFileLists);
                List<FileItem> known = referencePba?.GetFileListBySetName(SensorSettingsSet) ?? new List<FileItem>();
                pba.FileSetList.Add(ReadFilesNotKnown(radioFiles, known, share,
                    read => new TedsSensorFileReadHelper(this, known, read)));
            }

            FileItem welcomeBitmap = DeviceInfoFetcher.GetDeviceInfo<FileItem>(DeviceInfoField.WelcomeBitmap);
            if (welcomeBitmap != null)
            {
                welcomeBitmap.Name = WelcomeBitmapSet;
                pba.FileSetList.Add(new FileSet { Name = WelcomeBitmapSet, FileItemsList = new List<FileItem> { welcomeBitmap } });
            }

            if (ProductFamily.WoCConfigFileList != null
                && string.Compare(DeviceInfoFetcher.CodeplugVersion, PcrConstants.ParadiseWoCConfigFileSupportCodeplugVersion, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                List<FileItem> files = ReadFilesListInDir(ProductFamily.WoCConfigFileList).Select(ReadFile).ToList();
                pba.FileSetList.Add(new FileSet { Name = WoCConfigSet, FileItemsList = files });
            }
        }

        private static FileSet ReadFilesNotKnown(FileSet radioFiles, List<FileItem> known, IProgressIndicator progress,
            Func<List<FileItem>, IContentHelper<FileItem>> createHelper)
        {
            List<FileItem> read = new List<FileItem>();
            IContentHelper<FileItem> helper = createHelper(read);
            new ContentSyncer<FileItem>(helper).Excute(radioFiles.FileItemsList, progress);

            // Files already known and still on the radio are kept as they are.
            foreach (FileItem file in known)
            {
                if (radioFiles.FileItemsList.Any(radio => helper.WriteComparer.Equals(file, radio)))
                {
                    read.Add(file);
                }
            }

            return new FileSet { Name = radioFiles.Name, FileItemsList = read };
        }

        /// <summary>
        /// The voice announcement files on the radio (names, partitions and sizes) in the given
        /// directories.
        /// </summary>
        protected FileSet ReadVoiceAnnouncementFilesList(List<FileItem> directories)
        {
            return ReadFilesList(VoiceAnnouncementSet, directories);
        }

        /// <summary>
        /// The sensor settings files on the radio (names, partitions and sizes) in the given
        /// directories.
        /// </summary>
        protected FileSet ReadSensorSettingsFilesList(List<FileItem> directories)
        {
            return ReadFilesList(SensorSettingsSet, directories);
        }

        private FileSet ReadFilesList(string setName, List<FileItem> directories)
        {
            List<FileItem> files = new List<FileItem>();
            foreach (FileItem directory in directories ?? new List<FileItem>())
            {
                files.AddRange(ReadFilesListInDir(directory));
            }

            return new FileSet { Name = setName, FileItemsList = files };
        }

        #endregion

        #region Write

        /// <summary>
        /// Checks the PBA against the radio, writes its codeplug (or the one StartWrite merged)
        /// into the family's write partitions, then lets EndWrite finish.
        /// </summary>
        public virtual PbaObject WriteDevice(PbaObject pbaObject, ushort sessionID, string pcrNewPassword, bool hostedDepotOperation)
        {
            UpdateMaxDataTransferSize();
            WriteValidation(pbaObject);

            PackedRadioData codeplug = StartWrite(pbaObject);
            PackedRadioData toWrite = codeplug ?? pbaObject.CodeplugData;
            if (toWrite != null)
            {
                WriteCodeplug(toWrite.ToIshItemCollection());
            }

            return EndWrite(ExtendedDeviceInfo, pbaObject, sessionID, codeplug);
        }

        /// <summary>
        /// Runs before the codeplug is written; a non-null result is written instead of the PBA's
        /// codeplug.
        /// </summary>
        protected virtual PackedRadioData StartWrite(PbaObject writePBA)
        {
            ProgressIndicator?.UpdateProgress(0, ProgressStatus.WRITING);
            return null;
        }

        /// <summary>
        /// Runs after the codeplug is written: writes the welcome bitmap set when the PBA has one.
        /// </summary>
        protected virtual PbaObject EndWrite(DeviceInfo deviceInfo, PbaObject pba, ushort sessionID, PackedRadioData codeplug)
        {
            List<FileItem> welcomeBitmap = pba.GetFileListBySetName(WelcomeBitmapSet);
            if (welcomeBitmap != null && welcomeBitmap.Count > 0)
            {
                WriteWelcomeBitmap(welcomeBitmap);
            }

            ProgressIndicator?.UpdateProgress(1.0, ProgressStatus.Done);
            return pba;
        }

        /// <summary>
        /// Deletes the radio's items in the write partitions that the codeplug no longer holds,
        /// writes the codeplug's items of those partitions and reorganises them.
        /// </summary>
        private void WriteCodeplug(IshItemCollection codeplug)
        {
            List<byte> partitions = new List<byte>(ProductFamily.WritePartitions);
            if (isCfsModifiedForCllDevice && !partitions.Contains((byte)PcrPartition.Cfs))
            {
                partitions.Add((byte)PcrPartition.Cfs);
            }

            List<IshHeader> inRadio = new List<IshHeader>();
            foreach (byte partition in partitions)
            {
                inRadio.AddRange(IshHandler.ReadIshTypeIdPairSet(partition, null));
            }

            List<IshHeader> toDelete = inRadio.Where(header => !codeplug.ContainsHeader(header)).ToList();
            if (toDelete.Count > 0)
            {
                IshHandler.DeleteIshItem(toDelete, null);
            }

            IshItemCollection toWrite = new IshItemCollection();
            foreach (IshHeader header in codeplug.Headers.Where(h => partitions.Contains(h.PartitionNumber)))
            {
                toWrite.Add(header, codeplug[header]);
            }

            IshHandler.WriteIshItems(toWrite, new IteratedProgressIndicator(ProgressIndicator, 0.6));
            IshHandler.ReorgIshPartition(partitions);
        }

        /// <summary>
        /// The radio's headers (of the given list) that the PBA's codeplug does not hold.
        /// </summary>
        protected List<IshHeader> GetIshItemsToDelete(PbaObject writePba, List<IshHeader> ishHeadersInRadio)
        {
            IshItemCollection inPba = writePba.GetCodeplugInIshItemCollection();
            return ishHeadersInRadio.Where(header => !inPba.ContainsHeader(header)).ToList();
        }

        /// <summary>
        /// Checks the PBA's validation entries that name a device value (ModelNumber,
        /// SerialNumber, CodeplugVersion, SoftwareVersion) against the radio; a failed check
        /// throws the error the entry names.
        /// </summary>
        protected void WriteValidation(PbaObject pbaObject)
        {
            if (pbaObject == null)
            {
                throw new GeneralException(GeneralErrorCode.CodePlugAPI_InvalidNullParameter);
            }

            foreach (ValidationInfo validation in pbaObject.ValidationInfos ?? new List<ValidationInfo>())
            {
                string radioValue;
                switch (validation.ID)
                {
                    case "ModelNumber":
                        radioValue = DeviceInfoFetcher.ModelNumber.Trim('\0', ' ');
                        break;
                    case "SerialNumber":
                        radioValue = DeviceInfoFetcher.GetDeviceInfo<string>(DeviceInfoField.SerialNumber);
                        break;
                    case "CodeplugVersion":
                        radioValue = DeviceInfoFetcher.CodeplugVersion;
                        break;
                    case "SoftwareVersion":
                        radioValue = IOController.QuerySoftwareVersion().TrimEnd('\0');
                        break;
                    default:
                        continue;
                }

                int compare = string.Compare(radioValue, validation.Value, StringComparison.Ordinal);
                bool passed;
                switch (validation.ValidationMethod)
                {
                    case ValidationMethod.gt: passed = compare > 0; break;
                    case ValidationMethod.lt: passed = compare < 0; break;
                    case ValidationMethod.ge: passed = compare >= 0; break;
                    case ValidationMethod.le: passed = compare <= 0; break;
                    default: passed = compare == 0; break;
                }

                if (!passed)
                {
                    throw new CommonCommunicationException(validation.ErrorCodeToThrow, validation.ErrorIdToThrow);
                }
            }
        }

        /// <summary>
        /// Writes the welcome bitmap to where the family keeps it.
        /// </summary>
        protected void WriteWelcomeBitmap(List<FileItem> welcomeBitmap)
        {
            FileItem target;
            if (ProductFamily.ReadFiles == null || !ProductFamily.ReadFiles.TryGetValue(WelcomeBitmapSet, out target))
            {
                return;
            }

            foreach (FileItem bitmap in welcomeBitmap)
            {
                WriteFile(new FileItem(target.PartionID, target.FilePath, bitmap.FileSize, bitmap.FileContent, bitmap.URI));
            }
        }

        #endregion

        #region Language packs

        public LanguagePackData ReadLanguagePacksInfo()
        {
            return IOController.ReadLanguagePackData();
        }

        public void WriteLanguagePacks(LanguagePackData langPackData)
        {
            List<PcrLanguagePackInfo> packs = langPackData.LanguagePacks.OfType<PcrLanguagePackInfo>().Where(p => !(p is TTSLanguagePackInfo)).ToList();
            foreach (PcrLanguagePackInfo pack in packs)
            {
                IOController.WriteLanguagePack(pack, PcrConstants.MaxXcmpPacketSize, IsBigEndianForPackID, new IteratedProgressIndicator(ProgressIndicator, 1.0 / packs.Count));
            }
        }

        public void DeleteLanguagePacks(LanguagePackData langPackData)
        {
            foreach (PcrLanguagePackInfo pack in langPackData.LanguagePacks.OfType<PcrLanguagePackInfo>())
            {
                IOController.DeleteLanguagePack(pack.PackID, IsBigEndianForPackID);
            }
        }

        public LanguagePackData ReadTTSLanguagePacksInfo()
        {
            return IOController.ReadTTSLanguagePackData();
        }

        public void WriteTTSLanguagePacks(LanguagePackData langPackData)
        {
            List<TTSLanguagePackInfo> packs = langPackData.LanguagePacks.OfType<TTSLanguagePackInfo>().ToList();
            foreach (TTSLanguagePackInfo pack in packs)
            {
                IOController.WriteTTSLanguagePack(pack, PcrConstants.MaxXcmpPacketSize, IsBigEndianForPackID, new IteratedProgressIndicator(ProgressIndicator, 1.0 / packs.Count));
            }
        }

        public void DeleteTTSLanguagePacks(LanguagePackData langPackData)
        {
            foreach (TTSLanguagePackInfo pack in langPackData.LanguagePacks.OfType<TTSLanguagePackInfo>())
            {
                IOController.DeleteTTSLanguagePack(pack.PackID, IsBigEndianForPackID);
            }
        }

        /// <summary>
        /// Paradise and light radios take pack IDs big-endian.
        /// </summary>
        private bool IsBigEndianForPackID
        {
            get { return IsParadiseOrLightFamilies(ProductFamily.Family); }
        }

        #endregion

        #region Radio control

        /// <summary>
        /// Program mode, boot mode, or back to normal (a reset).
        /// </summary>
        public virtual void SwitchRadioMode(DeviceMode mode)
        {
            switch (mode)
            {
                case DeviceMode.ProgrammingMode:
                    IOController.EnterProgramMode(0, null);
                    break;
                case DeviceMode.RP_DEVICE_MODE_BOOT:
                    IOController.EnterBootMode();
                    break;
                case DeviceMode.NormalMode:
                case DeviceMode.RP_DEVICE_MODE_NORMAL:
                    IOController.ResetRadio();
                    break;
                default:
                    throw new GeneralException(GeneralErrorCode.InvalidParameter);
            }
        }

        public void SendFPGAErase(RadioImage.UpdateFileType fileType)
        {
            IOController.SendFPGAErase(GetFpgaOperationID(fileType));
        }

        public void SendFPGAReset(RadioImage.UpdateFileType fileType)
        {
            IOController.SendFPGAReset(GetFpgaOperationID(fileType));
        }

        /// <summary>
        /// The analog FPGA is the controller FPGA, the Wi-Fi one the wireline FPGA.
        /// </summary>
        private static FpgaOperationID GetFpgaOperationID(RadioImage.UpdateFileType fileType)
        {
            switch (fileType)
            {
                case RadioImage.UpdateFileType.ANALOG_FPGA:
                    return FpgaOperationID.BanditController;
                case RadioImage.UpdateFileType.WIFI_FPGA:
                    return FpgaOperationID.BanditWireline;
                default:
                    throw new GeneralException(GeneralErrorCode.InvalidParameter);
            }
        }

        public void UpdateMACAddress(byte[] macAddress)
        {
            IOController.UpdateMACAddress(macAddress);
        }

        public bool SetFWDLConfig(ushort tg, string version)
        {
            IOController controller = IOController as IOController;
            if (controller == null)
            {
                throw new GeneralException(GeneralErrorCode.OperationNotSupported);
            }

            return controller.SetDownLoadTGVersion(tg, version);
        }

        /// <summary>
        /// Reads the ISH items of the given headers.
        /// </summary>
        public PbaObject ReadBlocks<T>(ICollection<T> blockList)
        {
            List<IshHeader> headers = blockList.OfType<IshHeader>().ToList();
            if (headers.Count != blockList.Count)
            {
                throw new GeneralException(GeneralErrorCode.InvalidParameter);
            }

            PbaObject pba = new PbaObject();
            pba.SetCodeplug(IshHandler.ReadIshItems(headers, ProgressIndicator));
            return pba;
        }

        #endregion

        #region Features

        /// <summary>
        /// Sends each feature code through the feature-enable exchange.
        /// </summary>
        public void EnableFeature(string fwVersion, string serialNumber, string xmlHashInput, List<byte[]> featureCodeIDs)
        {
            if (featureEnable == null)
            {
                throw new GeneralException(GeneralErrorCode.OperationNotSupported);
            }

            byte[] hashInput = featureEnable.CreateHashInput(xmlHashInput);
            foreach (byte[] featureCodeID in featureCodeIDs)
            {
                featureEnable.Enable(fwVersion, serialNumber, hashInput, featureCodeID);
            }
        }

        /// <summary>
        /// A capability (licence) file is written to the radio's file system.
        /// </summary>
        public void EnableFeatures(FileItem capabilityFile)
        {
            WriteFile(capabilityFile, ProgressIndicator);
        }

        public string ReadHashInputAndValidate(PbaObject validatePba, List<DataBlockItem> blockList)
        {
            throw new GeneralException(GeneralErrorCode.OperationNotSupported);
        }

        #endregion

        #region Families

        /// <summary>
        /// Paradise and the light families built on it (CEDEC, Crown Media).
        /// </summary>
        protected static bool IsParadiseOrLightFamilies(CommonUtil.ProductFamily family)
        {
            return family == CommonUtil.ProductFamily.Paradise
                || family == CommonUtil.ProductFamily.CEDEC
                || family == CommonUtil.ProductFamily.CrownMedia_Mag_One_BPlus;
        }

        /// <summary>
        /// Paradise and the prime families (ProductFamily.MACKENZIE, ProductFamily.MOTOTRBO_ION).
        /// </summary>
        protected static bool IsParadiseOrPrimeFamilies(CommonUtil.ProductFamily family)
        {
            return family == CommonUtil.ProductFamily.Paradise
                || family == CommonUtil.ProductFamily.MACKENZIE
                || family == CommonUtil.ProductFamily.MOTOTRBO_ION;
        }

        /// <summary>
        /// Families whose codeplug is merged with the radio's before a wired write.
        /// </summary>
        protected static bool IsWiredUpgradableFamily(CommonUtil.ProductFamily family)
        {
            return IsParadiseOrLightFamilies(family) || IsParadiseOrPrimeFamilies(family);
        }

        #endregion
    }
}
