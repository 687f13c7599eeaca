/*
 * Runs remote programming of a PCR device through a network tunnel, and relies on the inherited
 * boot sequencer for the update, read, write and commit steps. Before an update, image read or
 * pre-update, the manager switches the remote device into RP mode once. It asks the IO controller
 * to enter RP mode, rebuilds the point-to-point pipe on the same local TCP port, and
 * re-authenticates with the stored credentials. It then wraps that pipe in a sub-tunnel pipe and
 * discovers the remote peer. Reads and writes are split between the locally connected device and
 * the peer, which is reached between RemoteConnect and RemoteDisconnect. Progress is spread evenly
 * across images, and credentials and the RP mode flag are cleared when the session closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.Rcmp;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.Communication.PCRRemoteProgramming;
using System.Net;
using GeneralError;
using CommonCommunicationError;
using System.IO;
using Pritatro.Common.Communication.IshHandler;

namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// The public UpdateDevice, ReadImage and PreUpdateDevice overrides call
    /// SwitchRemoteDeviceToRPMode themselves, so callers do not switch first.
    /// </summary>
    public class PCRRPSequenceManager : PcrDeviceUpdateBootSequencer
    {
        /// <summary>
        /// The executor object stays the same for the whole session, but its CommPipe is replaced
        /// several times as the tunnel is rebuilt, so every send goes through whichever pipe was
        /// assigned last.
        /// </summary>
        PCRRPRcmpMessageExecutor _messageExecutor;

        /// <summary>
        /// Set only by a successful ValidateRemotePassword, and reused when
        /// SwitchRemoteDeviceToRPMode re-authenticates over the new pipe; CloseSession resets it to
        /// empty.
        /// </summary>
        private string rpUserName = string.Empty;
        /// <summary>
        /// Paired with rpUserName: stored only on a passing check and cleared in CloseSession, so
        /// the password survives just one session.
        /// </summary>
        private string rpPassword = string.Empty;

        /// <summary>
        /// Keeps the payload size as passed in; the RP operations are built from the inherited
        /// m_maxDataPayload instead, which the constructor overwrites.
        /// </summary>
        private readonly int maxDataPayload;
        /// <summary>
        /// Set to the outcome of SwitchRemoteDeviceToRPMode and cleared in CloseSession; while
        /// true, further switch calls return at once, and its value is sent inside both
        /// authentication messages.
        /// </summary>
        bool IsInRPMode;
        /// <summary>
        /// Peer address returned by remote-device discovery; every RemoteConnect in this class
        /// targets this address.
        /// </summary>
        protected ushort rxBrickAddr;
        /// <summary>
        /// When true, AssembleRPCommPipeForUpdateOps and ReadMemory do nothing.
        /// </summary>
        private readonly bool legacyUpdate;

        /// <summary>
        /// Message executor used for the RP communication.
        /// </summary>
        private PCRRPRcmpMessageExecutor MessageExecutor
        {
            get
            {
                return _messageExecutor;
            }
            set
            {
                _messageExecutor = value;
            }
        }
       /// <summary>
       /// Constructor for PCR Sequence Manager
       /// </summary>
        /// <param name="messageExecutor">Message executor</param>
        /// <param name="maxDataPayload">Max data payload</param>
        public    PCRRPSequenceManager(PCRRPRcmpMessageExecutor messageExecutor,
            int maxDataPayload,
            IRadioCommand ioController,
            IIshHandler ishHandler)
            : base(messageExecutor,
                maxDataPayload,
                ioController,
                ishHandler)
        {
            // The base receives the same executor; this typed reference gives access to the
            // RP-specific members such as ListenOnBroadcastMessage and the settable CommPipe.
            MessageExecutor = messageExecutor;
            this.maxDataPayload = maxDataPayload;
            // RP specific 
            m_maxDataPayload = 0x920000;
            // The casts to PCRRPOperations later in the class (decompression, ReadMemory, image
            // reorg) depend on BootOperations holding the object built here with the RP payload
            // size.
            this.BootOperations = newPCRRPOperations(messageExecutor, m_maxDataPayload);
        }

        /// <summary>
        /// RP Constructor for PCR Sequence Manager
        /// </summary>
        /// <param name="messageExecutor">Message executor</param>
        /// <param name="maxDataPayload">Max data payload</param>
        /// <param name="rpFeatureEnable">PCR RP Feature enable instance.</param>
        public PCRRPSequenceManager(PCRRPRcmpMessageExecutor messageExecutor,
            int maxDataPayload,
            fxpcommunication.FxpCommunication rpFeatureEnable,
            IRadioCommand ioController,
            IIshHandler ishHandler)
            : this(messageExecutor,
                maxDataPayload,
                ioController,
                ishHandler)
        {
            // Runs after the four-argument constructor, so the boot operations and payload size
            // are already in place when the feature-enable instance is stored.
            featureEnable = rpFeatureEnable;
        }

        /// <summary>
        /// Call PCR RP Authentication API's and validate the peer device. 
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public bool ValidateRemotePassword(string username, string password)
        {
            // Stays false if either exchange throws, so a transport or protocol failure is logged
            // and reported as false instead of propagating.
            bool result = false;
            try
            {
                // Authentication takes two exchanges in this order: a request first, then the
                // message carrying the credentials, whose PASS flag decides the result.
                RPAuthenticationRequest request = new RPAuthenticationRequest(IsInRPMode);
                MessageExecutor.SendAndReceiveMessage(request);
                RPAuthenticationMessage message = new RPAuthenticationMessage(username, password, IsInRPMode);
                MessageExecutor.SendAndReceiveMessage(message);
                result = message.PASS;
            }
            catch (Exception e)
            {
                // The exception is swallowed here; callers only see the false return value.
                TraceLogger.Instance.WriteError(e.Message);
            }
            // Only a passing check overwrites the stored credentials, so a failed attempt leaves
            // the earlier pair in place for the next re-authentication.
            if (result)
            {
                rpUserName = username;
                rpPassword = password;
            }
            return result;
        }

        /// <summary>
        /// Assemble the RP communication pipe for normal RP operations
        /// Includes NLCommPipe used to support the proxy  
        /// </summary>
        public void AssembleRPCommPipeForNormalOps()
        {
            // Declared outside the try so the outer catch can dispose a pipe that was created but
            // failed to open.
            ICommunicationPipe newNLCommPipe = null;
            try
            {

                // Wraps the current pipe in an NL pipe using the proxy broadcast tunnel option and
                // the shared broadcast, default, extra-ack and poll timeouts.
                newNLCommPipe = new NLCommPipe(MessageExecutor.CommPipe, Pritatro.Common.Communication.CommunicationPipe.Constants.NLOptions.RPProxyBroadcastTunnel,
                   Constants.BRDCAST_TIMEOUT, Constants.DEFAULT_TIMEOUT,
                   Constants.ADDITIONAL_ACK_TIMEOUT,
                   Constants.BRDCAST_POLL_TIMER);

                try
                {
                    newNLCommPipe.OpenPort(PCRRPConstants.RPOpenPortTimeout);
                }
                catch (Exception openPortError)
                {
                    // Logged, then rethrown so the outer handler disposes the half-built pipe.
                    TraceLogger.Instance.WriteError("RP: AssembleRPCommPipeForUpdateOps() Failed..{0} ", openPortError.Message);
                    throw;
                }
                // The executor is switched only after the port opened, so on failure it keeps its
                // previous pipe.
                MessageExecutor.CommPipe = newNLCommPipe;
            }
            catch (Exception)
            {
               (newNLCommPipe as NLCommPipe)?.Dispose();                
                // Rethrows after disposal so the caller sees the original failure.
                throw;
            }
        }

        /// <summary>
        /// Assembles the RP communication pipe for update operations that supports device caching in the proxy.
        /// </summary>
        private void AssembleRPCommPipeForUpdateOps()
        {
            // With legacyUpdate set, the pipe, rxBrickAddr and IsDualDevice are left exactly as
            // they were.
            if (!legacyUpdate)
            {
                ICommunicationPipe newNLCommPipe = null;
                try
                {

                    // Same layering as the normal-operations pipe, but with the remote-programming
                    // sub-tunnel option, which the update path runs over.
                    newNLCommPipe = new NLCommPipe(MessageExecutor.CommPipe, Pritatro.Common.Communication.CommunicationPipe.Constants.NLOptions.RemoteProgrammingSubTunnel,
                       Constants.BRDCAST_TIMEOUT, Constants.DEFAULT_TIMEOUT,
                       Constants.ADDITIONAL_ACK_TIMEOUT,
                       Constants.BRDCAST_POLL_TIMER);

                    try
                    {
                        newNLCommPipe.OpenPort(PCRRPConstants.RPOpenPortTimeout);
                    }
                    catch (Exception openPortError)
                    {
                        TraceLogger.Instance.WriteError("RP: AssembleRPCommPipeForUpdateOps() Failed..{0} ", openPortError.Message);
                        throw;
                    }

                    // The executor must use the new pipe before broadcast listening and discovery,
                    // because both send through the executor.
                    MessageExecutor.CommPipe = newNLCommPipe;

                    // Broadcast listening is enabled before discovery, since discovery runs
                    // through this pipe.
                    MessageExecutor.ListenOnBroadcastMessage();

                    try
                    {
                        // Discovery returns the peer address used by every later RemoteConnect;
                        // IsDualDevice is set to true only when discovery returns without
                        // throwing.
                        rxBrickAddr = BootOperations.DiscoverRemoteDevice();
                        IsDualDevice = true;
                    }
                    catch (Exception)
                    {
                        // Logged and rethrown, so the outer catch disposes the new pipe.
                        TraceLogger.Instance.WriteVerbose("RP: Issue for discovering the remote device.");
                        throw;
                    }
                    // Right after a successful discovery IsDualDevice has just been set to true,
                    // so decompression is enabled between BootDuplicateSetup and
                    // BootDuplicateDisable; the else branch enables it without that pair.
                    if (IsDualDevice)
                    {
                        BootOperations.BootDuplicateSetup();
                        (BootOperations as PCRRPOperations)?.EnableDecompression();
                        BootOperations.BootDuplicateDisable();
                    }
                    else
                    {
                        (BootOperations as PCRRPOperations)?.EnableDecompression();//Enable the decompression!                        
                    }
                }
                catch
                {
                    (newNLCommPipe as NLCommPipe)?.Dispose();
                    // Any failure from pipe creation onward disposes the new pipe and rethrows.
                    throw;
                }
            }

        }

        /// <summary>
        /// Update remote device PCR image.
        /// </summary>
        /// <param name="pbaObject">UpdateData</param>
        /// <param name="sessionId">The communication peer ID</param>
        public override void UpdateDevice(PbaObject pbaObject, ushort sessionId, bool hostedDepotOperation)
        {
            // Switching first makes the base update run over the RP tunnel; the switch returns at
            // once when already in RP mode.
            this.SwitchRemoteDeviceToRPMode();
            base.UpdateDevice(pbaObject, sessionId, hostedDepotOperation);
        }

        /// <summary>
        ///  Read Image from remote device.
        /// </summary>
        /// <param name="images">UpdateData</param>
        /// <returns>UpdateData</returns>
        public override UpdateDeviceData ReadImage(UpdateDeviceData images)
        {
            // Same switch as UpdateDevice, then the shared read logic, which PreUpdateDevice also
            // reaches through this method.
            SwitchRemoteDeviceToRPMode();
            return ReadImageInternal(images);
        }

        /// <summary>
        ///  Read Image from remote device.
        /// </summary>
        /// <param name="images">UpdateData</param>
        /// <returns>UpdateData</returns>
        private UpdateDeviceData ReadImageInternal(UpdateDeviceData images)
        {
            // A null container is rejected before any device traffic.
            if (images == null)
            {
                throw new GeneralException(GeneralErrorCode.InvalidParameter);
            }
            var memoryImages = images.MemoryImages;

            var remoteDeviceImages = new List<RadioImage>();

            // iterate through each memory image.  Memory images are guaranteed not to overlap for PCR translator.
            int eachSubScope = 100 / memoryImages.Count();
            // Each image gets an equal, integer-divided share of 0–100. With 3 images, 100 / 3 =
            // 33, giving scopes 0–33, 33–66 and 66–99 before the final reset to 0–100.
            int startPos = 0;
            int endPos = eachSubScope;
            // The first pass reads PSDT images (local or remote) and local images in list order,
            // and defers remote non-PSDT images so that one RemoteConnect/RemoteDisconnect pair
            // covers all of them.
            for (int index = 0; index < memoryImages.Count(); index++)
            {
                // Elements are cast with as, so each one is expected to be a PcrMemoryImage.
                var memoryImage = memoryImages[index] as PcrMemoryImage;
                TraceLogger.Instance.WriteVerbose("RP: Reading Image {0}", memoryImage.FileType);

                // PSDT is read wherever it lives; for a remote PSDT the peer connection is opened
                // and closed around this single read.
                if (memoryImage.FileType == RadioImage.UpdateFileType.PSDT)
                {
                    //Read PSDT, Remote or not.
                    if (memoryImage.RemoteImage)
                    {
                        this.BootOperations.RemoteConnect(this.rxBrickAddr);
                    }
                    this.ProgressIndicator?.SetCurrentScope(startPos, endPos);

                    this.ReadPSDT(memoryImage, this.ProgressIndicator);

                    // The scope bounds advance only when a progress indicator exists, and the
                    // deferred loop below follows the same rule.
                    if (this.ProgressIndicator != null)
                    {
                        startPos += eachSubScope;
                        endPos += eachSubScope;
                    }
                    if (memoryImage.RemoteImage)
                    {
                        this.BootOperations.RemoteDisconnect();
                    }
                }
                else if (!memoryImage.RemoteImage)
                {
                    // A local non-PSDT image is read straight from the connected device over its
                    // address range into its file path.
                    int startAddress = memoryImage.StartAddress;
                    int endAddress = memoryImage.EndAddress;
                    string filePath = memoryImage.FilePath;
                    if (this.ProgressIndicator != null)
                    {
                        this.ProgressIndicator.SetCurrentScope(startPos, endPos);
                    }
                    // The partition ID comes from the file type; types outside the switch yield an
                    // empty ID.
                    string partition = PCRRPSequenceManager.GetPartitionIDFromImage(memoryImage);
                    ReadMemory(partition, startAddress, endAddress, filePath, this.ProgressIndicator);
                    if (this.ProgressIndicator != null)
                    {
                        startPos += eachSubScope;
                        endPos += eachSubScope;
                    }
                }
                else
                {
                    // Remote non-PSDT images wait for the single peer connection below.
                    remoteDeviceImages.Add(memoryImage);
                }
            }

            // The peer is contacted only when at least one remote non-PSDT image was deferred.
            if (remoteDeviceImages.Count > 0)
            {
                //Connect to Remote Peer and run the RP Unit.
                BootOperations.RemoteConnect(rxBrickAddr);

                // Progress scopes continue from where the first pass stopped, so the deferred
                // images fill the remaining shares.
                foreach (var by in remoteDeviceImages)
                {
                    int startAddress = by.StartAddress;
                    int endAddress = by.EndAddress;
                    string filePath = by.FilePath;
                    if (this.ProgressIndicator != null)
                    {
                        this.ProgressIndicator.SetCurrentScope(startPos, endPos);
                    }

                    string partition = PCRRPSequenceManager.GetPartitionIDFromImage(by);
                    ReadMemory(partition, startAddress, endAddress, filePath, this.ProgressIndicator);

                    if (this.ProgressIndicator != null)
                    {
                        startPos += eachSubScope;
                        endPos += eachSubScope;
                    }
                }

                // Disconnect returns traffic to the locally connected device before the method
                // returns.
                BootOperations.RemoteDisconnect();
            }

            // The final progress uses the full 0–100 scope and reports read-complete at 0.9, then
            // Done at 1.
            if (this.ProgressIndicator != null)
            {
                this.ProgressIndicator.SetCurrentScope(0, 100);
                this.ProgressIndicator.UpdateProgress(0.9, ProgressStatus.ReadingImageCompleted);
                this.ProgressIndicator.UpdateProgress(1, ProgressStatus.Done);
            }

            // Returns the same object it was given; this method adds no images to it and removes
            // none.
            return images;
        }


        /// <summary>
        /// Reads memory from the device; does nothing for a legacy update.
        /// </summary>
        /// <param name="fileID"></param>
        /// <param name="startAddress"></param>
        /// <param name="endAddress"></param>
        /// <param name="filePath"></param>
        protected override void ReadMemory(string fileID, int startAddress, int endAddress, string filePath, IProgressIndicator ProgressIndicator)
        {
            // Delegates to the RP operations; if BootOperations were not PCRRPOperations, the
            // null-conditional call would do nothing.
            if (!legacyUpdate)
            {
                (this.BootOperations as PCRRPOperations)?.ReadMemory(fileID, startAddress, endAddress, filePath, ProgressIndicator);
            }
        }

        /// <summary>
        /// Upgrades the firmware -- after uploading files to IP EEPROM, reorgs and writes them to the flash
        /// </summary>
        /// <param name="updateData">Updated data file</param>
        protected override void UpgradeFWCP(PbaObject updateData)
        {
            // Two sources of images: the update data, and the pre-update data that PreUpdateDevice
            // fills.
            UpdateDeviceData deviceData = updateData.UpdateData;
            UpdateDeviceData preUpdateData = updateData.PreUpdateData;
            // containsPSDT is true whenever PreUpdateData has any images, and in that case those
            // images are written instead of UpdateData's.
            bool containsPSDT = preUpdateData.MemoryImages.Any();
            List<RadioImage> updatedImages = containsPSDT ? preUpdateData.MemoryImages : deviceData.MemoryImages;
            // Whether the chosen list holds a PSDT image decides if image reorg commands are sent
            // before writing.
            bool containsPSDTUpdateData = updatedImages.Any(e => e.FileType == RadioImage.UpdateFileType.PSDT);
            // attach file infos to files
            List<PCRImageFileInfo> singleBootFileInfos = new List<PCRImageFileInfo>();
            // In a dual-device update, primary files go to the connected device, remote files to
            // the peer, and nonPSDTInfos collects every other type for the boot-duplicate write.
            List<PCRImageFileInfo> primaryBootFileInfos = new List<PCRImageFileInfo>();
            List<PCRImageFileInfo> remoteFileInfos = new List<PCRImageFileInfo>();
            List<PCRImageFileInfo> nonPSDTInfos = new List<PCRImageFileInfo>();

            // build arrays for boot commit command 
            ArrayList containerInfo = new ArrayList();
            // These three lists collect the container layout returned by WriteFiles and are
            // converted to uint arrays for BootCommit.
            ArrayList numImagesInContainer = new ArrayList();
            ArrayList numContainers = new ArrayList();

            List<RamDataObjectInfo> ramDataList = new List<RamDataObjectInfo>();
            // Counts files sent to the connected device; it is passed as the starting offset for
            // the later non-PSDT write.
            int totalPrimaryFiles = 0;
            ProgressInfoObject progressData = new ProgressInfoObject();
            // Denominator for progress. For example, 2 pre-update images and 3 update images, one
            // of them PSDT, give 5 + 2 = 7, so percentPerOperation = 100 / 7 = 14.
            int totalMemoryImcludesPSDT = preUpdateData.MemoryImages.Count() + deviceData.MemoryImages.Count();
            // One PSDT image for preUpdate and one psdt image for the device data.
            totalMemoryImcludesPSDT += deviceData.MemoryImages.Any(e => e.FileType == RadioImage.UpdateFileType.PSDT) ? 2 : 0;
            progressData.percentPerOperation = 100 / totalMemoryImcludesPSDT;
            // sorts the files into separate lists for the boot commit
            foreach (PcrMemoryImage fileData in updatedImages)
            {
                // A missing path rejects the whole update before any file is written.
                if (string.IsNullOrEmpty(fileData.FilePath))
                {
                    throw new GeneralException(GeneralErrorCode.InvalidParameter);
                }

                PCRImageFileInfo newFileInfo = new PCRImageFileInfo(fileData);

                //Add all files if single device op, add some files to remote list if dual device op.
                //This is done so that, in the case of a dual device op, remote only files are sent to single Brick,
                //and single only files are sent to the single device.
                if (!IsDualDevice)
                {
                    // In a single-device update every file goes into one list, whatever its type.
                    singleBootFileInfos.Add(newFileInfo);
                }
                else //dual device op.
                {

                    if (fileData.FileType == RadioImage.UpdateFileType.PSDT)
                    {
                        // PSDT is written to both the connected device and the peer, and counts as
                        // a primary file.
                        primaryBootFileInfos.Add(newFileInfo);
                        remoteFileInfos.Add(newFileInfo);
                        totalPrimaryFiles++;
                    }
                    else if ((fileData.FileType == RadioImage.UpdateFileType.TUN) ||
                             (fileData.FileType == RadioImage.UpdateFileType.SEC) ||
                             (fileData.FileType == RadioImage.UpdateFileType.UCL))
                    {
                        // For TUN, SEC and UCL files, the RemoteImage flag alone decides the
                        // target device.
                        if (fileData.RemoteImage) //Remote (SDRAM)
                        {
                            remoteFileInfos.Add(newFileInfo);
                        }
                        else //Single (BBRAM)
                        {
                            primaryBootFileInfos.Add(newFileInfo);
                            totalPrimaryFiles++;
                        }
                    }
                    else
                    {
                        // Every other type waits for the boot-duplicate write after the remote
                        // step.
                        nonPSDTInfos.Add(newFileInfo);
                    }

                }
            }
            //If dual device operation, boot duplicate to the connected device, run the RP Unit to perform device update.
            if (IsDualDevice)
            {
                bool isSubsequentUpdate = false;
                // Reorg on the connected device before its primary files are written.
                if (containsPSDTUpdateData)
                {
                    //do reorg here.
                    this.SendReorgCommand(progressData);
                }

                // The remote write runs whenever the remote list has entries, and the primary write
                // only when its list has entries. The primary write has to finish before
                // RemoteConnect redirects traffic.
                if (remoteFileInfos.Count != 0)
                {
                    // Per-target collections keep the two writes apart; only the primary results
                    // are merged into the commit arrays below, and the remote ones stay local to
                    // this block.
                    List<RamDataObjectInfo> remoteRamData = new List<RamDataObjectInfo>();
                    List<RamDataObjectInfo> primaryRamData = new List<RamDataObjectInfo>();
                    ArrayList primaryContainerInfo = new ArrayList();
                    ArrayList primaryNumImagesInContainer = new ArrayList();
                    ArrayList primaryNumContainers = new ArrayList();
                    ArrayList remoteContainerInfo = new ArrayList();
                    ArrayList remoteNumImagesInContainer = new ArrayList();
                    ArrayList remoteNumContainers = new ArrayList();
                    //Write the primary files to the single device
                    if (this.ProgressIndicator != null)
                    {
                        // The scope moves on by one share per file. With 14 per file, an end of 14
                        // and 2 primary files, the scope becomes 14–42.
                        progressData.startScope = progressData.endScope;
                        progressData.endScope += (progressData.percentPerOperation) * primaryBootFileInfos.Count;
                    }
                    // The primary write is skipped when no files target the connected device, but
                    // the remote step still runs.
                    if (primaryBootFileInfos.Count != 0)
                    {
                        this.BootOperations.WriteFiles(primaryBootFileInfos, ref primaryContainerInfo, ref primaryNumContainers, ref primaryNumImagesInContainer, ref primaryRamData, isSubsequentUpdate, 0, progressData, this.ProgressIndicator);
                    }
                    // From here until RemoteDisconnect, traffic goes to the peer, so the reorg is
                    // repeated there when PSDT data is present.
                    BootOperations.RemoteConnect(rxBrickAddr);

                    if (containsPSDTUpdateData)
                    {
                        //do reorg here.
                        this.SendReorgCommand(progressData);
                    }
                    //Write remote files to the remote device
                    if (this.ProgressIndicator != null)
                    {
                        progressData.startScope = progressData.endScope;
                        progressData.endScope += (progressData.percentPerOperation) * remoteFileInfos.Count;
                    }
                    // The remote write runs without a count check because this block is entered
                    // only when the remote list is non-empty.
                    BootOperations.WriteFiles(remoteFileInfos, ref remoteContainerInfo, ref remoteNumContainers, ref remoteNumImagesInContainer, ref remoteRamData, isSubsequentUpdate, 0, progressData, this.ProgressIndicator);

                    // now disconnect from the remote device
                    BootOperations.RemoteDisconnect();

                    // Merged after the remote step so the commit arrays hold primary entries ahead
                    // of the non-PSDT ones.
                    ramDataList.AddRange(primaryRamData);
                    containerInfo.AddRange(primaryContainerInfo);
                    numImagesInContainer.AddRange(primaryNumImagesInContainer);
                    numContainers.AddRange(primaryNumContainers);
                }
                if (nonPSDTInfos.Count != 0)
                {
                    // Separate lists for this write, appended to the commit arrays once it
                    // finishes.
                    ArrayList nonPSDTContainerInfo = new ArrayList();
                    ArrayList nonPSDTNumImagesInContainer = new ArrayList();
                    ArrayList nonPSDTNumContainers = new ArrayList();

                    //Boot duplicate to the connected device.
                    BootOperations.BootDuplicateSetup();

                    //Write everything else to remote device
                    if (remoteFileInfos.Count != 0 || primaryBootFileInfos.Count != 0)
                    {
                        // Marks this write as a follow-up whenever an earlier write in this call
                        // already targeted a device.
                        isSubsequentUpdate = true;
                    }

                    if (this.ProgressIndicator != null)
                    {
                        progressData.startScope = progressData.endScope;
                        progressData.endScope += (progressData.percentPerOperation) * nonPSDTInfos.Count;
                    }
                    // RAM data is appended straight into ramDataList, and totalPrimaryFiles
                    // offsets this write past the primary files.
                    BootOperations.WriteFiles(nonPSDTInfos, ref nonPSDTContainerInfo, ref nonPSDTNumContainers, ref nonPSDTNumImagesInContainer, ref ramDataList, isSubsequentUpdate, totalPrimaryFiles, progressData, this.ProgressIndicator);
                    containerInfo.AddRange(nonPSDTContainerInfo);
                    numImagesInContainer.AddRange(nonPSDTNumImagesInContainer);
                    numContainers.AddRange(nonPSDTNumContainers);

                    // now disable the duplicate setup
                    BootOperations.BootDuplicateDisable();
                }
            }
            else //Single Device to RPU
            {
                // In a single-device update, WriteFiles fills the commit arrays directly; its RAM
                // data list is local and not used afterwards.
                List<RamDataObjectInfo> processedRamDataList = new List<RamDataObjectInfo>();
                bool isSubsequentUpdate = false;
                // Only the end of the scope moves here, since the start keeps its initial value.
                if (this.ProgressIndicator != null)
                {
                    //No need to set the progressdata.startscope value as its CTOR value.
                    progressData.endScope += (progressData.percentPerOperation) * singleBootFileInfos.Count;
                }
                this.BootOperations.WriteFiles(singleBootFileInfos, ref containerInfo, ref numContainers, ref numImagesInContainer, ref processedRamDataList, isSubsequentUpdate, 0, progressData, this.ProgressIndicator);
            }

            // Done is reported here only when PreUpdateData was empty.
            if (!containsPSDT && this.ProgressIndicator != null)
            {
                this.ProgressIndicator.SetCurrentScope(0, 100);
                this.ProgressIndicator.UpdateProgress(1, ProgressStatus.Done);
            }

            // The collected layout is converted to the uint arrays that BootCommit takes.
            uint[] productionCmdArray = RamDataObjectInfo.ConvertToUintArray(containerInfo);
            uint[] numImagesInContainerArray = RamDataObjectInfo.ConvertToUintArray(numImagesInContainer);
            uint[] numContainersArray = RamDataObjectInfo.ConvertToUintArray(numContainers);

            if (IsDualDevice)
            {
                // In a dual-device update, the commit is wrapped in boot-duplicate setup and
                // disable, as the non-PSDT write was.
                BootOperations.BootDuplicateSetup();
                // reorg & write to flash for single device files
                BootOperations.BootCommit(
                    productionCmdArray,
                    numContainersArray,
                    numImagesInContainerArray,
                    BootCommitFunctionType.Commit,
                    ProgressIndicator);
                BootOperations.BootDuplicateDisable();
            }
            else
            {
                // reorg & write to flash for single device files
                BootOperations.BootCommit(
                    productionCmdArray,
                    numContainersArray,
                    numImagesInContainerArray,
                    BootCommitFunctionType.Commit,
                    ProgressIndicator);
            }

            //reset radio into normal mode
            BootOperations.ResetRadioNormal();
            // UpgradeFWCPDone is reported only when no pre-update data was written.
            if (!containsPSDT)
            {
                this.ProgressIndicator?.UpdateProgress(1, ProgressStatus.UpgradeFWCPDone);
            }

        }

        /// <summary>
        /// Send the PSDT image reorganization command.
        /// </summary>
        /// <param name="progressData">ProgressInfoObject</param>
        private void SendReorgCommand(ProgressInfoObject progressData)
        {
            // PsdtAccess fills psdtStatus by reference, and the image reorg is sent only when it
            // stays 0.
            UInt32 psdtStatus = 0;
            //PSDT Reorg
            progressData.startScope = progressData.endScope;
            // The reorg takes one operation's share, moving the scope from its last end forward by
            // percentPerOperation, for example 0–14.
            progressData.endScope += progressData.percentPerOperation;
            // Uses the same partition ID that GetPartitionIDFromImage gives a PSDT image.
            BootOperations.PsdtAccess(PsdtAccessAction.ImageReorg, "PSDX", null, ref psdtStatus);
            TraceLogger.Instance.WriteVerbose("RP:PSDT Reorg sent.");
            // A nonzero status skips SendImageReorg without raising an error.
            if (psdtStatus == 0)
            {
                (BootOperations as PCRRPOperations).SendImageReorg(this.ProgressIndicator);
            }
        }

        /// <summary>
        /// Reset the Radio and end remote programming session
        /// </summary>
        /// <param name="sessionId">The communication peer ID</param>
        /// <param name="operation">Radio operation</param>
        /// <param name="pendingDeploy">If there is deploy pending on device.</param>
        public override void CloseSession(ushort sessionId, RadioOperation operation, bool pendingDeploy)
        {
            // The nested finally blocks make the port close run even if the base close throws, and
            // reset the RP state even if the port close throws.
            try
            {
                try
                {
                    base.CloseSession(sessionId, operation, pendingDeploy);
                }
                finally
                {
                    MessageExecutor.CommPipe.ClosePort();
                }
            }
            finally
            {
                // After this reset, the next switch rebuilds the pipes and re-authenticates from
                // scratch, though with empty credentials until ValidateRemotePassword passes
                // again.
                IsInRPMode = false;
                rpUserName = string.Empty;
                rpPassword = string.Empty;
            }
        }


        /// <summary>
        /// Get the Partition id from the Image.
        /// </summary>
        /// <param name="image">Memory Image</param>
        /// <returns>Partition ID</returns>
        protected static string GetPartitionIDFromImage(RadioImage image)
        {
            // File types not listed in the switch return an empty string.
            string partitionID = string.Empty;

            switch (image.FileType)
            {
                case RadioImage.UpdateFileType.PSDT: partitionID = "PSDX"; break;
                case RadioImage.UpdateFileType.CPG: partitionID = "CPGX"; break;
                case RadioImage.UpdateFileType.TUN: partitionID = "TUNX"; break;
                case RadioImage.UpdateFileType.SEC: partitionID = "SECX"; break;
                case RadioImage.UpdateFileType.UCL: partitionID = "UCLX"; break;
            }
            return partitionID;
        }


        /// <summary>
        /// Switch remote device to RP Mode and Subtunnel.
        /// </summary>
        /// <returns></returns>
        protected bool SwitchRemoteDeviceToRPMode()
        {
            // The stored password is used for re-authentication.
            return SwitchRemoteDeviceToRPMode(false, null);
        }

        /// <summary>
        /// Switch remote device to RP Mode and Subtunnel.
        /// </summary>
        /// <returns></returns>
        protected bool SwitchRemoteDeviceToRPMode(bool forceNewPassword, string pcrNewPassword)
        {
            // Repeated calls from UpdateDevice, ReadImage and PreUpdateDevice return here, so the
            // pipes are rebuilt only once per RP session.
            if (IsInRPMode)
            {
                return true;
            }
            // A failure to enter RP mode only clears result; the pipe rebuild below still runs.
            bool result = true;
            try
            {
                this.IOController.EnterProgramMode((byte)ENTER_PROGRAM_MODE_TYPE.RP_MODE, null);
                TraceLogger.Instance.WriteVerbose("RP: Device Switch to RP Mode.. ");
            }
            catch (Exception e)
            {
                result = false;
                TraceLogger.Instance.WriteError("RP: Failed to enter RP Mode.<{0}> ", e.Message);
            }

            // Expects the current pipe to be an NL pipe layered over a P2P pipe, and reads the
            // local port from the lower one.
            var nlCommPipe = (MessageExecutor.CommPipe as NLCommPipe);

            var p2pPipe = nlCommPipe.LowerPipe as P2PCommPipe;
            int currentLocalPort = p2pPipe.LocalPortNum;
            // The local port is reserved while the old pipes close and a new listener binds to it,
            // and released in the finally block whatever the outcome.
            TCPPortManager.Instance.Reserve(currentLocalPort);
            P2PCommPipe newP2pCommPipe = null;
            try
            {
                // The upper pipe closes before the lower one it wraps.
                nlCommPipe.ClosePort();
                p2pPipe.ClosePort();

                // A new P2P pipe over a TCP listener on the same local port copies the
                // authentication info, remote address, peer ID, device info and proxy flag from
                // the old pipe, using the RP receive timeout.
                newP2pCommPipe = new P2PCommPipe(newTcpListenerCommPipe(IPAddress.Any, currentLocalPort)
                    , p2pPipe.AuthenticationInfo, p2pPipe.RemoteIPAddress
                    , p2pPipe.TargetPeerID, PCRRPConstants.RPReceiveTimeout, true, p2pPipe.DeviceInfo, p2pPipe.returnFromProxy);
                newP2pCommPipe.OpenPort(PCRRPConstants.RPOpenPortTimeout);
            }
            catch (Exception)
            {
                // Rethrown with IsInRPMode left unchanged, so a later call tries the switch again.
                result = false;
                throw;
            }
            finally
            {
                TCPPortManager.Instance.Unreserve(currentLocalPort);
            }
            // Assigned only after the new pipe opened, so the authentication below runs over it.
            MessageExecutor.CommPipe = newP2pCommPipe;

            // forceNewPassword pairs the stored user name with the new password; if that passes,
            // ValidateRemotePassword stores the new password.
            bool isValidated = false;
            if (forceNewPassword)
            {
                isValidated = this.ValidateRemotePassword(rpUserName, pcrNewPassword);
            }
            else
            {
                isValidated = this.ValidateRemotePassword(rpUserName, rpPassword);
            }

            if (isValidated)
            {
                // Only after a passing authentication is the pipe marked validated and the update
                // sub-tunnel assembled; a failed check leaves the plain P2P pipe in place.
                newP2pCommPipe.Validated = true;
                AssembleRPCommPipeForUpdateOps();
            }

            // The mode flag follows result alone, so it can be true even when authentication
            // failed.
            IsInRPMode = result;
            return result;
        }

        /// <summary>
        /// Reads the partitions needed for pre-update checks from the device, then runs a
        /// pre-update through the base sequencer only when the PSDT active-partition flag calls for
        /// it.
        /// </summary>
        public override void PreUpdateDevice(PbaObject pbaObject, ushort sessionID, bool hostedDepotOperation)
        {
            // Both UpdateData and PreUpdateData must carry at least one image.
            if (pbaObject.UpdateData == null || pbaObject.UpdateData.MemoryImages == null || pbaObject.UpdateData.MemoryImages.Count == 0 ||
                pbaObject.PreUpdateData == null || pbaObject.PreUpdateData.MemoryImages == null || pbaObject.PreUpdateData.MemoryImages.Count == 0)
            {
                throw new GeneralException(GeneralErrorCode.InvalidParameter);
            }
            UpdateDeviceData localMemoryImages = new UpdateDeviceData();

            UpdateDeviceData updatedData = new UpdateDeviceData();

            // Switches once here; the ReadImage call below returns from its switch at once.
            this.SwitchRemoteDeviceToRPMode();

            // Images whose file already exists are carried forward unchanged; the rest must be
            // read from the device first.
            foreach (PcrMemoryImage image in pbaObject.PreUpdateData.MemoryImages)
            {
                uint localStart = 0;
                uint localEnd = 0;
                // to read from single device or...
                if (!File.Exists(image.FilePath))
                {
                    // An earlier image of the same type queued in this loop supplies its range;
                    // otherwise the range comes from the partition table lookup for that partition
                    // ID.
                    PcrMemoryImage imageFromUpdateData = localMemoryImages.MemoryImages.FirstOrDefault(e => e.FileType == image.FileType) as PcrMemoryImage;
                    if (imageFromUpdateData != null)
                    {
                        localStart = (uint)imageFromUpdateData.StartAddress;
                        localEnd = (uint)imageFromUpdateData.EndAddress;
                    }
                    else
                    {
                        GetPtnStartEndAddress(GetPartitionIDFromImage(image), ref localStart, ref localEnd);
                    }

                    // The uint range from the lookup is cast back to the int fields of the image.
                    image.StartAddress = (int)localStart;
                    image.EndAddress = (int)localEnd;

                    localMemoryImages.MemoryImages.Add(image);
                }
                else // just carry it forward to next stage
                {
                    updatedData.MemoryImages.Add(image);
                }
            }
            // The read runs only when some files were missing; the images it returns are added
            // after the carried-forward ones.
            if (localMemoryImages.MemoryImages.Any())
            {
                // read the partitions needed off the remote device
                localMemoryImages = this.ReadImage(localMemoryImages);
                updatedData.MemoryImages.AddRange(localMemoryImages.MemoryImages);
            }
            // When a pre-update is needed, the PSDT image is removed from the list before it is
            // stored in PreUpdateData and handed to the update.
            if (this.NeedToPreUpgrade(ref updatedData))
            {
                updatedData.MemoryImages.RemoveAll(e => e.FileType == RadioImage.UpdateFileType.PSDT);
                pbaObject.PreUpdateData.MemoryImages = updatedData.MemoryImages;
                // Calls the base update directly, so this class's UpdateDevice override and its
                // switch are bypassed.
                base.UpdateDevice(pbaObject, sessionID, hostedDepotOperation);
            }
            else
            {
                // Without a pre-update, the radio is only reset to normal mode.
                this.BootOperations.ResetRadioNormal();
            }
        }

        /// <summary>
        /// Requires a PSDT image among the images and throws InvalidImageType when there is none.
        /// </summary>
        private bool NeedToPreUpgrade(ref UpdateDeviceData images)
        {
            bool needToPreUpdate = false;
            PcrMemoryImage psdtImageOnDevice = images.MemoryImages.FirstOrDefault(e => e.FileType == RadioImage.UpdateFileType.PSDT) as PcrMemoryImage;
            if (psdtImageOnDevice != null)
            {
                using (Srecord srec = new Srecord())
                {
                    // Loads the PSDT S-record file read from the device or carried forward.
                    srec.LoadSrecordData(psdtImageOnDevice.FilePath, 64, false);
                    byte flag = ReadActivePartitionFlag(srec);
                    // Masking keeps bits 1 to 6 only. For example, 0x81 becomes 0x00 and 0xFF
                    // becomes 0x7E, and both results mean a pre-update is needed.
                    flag = (byte)(flag & 0x7E);
                    if (flag == 0x00 || flag == 0x7E)
                    {
                        needToPreUpdate = true;
                    }
                }
            }
            else
            {
                // should have already been read off the device
                throw new CommonCommunicationException(CommonCommunicationErrorCode.InvalidImageType);
            }
            return needToPreUpdate;
        }

        /// <summary>
        /// Only the first data record is examined; it must be an S3 record starting with the 4-byte
        /// header, otherwise InvalidImageType is thrown.
        /// </summary>
        private byte ReadActivePartitionFlag(Srecord srec)
        {
            var record = srec.DataRecords.FirstOrDefault();
            if (record != null && record.Type == SrecType.S3)
            {
                byte[] data = record.GetData();
                byte[] header = { 0x50, 0x48, 0x44, 0x52 };//"PHDR"
                byte[] csnMagicCode = new byte[4];
                Array.Copy(data, 0, csnMagicCode, 0, 4);
                // The first four data bytes are compared with the header byte for byte.
                if (!csnMagicCode.SequenceEqual(header))
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.InvalidImageType);
                }
                // The flag byte sits at offset 0x1B (27) of the record data.
                return data[0x1B];
            }
            else
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.InvalidImageType);
            }
        }

        /// <summary>
        /// Create New TCP Listener Comm Pipe.
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="portNumber"></param>
        /// <returns></returns>
        private TcpListenerCommPipe newTcpListenerCommPipe(IPAddress ipAddress, Int32 portNumber)
        {
            // Factory for the listener used under the rebuilt P2P pipe.
            return new TcpListenerCommPipe(ipAddress, portNumber);
        }

        private PCRRPOperations newPCRRPOperations(PcrRcmpMessageExecutor msgExecutor, int maxDataPayload)
        {
            // Factory used by the constructor to build the RP boot operations.
            return new PCRRPOperations(msgExecutor, maxDataPayload);
        }
    }
}
