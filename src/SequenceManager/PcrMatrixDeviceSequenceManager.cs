/*
 * Runs reads, writes, updates and image reads against a radio, and switches the radio into a USB
 * boot mode when raw memory access is needed. A nested connector handles the switch. It commands
 * boot mode, lists the boot-mode USB devices and takes a system-wide named mutex for each device
 * path. It picks the right radio by loading a RAM downloader onto each candidate and comparing the
 * serial numbers read from its security partition with the expected one. Once a radio matches, the
 * executor's pipe is replaced by the boot-mode pipe, IsInBootMode is set, and callers hold the
 * returned locker in a using block around the base operation. CloseSession comes last: in boot
 * mode it retakes the device mutex and resets the radio, and in every case it clears the flag and
 * closes the port.
 */
using CommonCommunicationError;
using GeneralError;
using IshUpgradeUtility;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.LogUtility;
using static Pritatro.Common.Communication.Pba.RadioImage;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.SequenceManager
{
    using Pritatro.Common.Communication.CommunicationPipe.Fudally;
    using Pritatro.Common.Communication.IshHandler;
    using Pritatro.Common.CustomException;

    /// <summary>
    /// Matrix RCMP Sequence manager
    /// Interacts directly with the radio
    /// </summary>
    public class PcrMatrixDeviceSequenceManager : PcrDeviceUpdateBootSequencer
    {
        /// <summary>
        /// Milliseconds slept after EnterBootMode so the device can re-enumerate on USB. The next
        /// two values are the pause after an attempt that found no open pipe and the total number
        /// of connection attempts.
        /// </summary>
        private const int BootModeSwitchTime = 5000;
        private const int BootModeTimeBetweenFailures = 2000;
        private const int BootModeConnectionRetries = 3;
        /// <summary>
        /// Kept so the connector can build temporary executors and handlers with the same packet
        /// size while it probes boot-mode devices.
        /// </summary>
        private readonly int _maxWirePacketSize;
        private const string LoggerName = "PCR_DP";

        /// <summary>
        /// The boot mode connector.
        /// </summary>
        protected BootModeSynchronizedConnector BootModeConnector;

        /// <summary>
        /// Ram downloader file path
        /// </summary>
        protected readonly string RamdownloaderFile = PcrConstants.RamdownloaderFile;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="deviceInfo">Device info.</param>
        /// <param name="messageExecutor">The message executor.</param>
        /// <param name="maxWirePacketSize">The max wire packet size.</param>
        /// <param name="ioController">The IRadio command.</param>
        /// <param name="ishHandler">The ISH handler.</param>
        public PcrMatrixDeviceSequenceManager(
            DeviceInfo deviceInfo,
            PcrRcmpMessageExecutor messageExecutor,
            int maxWirePacketSize,
            IRadioCommand ioController,
            IIshHandler ishHandler)
            : base(messageExecutor, maxWirePacketSize, ioController, ishHandler)
        {
            // The executor is stored here as well as in the base class, because the connector
            // later swaps its CommPipe for the boot-mode pipe. deviceInfo may be null, as it is
            // for the temporary managers the connector builds while probing.
            MessageExecutor = messageExecutor;
            m_maxDataPayload = 9568256;
            _maxWirePacketSize = maxWirePacketSize;
            // Boot operations get the same maximum payload that was just stored.
            BootOperations = new PcrBootOperations(messageExecutor, m_maxDataPayload, true);
            DeviceInfo = deviceInfo;
            // The connector keeps a back reference to this manager. It reads DeviceInfo,
            // RamdownloaderFile and the packet size from it, and sets IsInBootMode, RxBrickAddr
            // and IsDualDevice on it.
            BootModeConnector = new BootModeSynchronizedConnector(this);
        }

        #region Properties
        /// <summary>
        /// Gets device info of passed in device.
        /// </summary>
        protected DeviceInfo DeviceInfo { get; }

        /// <summary>
        /// Gets or sets a value indicating whether is in boot mode.
        /// </summary>
        protected bool IsInBootMode { get; set; }

        /// <summary>
        /// Gets or sets RX brick address.
        /// </summary>
        protected ushort RxBrickAddr { get; set; }

        /// <summary>
        /// Gets the PCR message executor.
        /// </summary>
        protected PcrRcmpMessageExecutor MessageExecutor { get; }
        #endregion Properties

        /// <summary>
        /// Read a selected devices in the list of ISH items from device.
        /// In this method, device is switched to boot mode. Boot mode is used to read codeplug partitions image in bytes, and read radio in EPP.
        /// </summary>
        /// <param name="referencePba">The Reference Pba Object object.</param>
        /// <param name="sessionId">New session identifier.</param>
        /// <param name="skippedIshTypes">Ish types to be skipped (optional).</param>
        /// <returns>Updated PBA object with current radio data.</returns>
        public override PbaObject ReadDevice(PbaObject referencePba, ushort sessionId, List<ushort> skippedIshTypes = null)
        {

            // In lower progress range of 10% of the progress bar.
            bool isInBootModeRequired = IsDevice32Platform() && IsBootloaderVersionSupported();
            // Progress split, traced: when boot mode is needed, the base read fills 0-10, the
            // switch fills 11-50 and the partition read fills 51-100. Otherwise the base read
            // alone fills 0-100.
            int progressStart = 0;
            int progressEnd = isInBootModeRequired ? 10 : 100;
            ProgressIndicator?.SetCurrentScope(progressStart, progressEnd);

            // The normal read runs before the radio leaves normal mode. Its result is the object
            // that later receives the partition image.
            PbaObject returnPba = base.ReadDevice(referencePba, sessionId, skippedIshTypes);

            // 4.2) Read Codeplug Data from device - Boot Mode operations
            if (isInBootModeRequired)
            {
                // In range 10-50% of the progress bar.
                progressStart = progressEnd + 1;
                // In this branch progressEnd was 10, so the switch scope becomes 11-50.
                progressEnd += 40;
                this.ProgressIndicator?.SetCurrentScope(progressStart, progressEnd);

                // Disposing the locker at the end of the block releases the device mutex. The
                // radio stays in boot mode, and IsInBootMode stays set, until CloseSession.
                using (BootModeConnector.SwitchDeviceToBootModeAndCreateLock(this.ProgressIndicator))
                {
                    // Completes the 11-50 scope, which the switch fills step by step.
                    this.ProgressIndicator?.UpdateProgress(1.0);

                    // In range 50-100% of the progress bar.
                    progressStart = progressEnd + 1;
                    progressEnd = 100;
                    this.ProgressIndicator?.SetCurrentScope(progressStart, progressEnd);
                    // The partition and PSDT bytes are attached as UpdateData to the object
                    // returned by the base read.
                    returnPba.UpdateData = GetCpPartitionsImage();
                }
            }

            return returnPba;
        }

        /// <summary>
        /// Write the selected devices into the list of ISH items from device.
        /// </summary>
        /// <param name="pbaObject">The import Pba Object object.</param>
        /// <param name="sessionId">session identifier.</param>
        /// <param name="pcrNewPassword">new password.</param>
        /// <param name="hostedDepotOperation">hosted Depot Operation.</param>
        /// <returns>The Pba object.</returns>
        public override PbaObject WriteDevice(PbaObject pbaObject, ushort sessionId, string pcrNewPassword, bool hostedDepotOperation)
        {
            PackedRadioData readData;

            // In range 0-40% of the progress bar.
            this.ProgressIndicator?.SetCurrentScope(0, 40);
            // The merged codeplug is built from the radio's current ISH items before the base
            // write runs, with the PBA's partition-128 items laid over them.
            readData = SyncCodeplug(pbaObject);

            // In range 41-100% of the progress bar.
            this.ProgressIndicator?.SetCurrentScope(41, 100);
            // The base write runs in the 41-100 scope, and the object it returns then carries the
            // merged codeplug.
            PbaObject writePba = base.WriteDevice(pbaObject, sessionId, null, hostedDepotOperation);

            if (readData != null)
            {
                writePba.CodeplugData = readData;
            }

            return writePba;
        }

        /// <summary>
        /// The update device.
        /// </summary>
        /// <param name="pbaObject">The PBA object.</param>
        /// <param name="sessionId">The session identifier.</param>
        /// <param name="hostedDepotOperation">The hosted Depot Operation.</param>
        /// <exception cref="ArgumentNullException">The Validation method has been called but tries to Validate an empty pbaObject.....</exception>
        /// <exception cref="InvalidOperationException"> The Validation method has been called but the pbaObject.FirmwareData is null.....</exception>
        public override void UpdateDevice(PbaObject pbaObject, ushort sessionId, bool hostedDepotOperation)
        {
            // Validation runs before the switch, so an invalid object throws without putting the
            // radio into boot mode.
            WriteValidation(pbaObject);
            // The base update runs entirely over the boot-mode pipe while the device mutex is
            // held.
            using (BootModeConnector.SwitchDeviceToBootModeAndCreateLock(ProgressIndicator))
            {
                base.UpdateDevice(pbaObject, sessionId, hostedDepotOperation);
            }
        }

        /// <summary>
        /// The read image.
        /// </summary>
        /// <param name="images">The images.</param>
        /// <returns>
        /// The <see cref="UpdateDeviceData"/>.
        /// </returns>
        public override UpdateDeviceData ReadImage(UpdateDeviceData images)
        {
            UpdateDeviceData result;
            // Same pattern as UpdateDevice: switch, or reuse boot mode if already in it, hold the
            // device mutex during the base read, and release it on exit.
            using (BootModeConnector.SwitchDeviceToBootModeAndCreateLock(ProgressIndicator))
            {
                result = base.ReadImage(images);
            }
            return result;
        }

        /// <summary>
        /// Close the session, flush write buffer.
        /// </summary>
        /// <param name="sessionId">session identifier.</param>
        /// <param name="operation">Radio Operation.</param>
        /// <param name="pendingDeploy">pending Deploy.</param>
        public override void CloseSession(ushort sessionId, RadioOperation operation, bool pendingDeploy)
        {
            // The finally runs on both branches and even if the reset throws, so IsInBootMode is
            // false after every CloseSession.
            try
            {
                // Outside boot mode the base close handles the session, and the finally still
                // closes the port after it returns.
                if (!IsInBootMode)
                {
                    base.CloseSession(sessionId, operation, pendingDeploy);
                    return;
                }

                // WaitForReset retakes the device mutex, waiting up to 120000 ms per boot-mode
                // device found at connection time. It needs an earlier successful switch, because
                // Lock throws GeneralException when no device mutex is stored.
                using (BootModeConnector.WaitForReset())
                {
                    // Reset radio in protected mode
                    TraceLogger.Instance.WriteVerbose("Reset Radio on PcrMatrixDeviceSequenceManager");
                    // The reset runs inside the lock. The lock is released when the using block
                    // ends, before the finally runs.
                    IOController.ResetRadio();
                }
            }
            finally
            {
                IsInBootMode = false;
                // This closes whichever pipe the executor holds now, which is the boot-mode pipe
                // after a switch.
                MessageExecutor.CommPipe.ClosePort();
            }
        }

        /// <summary>
        /// Gets codeplug partitions image bytes from radio.
        /// </summary>
        /// <returns>The update device data instanse with codeplug partitions image.</returns>
        private UpdateDeviceData GetCpPartitionsImage()
        {
            // Order matters here. The PSDT is read first because every partition address comes
            // from it. The PSDT images join the result only after base.ReadImage, so that call
            // reads just the partition ranges.
            UpdateDeviceData returnValue = new UpdateDeviceData();
            PcrMemoryImage psdtImage;
            PcrMemoryImage psdtImageRemote = null;
            try
            {
                // In range 50-90% of the progress bar.
                psdtImage = CreatePcrMemoryImageObject(UpdateFileType.PSDTFile, false);
                // The PSDT read gets 40% of the current scope through an iterated indicator. In
                // the dual branch the remote PSDT takes another 40%.
                ReadPSDT(psdtImage, new IteratedProgressIndicator(this.ProgressIndicator, 0.4));

                // create codeplug partitions image for local radio and add it to our return value,
                PcrMemoryImage codeplug = CreatePcrMemoryImageObject(UpdateFileType.Security_Partition_SECA, false);
                // Takes SECA's range from the local PSDT and stores it with the fixed offset
                // applied. TUNA below is resolved the same way.
                GetImageStartEndAddress(psdtImage, codeplug);
                returnValue.MemoryImages.Add(codeplug);

                PcrMemoryImage tunaBackup = CreatePcrMemoryImageObject(UpdateFileType.CP_Partition_Backup_TUNA, false);
                GetImageStartEndAddress(psdtImage, tunaBackup);
                returnValue.MemoryImages.Add(tunaBackup);

                // Remote images are created with isRemoteBrick true. Their addresses are resolved
                // between RemoteConnect and RemoteDisconnect, using the RX brick address the
                // connector found during the switch.
                if (IsDualDevice)
                {
                    // prepare RX brick and dispose communication channel
                    BootOperations.RemoteConnect(RxBrickAddr);

                    // create codeplug partitions image for remote radio and add it to our return value,
                    psdtImageRemote = CreatePcrMemoryImageObject(UpdateFileType.PSDTFile, true);
                    ReadPSDT(psdtImageRemote, new IteratedProgressIndicator(this.ProgressIndicator, 0.4));
                    codeplug = CreatePcrMemoryImageObject(UpdateFileType.Security_Partition_SECA, true);
                    GetImageStartEndAddress(psdtImageRemote, codeplug);
                    returnValue.MemoryImages.Add(codeplug);

                    tunaBackup = CreatePcrMemoryImageObject(UpdateFileType.CP_Partition_Backup_TUNA, true);
                    GetImageStartEndAddress(psdtImageRemote, tunaBackup);
                    returnValue.MemoryImages.Add(tunaBackup);

                    // The remote partitions are read later by base.ReadImage, with their
                    // RemoteImage flag set.
                    BootOperations.RemoteDisconnect();
                }
            }
            catch (Exception)
            {
                // A failure while reading a PSDT or resolving addresses is logged and rethrown
                // unchanged.
                TraceLogger.Instance.WriteVerbose("Issue for getting codeplug partition address.");
                throw;
            }

            // Completes the address stage before the partition bytes are read.
            this.ProgressIndicator?.UpdateProgress(1.0);

            // read image
            base.ReadImage(returnValue);

            // ReadPSDT already wrote the PSDT bytes to a file, so the PSDTs join the list only
            // now, to be loaded by the loop below and returned with the partitions.
            returnValue.MemoryImages.Add(psdtImage);
            if (IsDualDevice)
            {
                returnValue.MemoryImages.Add(psdtImageRemote);
            }

            // Every image, partitions and PSDTs alike, is loaded into memory and its temp file is
            // deleted. The returned data therefore holds bytes with empty file paths.
            foreach (PcrMemoryImage memoryImage in returnValue.MemoryImages)
            {
                ReadImageFile(memoryImage);
            }

            this.ProgressIndicator?.UpdateProgress(1.0, ProgressStatus.ReadStarted);

            return returnValue;
        }

        /// <summary>
        /// Builds the codeplug to write from the radio's current ISH items. It first removes the
        /// items that GetIshItemsToDelete picks against the radio's partition-128 headers. It then
        /// lays the PBA's partition-128 items on top: existing headers are updated and missing ones
        /// added, so the PBA copy wins.
        /// </summary>
        private PackedRadioData SyncCodeplug(PbaObject writePba)
        {
            // 1) Read the codeplug information
            IshItemCollection radioIshItems = new IshItemCollection();
            // Reads every partition listed by the product family, reporting progress in the 0-40
            // scope set by WriteDevice.
            IshHandler.ReadIshPartions(radioIshItems, ProductFamily.ReadPartitions.ToArray(),
                ProgressIndicator);

            // each Pba object from multiple sessions are merged into new Pba object and added to PBA folder.
            IshItemCollection pbaIshItems = writePba.GetCodeplugInIshItemCollection();

            // 3) Get IshTypes in Pba that needs to be modified
            // 3.1) Get ish type list
            var ishTypeIdPariSetInRadio = new List<IshHeader>();
            // Only the radio's partition-128 headers are collected. This list is what
            // GetIshItemsToDelete compares with the PBA.
            radioIshItems.Headers.ToList().ForEach(header =>
            {
                if(header.PartitionNumber == 128)
                {
                    ishTypeIdPariSetInRadio.Add(header);
                }
            });
            // delete ishitems in Pba if not in device
            GetIshItemsToDelete(writePba, ishTypeIdPariSetInRadio).ForEach(s => radioIshItems.Remove(s));

            // 3.2) Go through ishtype list
            foreach (IshHeader header in pbaIshItems.Headers)
            {
                // PBA headers in other partitions are ignored, so the radio's contents for those
                // partitions pass through unchanged.
                if(header.PartitionNumber == 128)
                {
                    IshItem readIshItem = pbaIshItems[header];
                    if (radioIshItems.ContainsHeader(header))
                        radioIshItems.Update(header, readIshItem);
                    else
                        radioIshItems.Add(header, readIshItem);
                }
            }

            // 4) Convert ISH object to bytes and update PBA CodeplugData
            var codeplugData = new PackedRadioData();
            codeplugData.Initialize(radioIshItems);
            // The codeplug version comes from the device, not from the PBA.
            codeplugData.CPVersion = DeviceInfoFetcher.CodeplugVersion; // update CP version
            return codeplugData;
        }

        /// <summary>
        /// Gets partition name from image type.
        /// </summary>
        /// <param name="image">Partition image.</param>
        /// <returns>Partition name.</returns>
        private static string GetPartitionNameFromImage(RadioImage image)
        {
            // Any unmapped file type, PSDTFile included, yields an empty name, which callers pass
            // on to ProcessPartition as the partition name.
            string partitionType = string.Empty;
            switch (image.FileType)
            {
                case UpdateFileType.CP_Partition_CPGA:
                    partitionType = "CPGA";
                    break;
                case UpdateFileType.CP_Partition_Backup_TUNA:
                    partitionType = "TUNA";
                    break;
                case UpdateFileType.Security_Partition_SECA:
                    partitionType = "SECA";
                    break;
                case UpdateFileType.User_Configurable_Data_Partition_UCLA:
                    partitionType = "UCLA";
                    break;
            }

            return partitionType;
        }

        /// <summary>
        /// Create a PcrMemoryImage object and set the values for start, end, image size, file type.
        /// </summary>
        /// <param name="filetype">Image type.</param>
        /// <param name="isRemoteBrick">if true then it is a Receiver Subsystem in a Display/Receive Dual Configuration.</param>
        /// <returns>The PcrMemoryImage object.</returns>
        private PcrMemoryImage CreatePcrMemoryImageObject(UpdateFileType filetype, bool isRemoteBrick)
        {
            // Each image gets its own temp file. GetTempPath returns the temp directory with a
            // trailing separator, so appending a hyphenated GUID gives a unique file directly
            // inside it.
            PcrMemoryImage memoryImage = new PcrMemoryImage();
            var tempPath = Path.GetTempPath();
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }

            memoryImage.FileType = filetype;
            // Addresses stay zero until GetImageStartEndAddress or ReadMemoryToFile sets them.
            memoryImage.StartAddress = 0;
            memoryImage.EndAddress = 0;
            memoryImage.RemoteImage = isRemoteBrick;
            memoryImage.FilePath = tempPath + Guid.NewGuid().ToString("D");

            return memoryImage;
        }

        /// <summary>
        /// Finds SECA in the PSDT file, reads that range to a temp file and loads it into an
        /// IshHelper as the SECA partition, then asks the helper for the serial numbers. The temp
        /// file is deleted in the finally whether this succeeds or fails, and errors are logged and
        /// rethrown.
        /// </summary>
        private ArrayList ReadSerialNumber(PcrMemoryImage psdtImage)
        {
            ArrayList arrayList;
            string fileName = string.Empty;
            try
            {
                using (IshUpgradeUtility.IshHelper ishHelper = new IshUpgradeUtility.IshHelper())
                {
                    ulong starAddr;
                    ulong endAddr;
                    ProcessPartition(ishHelper, psdtImage.FilePath, out starAddr, out endAddr, "SECA");
                    // The PSDT gives unsigned 64-bit addresses, which are cast to int here.
                    // ReadMemoryToFile adds the offset.
                    fileName = ReadMemoryToFile((int)starAddr, (int)endAddr, false,
                        UpdateFileType.Security_Partition_SECA);
                    ishHelper.PutFileIntoIsh(fileName, "SECA", 2);
                    arrayList = ReadSerialNumber(ishHelper);
                }
            }
            catch (Exception ex)
            {
                TraceLogger.Instance.WriteError("Failed to read radio serial number in Boot Mode.<{0}> ", ex.Message);
                throw;
            }
            finally
            {
                if (fileName != string.Empty && File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }

            return arrayList;
        }

        /// <summary>
        /// A CommonException passes through unchanged. Any other exception is wrapped as a
        /// GeneralFailure CommonCommunicationException, with the original kept as the inner
        /// exception.
        /// </summary>
        private ArrayList ReadSerialNumber(IIshHelper ishHelper)
        {
            try
            {
                return ishHelper.ReadSerialNumber();
            }
            catch (CommonException)
            {
                throw;
            }
            catch(Exception ex)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.GeneralFailure, ex);
            }
        }

        /// <summary>
        /// Read in memory image file.
        /// </summary>
        /// <param name="memoryImage">Memory image object that is read from radio.</param>
        private void ReadImageFile(PcrMemoryImage memoryImage)
        {
            // The size is the file length cast to int, and the buffer is allocated at exactly that
            // size.
            FileInfo fileInfo = new FileInfo(memoryImage.FilePath);
            memoryImage.ImageSize = (int)fileInfo.Length;

            memoryImage.fileData = new byte[memoryImage.ImageSize];
            FileStream fileStream = fileInfo.OpenRead();
            fileStream.Read(memoryImage.fileData, 0, memoryImage.ImageSize);
            fileStream.Close();

            // The temp file is removed and the path cleared, so afterwards the image carries its
            // data only in fileData.
            File.Delete(memoryImage.FilePath);
            memoryImage.FilePath = String.Empty;
        }

        /// <summary>
        /// Get the partition start, end address from PSDT image.
        /// </summary>
        /// <param name="psdtImage">PSDT image.</param>
        /// <param name="destImage">Image to set address on.</param>
        private void GetImageStartEndAddress(PcrMemoryImage psdtImage, PcrMemoryImage destImage)
        {
            using (IshUpgradeUtility.IshHelper ishHelper = new IshHelper())
            {
                string partitionType = GetPartitionNameFromImage(destImage);
                ProcessPartition(ishHelper, psdtImage.FilePath, out ulong memoryPartStart, out ulong memoryPartEnd, partitionType);
                // Worked example: if the PSDT gives a range of 0x00100000-0x001FFFFF, destImage
                // ends up with 0x0C100000-0x0C1FFFFF after the additions below.
                destImage.StartAddress = (int)memoryPartStart;
                destImage.EndAddress = (int)memoryPartEnd;
		        // convert into ECC bits 
                destImage.StartAddress += 0x0C000000;
                destImage.EndAddress += 0x0C000000;
            }
        }

        /// <summary>
        /// Process Partion.
        /// </summary>
        /// <param name="ishHelper">IshHelper.</param>
        /// <param name="psdtFile">File name.</param>
        /// <param name="memoryPartStart">Memory partition start location.</param>
        /// <param name="memoryPartEnd">Memory partition end location.</param>
        /// <param name="partName">Partition name.</param>
        private void ProcessPartition(IIshHelper ishHelper, string psdtFile, out ulong memoryPartStart, out ulong memoryPartEnd, string partName)
        {
            // A null or empty PSDT path is rejected with InvalidPath before the helper sees it.
            // The outputs come only from the helper.
            if (string.IsNullOrEmpty(psdtFile))
            {
                throw new GeneralException(GeneralErrorCode.InvalidPath);
            }

            ishHelper.ProcessPartition(psdtFile, out memoryPartStart, out memoryPartEnd, partName);
        }

        /// <summary>
        /// Read image into file.
        /// </summary>
        /// <param name="startAddress">Start address.</param>
        /// <param name="endAddress">End address.</param>
        /// <param name="remoteBoard">Remote Board.</param>
        /// <param name="type">Image type.</param>
        /// <returns>File name.</returns>
        private string ReadMemoryToFile(int startAddress, int endAddress, bool remoteBoard, UpdateFileType type)
        {
            // Same offset as in GetImageStartEndAddress, because callers pass raw PSDT addresses.
            // For example, start 0x2000 becomes 0x0C002000.
            int correctStartAddress = 0x0C000000 + startAddress;
            int correctEndAddress = 0x0C000000 + endAddress;

            // The image is created as local, then RemoteImage is set from remoteBoard, so the
            // parameter decides which board is read.
            PcrMemoryImage serialNumberImage = CreatePcrMemoryImageObject(type, false);
            serialNumberImage.StartAddress = correctStartAddress;
            serialNumberImage.EndAddress = correctEndAddress;
            serialNumberImage.FileType = type;

            serialNumberImage.RemoteImage = remoteBoard;

            UpdateDeviceData data = new UpdateDeviceData();
            data.MemoryImages.Add(serialNumberImage);

            // before read image, file name should be assigned.
            base.ReadImage(data);

            // The path is returned so the caller owns the file and must delete it, as
            // ReadSerialNumber does in its finally.
            return serialNumberImage.FilePath;
        }

        /// <summary>
        /// Get bootloader version from device.
        /// </summary>
        /// <returns>The bootloader version.</returns>
        private Version GetBootloaderVersion()
        {
            // Leading 'R' and 'D' characters are stripped in any order before parsing. For
            // example, "R02.03.01" becomes "02.03.01", which Version parses as 2.3.1. Any other
            // leftover non-numeric text makes the constructor throw.
            char[] trimChars = new char[] { 'R', 'D' };
            return new Version(DeviceInfoFetcher.GetDeviceInfo<string>(DeviceInfoField.BootloaderVersion).TrimStart(trimChars));
        }

        /// <summary>
        /// Bootloader version validation. Boot Mode is being avoided for devices
        /// with bootloaders lower than 02.03.01.
        /// </summary>
        /// <returns>The bool value.</returns>
        private bool IsBootloaderVersionSupported()
        {
            Version minBootloaderVersion = new Version("02.03.01");

            // Traced: 2.3.1 equals the minimum and passes. 2.2.9 is lower and fails, so ReadDevice
            // skips boot mode.
            return this.GetBootloaderVersion().CompareTo(minBootloaderVersion) >= 0;
        }

        /// <summary>
        /// Check if the Device is 32 Platform.
        /// </summary>
        /// <returns>The Is Device 32 Platform.</returns>
        private bool IsDevice32Platform()
        {
            // ReadDevice checks this first with &&, so the bootloader version is fetched and
            // parsed only when this returns true.
            return DeviceInfoFetcher.GetDeviceInfo<bool>(DeviceInfoField.Is32MPlatform);
        }

        /// <summary>
        /// The boot mode synchronized connector.
        /// </summary>
        protected class BootModeSynchronizedConnector
        {
            /// <summary>
            /// WaitForDeviceTimeout is both the wait for each device mutex and the amount added to
            /// the matching budget on each loop pass. AverageReadRadioTime is the per-device
            /// budget: for example, two boot-mode devices give 240000 ms, which is 240 passes.
            /// </summary>
            private const int WaitForDeviceTimeout = 1000;
            private const int AverageReadRadioTime = 120000;

            /// <summary>
            /// Mutex of the accepted device, null until a device matches. The lockers and Lock all
            /// use this instance.
            /// </summary>
            private Mutex _mutex = null;

            private readonly PcrMatrixDeviceSequenceManager _sequenceManager;

            /// <summary>
            /// Last list of boot-mode device paths. WaitForReset uses its count, so a connection
            /// attempt must have set it first.
            /// </summary>
            private List<string> _connectedBootModeDevicesPaths;

            public BootModeSynchronizedConnector(PcrMatrixDeviceSequenceManager sequenceManager)
            {
                this._sequenceManager = sequenceManager;
            }

            /// <summary>
            /// When the manager is already in boot mode, no switch happens and a locker over the
            /// stored mutex is returned. Otherwise it checks the serial number and loader path,
            /// commands boot mode and waits for re-enumeration. It then tries up to three times to
            /// find and open the matching device.
            /// </summary>
            public RadioLocker SwitchDeviceToBootModeAndCreateLock(IProgressIndicator progressIndicator)
            {
                if (_sequenceManager.IsInBootMode)
                {
                    return new RadioLocker(_mutex);
                }

                double remainingProcess = 1.0;

                // 10% for waiting Radio ready
                progressIndicator?.IncreaseProcess(PcrConstants.ProgressBarRadioReady);
                remainingProcess -= PcrConstants.ProgressBarRadioReady;

                // Both are needed later: the serial number to recognize the radio among the
                // boot-mode devices, and the RAM downloader to run on each candidate.
                if (string.IsNullOrEmpty(_sequenceManager.DeviceInfo?.SerialNumber) ||
                    string.IsNullOrEmpty(_sequenceManager.RamdownloaderFile))
                {
                    throw new GeneralException(GeneralErrorCode.InvalidPath);
                }

                try
                {
                    // A failure to enter boot mode is logged and rethrown without a retry.
                    _sequenceManager.IOController.EnterBootMode();
                    LogManager.GetLogger(LoggerName).Debug("Device switch to Boot Mode");
                    TraceLogger.Instance.WriteVerbose("Device switch to Boot Mode. ");
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(LoggerName).Debug(ex, "Failed to enter Boot Mode");
                    TraceLogger.Instance.WriteError("Failed to enter Boot Mode.<{0}> ", ex.Message);
                    throw;
                }

                FudallyUSBCommPipe bootModePipe = null;
                bool deviceConnected = false;
                int retriesCount = BootModeConnectionRetries;

                // Example: if ProgressBarRadioReady is 0.1, the remaining share is 0.9 and each of
                // the three attempts gets 0.3 of the scope.
                double progressIndicatorChildProcess = remainingProcess / BootModeConnectionRetries;

                // wait for device USB re-enumeration
                Thread.Sleep(BootModeSwitchTime);

                // The loop stops at the first open pipe. An attempt that returns null or a closed
                // pipe waits 2000 ms before the next try, while a CommonException skips that wait.
                while (retriesCount > 0 && deviceConnected == false)
                {
                    try
                    {
                        retriesCount--;
                        bootModePipe = ConnectToDeviceInBootMode(new IteratedProgressIndicator(progressIndicator, progressIndicatorChildProcess));
                        deviceConnected = bootModePipe != null && bootModePipe.IsOpen;

                        if (!deviceConnected)
                        {
                            // wait before retry
                            Thread.Sleep(BootModeTimeBetweenFailures);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any other exception type ends the loop at once. A CommonException is
                        // retried until the last attempt, then wrapped as SwitchToBootModeError
                        // with the cause kept inside.
                        if (retriesCount <= 0 || !(ex is CommonException))
                        {
                            LogManager.GetLogger(LoggerName).Debug(ex, "Failed to connect to the radio after entering Boot Mode");
                            TraceLogger.Instance.WriteError("Failed to connect to the radio after entering Boot Mode");
                            throw new CommonCommunicationException(CommonCommunicationErrorCode.SwitchToBootModeError, ex);
                        }

                        string exceptionId = (ex as CommonException)?.ErrorId;
                        // Here ex is always a CommonException, so the cast yields a non-null
                        // value.
                        LogManager.GetLogger(LoggerName).Debug(ex, exceptionId, $"Failed to connect to the radio after entering Boot Mode {retriesCount} {ex.Message} {(ex as CommonException).ErrorCode}");

                        // give it some more chance to recognize the device
                    }
                }

                // Reached when all three attempts ended without an open pipe.
                if (!deviceConnected)
                {
                    LogManager.GetLogger(LoggerName).Debug("Device not connected");
                    TraceLogger.Instance.WriteError("Failed to recognize the radio after entering Boot Mode");
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.SwitchToBootModeError);
                }

                // close old radio pipe
                ICommunicationPipe oldRadioPipe = _sequenceManager.MessageExecutor.CommPipe;
                // When the old pipe is an NLCommPipe, its lower pipe is read before closing so
                // that both layers get closed.
                ICommunicationPipe oldRadioLowerPipe = (oldRadioPipe as NLCommPipe)?.LowerPipe;
                oldRadioPipe?.ClosePort();
                oldRadioLowerPipe?.ClosePort();

                // From here on all executor traffic, including the base operations, goes over the
                // boot-mode pipe.
                _sequenceManager.MessageExecutor.CommPipe = bootModePipe;

                _sequenceManager.IsInBootMode = true;
                // GetCpPartitionsImage later passes this RX brick address to RemoteConnect.
                _sequenceManager.RxBrickAddr = _sequenceManager.BootOperations.DiscoverRemoteDevice();
                _sequenceManager.IsDualDevice = true;

                this._sequenceManager.ProgressIndicator?.UpdateProgress(1.0);

                // The mutex taken in ConnectToDeviceInBootMode is still held, and this locker
                // releases it on Dispose.
                return new RadioLocker(_mutex);
            }

            /// <summary>
            /// Tries boot-mode devices one at a time. Each path must get its named mutex within
            /// 1000 ms. A busy path goes to the back of the queue, and a path that does not match
            /// is dropped. Returns the open pipe of the first match, with its mutex kept in _mutex.
            /// Returns null when no device is listed, all are rejected, or the budget runs out.
            /// </summary>
            private FudallyUSBCommPipe ConnectToDeviceInBootMode(IteratedProgressIndicator progressIndicator)
            {
                double remainingProcess = 1.0;

                // 30% for wait for device connected
                progressIndicator?.IncreaseProcess(0.3);
                remainingProcess -= 0.3;

                FudallyUSBCommPipe commPipe = null;
                _connectedBootModeDevicesPaths = FudallyUSBPort.ListConnectedDevices();

                if (!_connectedBootModeDevicesPaths.Any())
                {
                    LogManager.GetLogger(LoggerName).Debug("No connected devices");
                    return null;
                }

                Queue<string> queue = PrepareDevicesQueue(_connectedBootModeDevicesPaths);

                int totalCount = _connectedBootModeDevicesPaths.Count;

                int maxMatchRadioInBootModeTime = AverageReadRadioTime * totalCount;
                int matchRadioInBootModeTime = 0;
                // Progress per candidate is split by the starting queue length. Requeued paths use
                // further slices of the same size.
                double progressIndicatorChildProcess = remainingProcess / queue.Count;

                while (queue.Count > 0 && matchRadioInBootModeTime < maxMatchRadioInBootModeTime)
                {
                    string path = queue.Dequeue();
                    Mutex mutex = CreateMutex(path);
                    bool mutexAcquired = false;
                    bool acceptedDevice = false;
                    try
                    {
                        // An AbandonedMutexException is logged and mutexAcquired stays false, so
                        // the path is treated as busy.
                        mutexAcquired = mutex.WaitOne(WaitForDeviceTimeout);
                    }
                    catch (AbandonedMutexException)
                    {
                        TraceLogger.Instance.WriteWarning("Device {0} ({1}) mutex wasn't released properly",
                            _sequenceManager.DeviceInfo.SerialNumber, _sequenceManager.DeviceInfo.RadioID);
                    }

                    try
                    {
                        if (mutexAcquired)
                        {
                            if (!MatchRadioInBootMode(path, out commPipe, new IteratedProgressIndicator(progressIndicator, progressIndicatorChildProcess)))
                            {
                                // continue still runs the finally, which releases the mutex and
                                // counts the pass. The path is not requeued.
                                continue;
                            }

                            // The accepted mutex stays held, because the finally skips the release
                            // when acceptedDevice is true.
                            _mutex = mutex;
                            acceptedDevice = true;
                            break;
                        }

                        LogManager.GetLogger(LoggerName).Debug("Mutex not acquired");
                        // Busy paths are retried after the others, and the time budget limits how
                        // long this can cycle.
                        queue.Enqueue(path); // add device at the end of queue

                        
                    }
                    finally
                    {
                        if (!acceptedDevice && mutexAcquired)
                        {
                            mutex.ReleaseMutex();
                        }

                        // Every pass adds 1000 ms whatever its outcome, so the loop runs at most
                        // AverageReadRadioTime/1000 passes per listed device.
                        matchRadioInBootModeTime += WaitForDeviceTimeout;
                    }
                }
                
                progressIndicator?.UpdateProgress(1.0);

                return commPipe;
            }

            private Mutex CreateMutex(string devicePath)
            {
                // Backslashes are removed because Windows treats a backslash in a mutex name as a
                // namespace separator. The same path gives the same name in every process, so
                // processes probing one device exclude each other.
                string deviceMutexName = "DeviceInstance_" + devicePath.Replace("\\", "");
                return new Mutex(false, deviceMutexName);
            }

            /// <summary>
            /// Moves the path whose third '#' segment matches the last '\' segment of the expected
            /// DeviceInstance to the front, ignoring case, and keeps the rest in list order. For
            /// example, "a#b#X1#c" matches a DeviceInstance ending in "\x1". With no match, the
            /// list is queued as is.
            /// </summary>
            private Queue<string> PrepareDevicesQueue(List<string> connectedBootModeDevicesPaths)
            {
                string targetDeviceInstance = null;
                foreach (string devicePath in connectedBootModeDevicesPaths)
                {
                    var splitPath = devicePath.Split('#');
                    string usbID = splitPath.Length >= 3 ? splitPath[2] : null;
                    // Requires DeviceInfo, its ConnectionInfo and DeviceInstance to be set when
                    // the switch runs.
                    string deviceInstance = _sequenceManager.DeviceInfo.ConnectionInfo.DeviceInstance.Split('\\').LastOrDefault();
                    if (deviceInstance != null && usbID != null && string.Equals(deviceInstance, usbID, StringComparison.OrdinalIgnoreCase))
                    {
                        targetDeviceInstance = devicePath;
                        break;
                    }
                }

                Queue<string> result;
                if (targetDeviceInstance != null)
                {
                    result = new Queue<string>();
                    result.Enqueue(targetDeviceInstance);
                    foreach (string devicePath in connectedBootModeDevicesPaths.Where(d => d != targetDeviceInstance))
                    {
                        result.Enqueue(devicePath);
                    }
                }
                else
                {
                    result = new Queue<string>(connectedBootModeDevicesPaths);
                }
                
                return result;
            }

            /// <summary>
            /// Checks one candidate with a throwaway manager over a temporary pipe. It marks that
            /// manager as already in boot mode, downloads the RAM loader, reads the PSDT and then
            /// the serial numbers from SECA. The candidate matches if the expected serial is among
            /// them. On a match the open pipe is handed out; otherwise it is closed. The temp PSDT
            /// file is deleted either way.
            /// </summary>
            private bool MatchRadioInBootMode(string devicePath, out FudallyUSBCommPipe commPipe, IteratedProgressIndicator progressIndicator)
            {
                progressIndicator?.IncreaseProcess(PcrConstants.ProgressBarCommunication);

                string serialNumber = _sequenceManager.DeviceInfo?.SerialNumber;
                if (string.IsNullOrEmpty(serialNumber))
                {
                    throw new GeneralException(GeneralErrorCode.InvalidPath);
                }

                bool isDeviceMatch = false;
                PcrMemoryImage psdtImage = null;
                var tempCommPipe = new FudallyUSBCommPipe(devicePath);
                // The pipe is opened before the try block, so an OpenPort failure goes straight to
                // the retry loop in the caller.
                tempCommPipe.OpenPort(PcrConstants.PcrWireTimeout);
                try
                {
                    var messageExecutor = new PcrRcmpMessageExecutor(tempCommPipe, PcrConstants.PcrWireTimeout);
                    int packetSize = _sequenceManager._maxWirePacketSize;
                    IIshHandler ishHandler = new CommonIshHandler(messageExecutor, packetSize);
                    IRadioCommand ioController = new IOController(messageExecutor, packetSize, true);

                    var sequenceManager = new PcrMatrixDeviceSequenceManager(null, messageExecutor, packetSize, ioController, ishHandler)
                    {
                        IsInBootMode = true
                    };

                    sequenceManager.WriteRamdownloader(_sequenceManager.RamdownloaderFile);

                    progressIndicator?.IncreaseProcess(PcrConstants.ProgressBarProgrammingSample);

                    psdtImage = sequenceManager.CreatePcrMemoryImageObject(UpdateFileType.PSDTFile, false);
                    sequenceManager.ReadPSDT(psdtImage, new IteratedProgressIndicator(progressIndicator, PcrConstants.ProgressBarReadSerialNumber));

                    // ArrayList.Contains calls Equals on each entry, so a string entry matches
                    // serialNumber by value.
                    isDeviceMatch = sequenceManager.ReadSerialNumber(psdtImage).Contains(serialNumber);

                    progressIndicator?.IncreaseProcess(PcrConstants.ProgressBarResetProcess);
                }
                finally
                {
                    // This also runs when an exception is thrown, so a failing candidate's pipe is
                    // closed before the exception reaches the caller.
                    if (isDeviceMatch)
                    {
                        commPipe = tempCommPipe;
                    }
                    else
                    {
                        commPipe = null;
                        tempCommPipe.ClosePort();
                    }

                    if (psdtImage != null && File.Exists(psdtImage.FilePath))
                    {
                        File.Delete(psdtImage.FilePath);
                    }

                    progressIndicator?.UpdateProgress(1.0);
                }

                return isDeviceMatch;
            }

            /// <summary>
            /// Throws InvalidPath until some device has matched. The new locker first counts as
            /// acquired, then Lock waits again and overwrites that flag. A timeout leaves the flag
            /// false, so Dispose does not release.
            /// </summary>
            public RadioLocker Lock(int millisecondsTimeout)
            {
                if (_mutex == null)
                {
                    throw new GeneralException(GeneralErrorCode.InvalidPath);
                }
                RadioLocker locker = new RadioLocker(_mutex);
                locker.Lock(millisecondsTimeout);
                return locker;
            }

            public RadioLocker WaitForReset()
            {
                // Budget example: one device found at connection time gives 120000 ms.
                int totalCount = _connectedBootModeDevicesPaths.Count;
                int maxBootModeResetTime = AverageReadRadioTime * totalCount;
                return Lock(maxBootModeResetTime);
            }
        }

        /// <summary>
        /// The radio locker.
        /// </summary>
        protected class RadioLocker :IDisposable
        {
            private bool _disposed;
            private readonly Mutex _mutex = null;
            private bool _mutexAcquired;

            /// <summary>
            /// Assumes the caller already holds the mutex and marks it acquired. With a null mutex,
            /// Dispose skips the release.
            /// </summary>
            public RadioLocker(Mutex mutex)
            {
                _mutex = mutex;
                _mutexAcquired = true;
            }

            public bool Lock(int millisecondsTimeout)
            {
                try
                {
                    // On an AbandonedMutexException the flag keeps its previous value.
                    _mutexAcquired = _mutex.WaitOne(millisecondsTimeout);
                }
                catch (AbandonedMutexException)
                {
                    TraceLogger.Instance.WriteWarning("Device mutex wasn't released properly");
                }
                return _mutexAcquired;
            }

            #region Dispose

            /// <summary>
            ///  dispose
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }


            /// <summary>
            /// Release Resources.
            /// </summary>
            /// <param name="disposing">Use it as true always.</param>
            protected virtual void Dispose(bool disposing)
            {
                // A second Dispose returns early, so each locker releases the mutex at most once.
                if (_disposed)
                {
                    return;
                }

                // The release happens only on an explicit Dispose. The finalizer passes false
                // because a mutex can only be released by its owning thread, and finalizers run on
                // a separate thread.
                if (disposing && _mutex != null && _mutexAcquired)
                {
                    _mutex.ReleaseMutex();
                }

                _disposed = true;
            }

            /// <summary>
            ///  destructor
            ///  </summary>
            ~RadioLocker()
            {
                Dispose(false);
            }
            #endregion Dispose
        }
    }
}
