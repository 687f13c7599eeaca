using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Pritatro.Common.Parameters;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.CustomException;
using Pritatro.Common.Communication.CommonFile;
using GeneralError;
using CommonCommunicationError;
using Pritatro.Common.Communication.IshHandler;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.Rcmp;
using Pritatro.Common.Communication.CommonUtil;


namespace Pritatro.Common.Communication
{
    /// <summary>
    /// AstroFileSeqManager is a plug in class that can be use
    /// to access a Astro DE radio asset file system. The GetInterface()
    /// method matches against the class name in the plug in XML file.
    /// </summary>
    public class AstroFileSeqManager : AstroCpsSequenceManager,
                                        IDepotSequenceManager
    {
        private const int MaxXcmpPacketSize = 1024;

        private Pritatro.Common.Parameters.SessionParameter m_SessionParameter;

        public SessionParameter SessionParam
        {
            get
            {
                return m_SessionParameter;
            }
            set
            {
                this.m_SessionParameter = value;
            }

        }

        /// <summary>
        /// Initializes a new instance of the AstroFileSeqManager class.
        /// </summary>
        /// <param name="rcmpWrapper">Message executor for RCMP execution.</param>
        /// <param name="sessionParameter">Session parameters; a default non-archive session is used when null.</param>
        public AstroFileSeqManager(IMessageExecutor rcmpWrapper, Pritatro.Common.Parameters.SessionParameter sessionParameter)
            : base(rcmpWrapper, sessionParameter)
        {
            // A null session parameter falls back to a non-archive session, so SessionParam is
            // never null after construction and OpenSession and CloseSession can read
            // ArchiveSession without a check.
            if (sessionParameter != null)
            {
                this.m_SessionParameter = sessionParameter;
            }
            else
            {
                this.m_SessionParameter = new SessionParameter(0, false);
            }
        }


        /// <summary>
        /// Open a co-ordination session, this is done in Astro radio asset clients to prevent
        /// concurrent sessions from clobbering each other when accessing the Astro assets. 
        /// For every operation other than RadioOperation.Readable a download session is opened.
        /// </summary>
        /// <param name="operation">The radio operation the session is opened for.</param>
        public override void OpenSession(ushort sessionID, RadioOperation operation)
        {
            base.OpenSession(sessionID, operation);

            // Read-only sessions need no download session, so only the base session is opened for
            // RadioOperation.Readable.
            if (operation != RadioOperation.Readable)
            {

                ushort componentFunction;
                ushort componentId;

                // Archive sessions first try the begin-download variant. If the radio replies
                // Operation_Not_Allowed and retrying is enabled, the plain download session is
                // opened instead, so radios without differential write support still get a
                // session.
                if (SessionParam.ArchiveSession == true)
                {
                    // Open the Begin Download Session
                    IOController.ComponentSession((ushort)XcmpSessionOperationType.XccpFuncSessionOpenBeginDownload, sessionID, out componentFunction, out componentId);

                    // Differential write capability detection
                    if ((IOController.SessionCommandReply.ReplyResult == RcmpReplyResult.Operation_Not_Allowed) && IOController.RetryDifferentialWriteNotSupported)
                    {
                        // Open either the Clear or Encrypted Download Session                    
                        IOController.ComponentSession((ushort)XcmpSessionOperationType.XccpFuncSessionOpenDownload, sessionID, out componentFunction, out componentId);
                    }
                }
                else
                {
                    // Open either the Clear or Encrypted Download Session                    
                    IOController.ComponentSession((ushort)XcmpSessionOperationType.XccpFuncSessionOpenDownload, sessionID, out componentFunction, out componentId);
                }
            }
        }

        /// <summary>
        /// Close a co-ordination session.  For a write session this method commits the
        /// data to flash.
        /// </summary>
        /// <param name="operation">RadioOperation.ReadRadio or RadioOperation.WriteRadio.</param>
        public override void CloseSession(ushort sessionId, RadioOperation operation, bool pendingDeploy)
        {
            ushort componentFunction;
            ushort componentId;

            // A read session is closed with the upload variant that matches how it was opened,
            // archive first with a fallback, and read program mode is only exited after the close.
            if (operation == RadioOperation.ReadRadio)
            {
                if (SessionParam.ArchiveSession == true)
                {
                    // Close the Archive Read Session
                    IOController.ComponentSession((ushort)XcmpSessionOperationType.XccpFuncSessionCloseBeginUpload, sessionId, out componentFunction, out componentId);

                    // Differential write capability detection
                    if ((IOController.SessionCommandReply.ReplyResult == RcmpReplyResult.Operation_Not_Allowed) && IOController.RetryDifferentialWriteNotSupported)
                    {
                        // Close either the Clear or Encrypted Read Session
                        IOController.ComponentSession((ushort)XcmpSessionOperationType.XccpFuncSessionCloseUpload, sessionId, out componentFunction, out componentId);
                    }
                }
                else
                {
                    // Close either the Clear or Encrypted Read Session
                    IOController.ComponentSession((ushort)XcmpSessionOperationType.XccpFuncSessionCloseUpload, sessionId, out componentFunction, out componentId);
                }
                ExitReadProgramMode();
            }
            else if (operation == RadioOperation.WriteRadio)
            {
                // Any failure while closing a write session is rethrown as a communication
                // exception. The two bad-parameter reply codes map to WRITE_OPERATION_ABORT and
                // everything else maps to WRITE_OPERATION_ERROR, so callers never see the raw
                // exception.
                try
                {
                    if (SessionParam.ArchiveSession == true)
                    {
                        // With a pending deploy the session is closed with the upload variant,
                        // which does not commit the codeplug to flash. Only the download variants
                        // commit it.
                        if (pendingDeploy == false)
                        {
                            //Commit the codeplug to flash
                            IOController.ComponentSession((ushort)XcmpSessionOperationType.XccpFuncSessionCloseBeginDownload, sessionId, out componentFunction, out componentId);

                            // Differential write capability detection
                            if ((IOController.SessionCommandReply.ReplyResult == RcmpReplyResult.Operation_Not_Allowed) && IOController.RetryDifferentialWriteNotSupported)
                            {
                                // Close either the Clear or Encrypted Download Session                    
                                IOController.ComponentSession((ushort)XcmpSessionOperationType.XccpFuncSessionCloseDownload, sessionId, out componentFunction, out componentId);
                            }
                        }
                        else
                        {
                            // Close the session without committing the codeplug
                            IOController.ComponentSession((ushort)XcmpSessionOperationType.XccpFuncSessionCloseUpload, sessionId, out componentFunction, out componentId);
                        }
                    }
                    else
                    {
                        // The non-archive path has no begin-download fallback, because it was
                        // opened with the plain download session.
                        if (pendingDeploy == false)
                        {
                            //Commit the codeplug to flash
                            IOController.ComponentSession((ushort)XcmpSessionOperationType.XccpFuncSessionCloseDownload, sessionId, out componentFunction, out componentId);
                        }
                        else
                        {
                            // Close the session without committing the codeplug
                            IOController.ComponentSession((ushort)XcmpSessionOperationType.XccpFuncSessionCloseUpload, sessionId, out componentFunction, out componentId);
                        }
                    }
                    // Write program mode is only exited when the close succeeded. On an exception
                    // the catch blocks rethrow without exiting.
                    ExitWriteProgramMode();
                }
                catch (CommonException ex)
                {
                    if (ex.ErrorCode == (Int32)XcmpReplyCodes.XCCP_REPLY_BAD_PARAM_1 ||
                        ex.ErrorCode == (Int32)XcmpReplyCodes.XCCP_REPLY_BAD_SIZE_PARAM)
                    {
                        throw new CommonCommunicationException(CommonCommunicationErrorCode.WRITE_OPERATION_ABORT);
                    }
                    else
                    {
                        throw new CommonCommunicationException(CommonCommunicationErrorCode.WRITE_OPERATION_ERROR);
                    }
                }
                catch
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.WRITE_OPERATION_ERROR);
                }
            }
        }

        /// <summary>
        /// Performs the work needed to write the radio: language packs first, then a
        /// differential or full codeplug write.
        /// </summary>
        /// <param name="writePBA">PbaObject containing the data to be written.</param>
        /// <param name="sessionID">Session id stored in the returned archive.</param>
        /// <returns>A copy of the written PbaObject for archiving.</returns>
        public override PbaObject WriteDevice(PbaObject writePBA, ushort sessionID, string pcrNewPassword, bool hostedDepotOperation)
        {
            // This initial object is always replaced by the deserialized copy before the method
            // returns.
            PbaObject archivePBA = new PbaObject();
            // The request is serialized before any write, because WriteRadioCodeplug removes the
            // scratch partition and rewrites passwords in writePBA. The archive copy is therefore
            // built from the data as it was passed in.
            byte[] archivePBABytes = writePBA.SerializeToBytes();

            // Check to ensure that target codeplug version is greater than or equal to source codeplug version.
            ValidateCodeplugVersion(writePBA);
            // Differential-capable radios skip WriteValidation. Only the codeplug version check
            // applies to them.
            if (!DifferentialWriteCapableRadio)
            {
                WriteValidation(writePBA);
            }

            // Language packs are written before the codeplug. With packs present, the language
            // pack stage gets the 0-60 progress range and the codeplug write gets 61-100.
            if (writePBA.LanguagePackData != null &&
                writePBA.LanguagePackData.LanguagePacks.Count > 0)
            {
                // Should get us into the 60 percent range
                if (ProgressIndicator != null)
                {
                    ProgressIndicator.SetCurrentScope(0, 60);
                }

                // For external-flash or unconnected links the first pack's source file must exist
                // on disk. If it does not, the pack is not written and only a spooling-failure
                // warning code is recorded on that pack.
                if (ExtendedDeviceInfo.ConnectionInfo.ConnectionType == ConnectionType.ASTRO_DIGITAL_EXTERNAL_FLASH ||
                    ExtendedDeviceInfo.ConnectionInfo.ConnectionType == ConnectionType.NONE)
                {
                    AstroFilePackInfo file = writePBA.LanguagePackData.LanguagePacks[0] as AstroFilePackInfo;

                    //file for language pack is valid or PBA is being used for a tool exchange then write LP otherwise kip
                    if (file != null && System.IO.File.Exists(file.sourceFilePath))
                    {
                        WriteLanguagePacks(writePBA.LanguagePackData);
                    }
                    else if (file != null)
                    {
                        file.warningOTAPErrorCode = (int)CommonCommunicationErrorCode.CLP_FILE_SPOOLING_FAILED;
                        file.warningOTAPErrorId = CommonCommunicationErrorCode.CLP_FILE_SPOOLING_FAILED.ToString();
                    }
                }
                else
                {
                    WriteLanguagePacks(writePBA.LanguagePackData);
                }
                // Progress should now be set to 100 percent, but subsequent operations will
                // reset it to other ranges.
                if (ProgressIndicator != null)
                {
                    ProgressIndicator.SetCurrentScope(61, 100);
                }
            }

            // A differential write is only used when the radio supports it and differential data
            // is present; otherwise the whole codeplug is written. The differential data is
            // wrapped in a new PbaObject, so writePBA keeps its full codeplug.
            if (DifferentialWriteCapableRadio && writePBA.DifferetialCodeplugData != null )
            {
                TraceLogger.Instance.WriteVerbose(@"Diff Write..");
                // Perform a differential write
                PbaObject pbaObject = new PbaObject();
                pbaObject.CodeplugData = writePBA.DifferetialCodeplugData;
                WriteRadioCodeplug(pbaObject, false, false);
            }
            else
            {
                TraceLogger.Instance.WriteVerbose(@"Full Write..");
                // Perform a full (normal) write.
                WriteRadioCodeplug(writePBA, false, false);
            }

            // Only CodeplugData.ArchiveSessionID is changed on the archive copy; the rest matches
            // the data passed in.
            archivePBA = PbaObject.DeserializeFromBytes(archivePBABytes, false); // this de-serialisation with codeplug data will not create any problem.
            archivePBA.CodeplugData.ArchiveSessionID = sessionID;
            return archivePBA;
        }

        /// <summary>
        /// Perform a forced write to the radio device.
        /// </summary>
        /// <remarks>
        /// This is intended to be used primarily in R56 reload emergency and in authoring/packaging situations.
        /// </remarks>
        /// <param name="writePBA">PbaObject containing the data to be written.</param>
        /// <param name="sessionID">SessionId to be used during the update.</param>
        public override void ForceWriteDevice(PbaObject writePBA, ushort sessionID)
        {
            //  RELOAD
            if (ProgressIndicator != null)
            {
                ProgressIndicator.UpdateProgress(0, ProgressStatus.WriteStarted);
            }

            // Force write keeps all partitions and, because this is not a hosted depot operation,
            // skips the password updates.
            this.WriteRadioCodeplug(writePBA, true, false);

            // RELOAD
            if (ProgressIndicator != null)
            {
                ProgressIndicator.UpdateProgress(1, ProgressStatus.WriteRunning);
            }
        }

        /// <summary>
        /// Perform a forced write to the radio device.
        /// </summary>
        /// <remarks>
        /// This is intended to be used primarily in R56 reload emergency and in authoring/packaging situations.
        /// </remarks>
        /// <param name="writePBA">PbaObject containing the data to be written.</param>
        /// <param name="sessionID">SessionId to be used during the update.</param>
        public override void DepotForceWriteDevice(PbaObject writePBA, ushort sessionID)
        {
            //  RELOAD
            if (ProgressIndicator != null)
            {
                ProgressIndicator.UpdateProgress(0, ProgressStatus.WriteStarted);
            }

            // The depot variant differs only in the hosted-depot flag, which restores the password
            // updates and adds the MAC address update.
            this.WriteRadioCodeplug(writePBA, true, true);

            // RELOAD
            if (ProgressIndicator != null)
            {
                ProgressIndicator.UpdateProgress(1, ProgressStatus.WriteRunning);
            }
        }

        /// <summary>
        /// Read the codeplug file from the radio.
        /// </summary>
        /// <param name="referencePba">Reference PbaObject.</param>
        /// <param name="sessionID">Session id stored in the returned object.</param>
        /// <param name="skippedIshTypes">Not used by this sequence manager.</param>
        /// <returns>The PbaObject read from the radio.</returns>
        public override PbaObject ReadDevice(PbaObject referencePba, ushort sessionID, List<ushort> skippedIshTypes = null)
        {
            return ReadDeviceEX(referencePba, sessionID);
        }

        protected PbaObject ManagedReadDevice(PbaObject referencePba, ushort sessionID)
        {
            PbaObject archivalPba = new PbaObject();
            // The object allocated above is always replaced by the result of ReadDeviceEX.
            archivalPba = ReadDeviceEX(referencePba, sessionID);
            LanguagePackData languagePacks = ReadLanguagePacksInfo();
            // If no language pack info is returned, whatever language pack data ReadDeviceEX
            // produced is left unchanged.
            if (languagePacks != null)
            {
                archivalPba.LanguagePackData = languagePacks;
            }
            return archivalPba;
        }

        private PbaObject ReadDeviceEX(PbaObject referencePba, ushort sessionID)
        {
            if (ProgressIndicator != null)
            {
                ProgressIndicator.UpdateProgress(0, ProgressStatus.ReadStarted);
            }


            // Read the abbreviated CPS Software version from the CPS Version field
            string refCodeplugVersionString = IOController.QueryCodeplugVersion();

            // Read the CPVersion.txt in Hyperflash Partition 2 which contains the codeplug version on the radio.
            uint length;
            string fileName;
            // Partition 2 holds the codeplug file. With partitionId 2 the name becomes
            // "1_2_1.cmp".
            ushort partitionId = 2;
            IOController.ReadComponentFile(Rcmp.XcmpComponentRead.ComponentType.XCCP_COMPTYPE_HYPERFLASH, partitionId, out length, out fileName);

            string partitionNameAndExtension = "1_" + partitionId.ToString(CultureInfo.InvariantCulture) + "_1.cmp";
            // The returned name is padded with NULs. If the radio reports no name, the path is
            // used without a leading "/"; otherwise it is prefixed with "/".
            fileName = fileName.Trim('\0');
            string radioFilePath = String.IsNullOrEmpty(fileName) ?
										partitionNameAndExtension :
										"/" + partitionNameAndExtension;

            ushort deviceId = 0;
            byte[] fileData = null;

            // Read the entire codeplug file into a stream.
            using (MemoryStream binaryCodeplugFile = IOController.FileRead(deviceId, radioFilePath, ProgressIndicator))
            {
                // Convert the stream to a byte array.
                fileData = binaryCodeplugFile.ToArray();
            }


            // Convert the byte array to a PBA object.
            PbaObject pba = new Pritatro.Common.Communication.CommonFile.PartitionCommonFile(true).Deserialize(fileData);

            // Overwrite the task bar text-read from the PCR5 that contains the non-abbreviated CPS SW version
            // with the latest version - read by Query Codeplug Version CPS Device Method.
            char[] trimSet = new char[] { (char)0x00, (char)0x20, (char)0x0d, (char)0x0a }; // NULL, space, CR and LF

            // The version from the radio query overrides the one stored in the file, with trailing
            // NUL, space, CR and LF removed.
            pba.CodeplugData.CPVersion = refCodeplugVersionString.TrimEnd(trimSet);

            if (ProgressIndicator != null)
            {
                ProgressIndicator.UpdateProgress(1, ProgressStatus.ReadFinished);
            }

            // Passwords are updated after the read progress is reported as finished and before the
            // session id is stored.
            UpdatePINPasswordAfterRead(pba);
            UpdateWiFiPasswordAfterRead(pba);
            UpdateExternalDataModemPasswordAfterRead(pba);

            pba.CodeplugData.ArchiveSessionID = sessionID;
            return pba;
        }


        /// <summary>
        /// Read all Ish Items from the radio.
        /// </summary>
        /// <typeparam name="T">Any class that implements IshHeader and Shared.ICommData.</typeparam>
        /// <param name="blockList">A list of IshHeader factory objects.  These will be consumed
        /// to create Xml document objects which will make up the returned PbaObject.</param>
        /// <returns>The PbaObject containing the read ish items.</returns>
        /// <exception cref="System.ArgumentNullException">Thrown if argument is null or empty.</exception>
        public override PbaObject ReadBlocks<T>(System.Collections.Generic.ICollection<T> blockList)
        {
            // A null or empty list is rejected with ArgumentNullException.
            if ((blockList != null) && (blockList.Any<T>()))
            {
                List<IshHeader> tempList = new List<IshHeader>(blockList.Count);
                try
                {
                    foreach (T item in blockList)
                    {
                        object header = item;
                        // Every item must be an IshHeader. A failed cast is rethrown as an
                        // internal parameter error before any radio traffic.
                        tempList.Add((IshHeader)header);
                    }
                }
                catch (InvalidCastException ice)
                {
                    throw new GeneralException(GeneralErrorCode.INTERNAL_PARAMETER_ERROR, ice);
                }

                if (ProgressIndicator != null)
                {
                    ProgressIndicator.UpdateProgress(0, ProgressStatus.ReadStarted);
                }

                PbaObject pba = new PbaObject();

                IshItemCollection convertedItems = ReadIshItems(tempList);
                pba.SetCodeplug(convertedItems);

                UpdatePINPasswordAfterRead(pba);
                UpdateWiFiPasswordAfterRead(pba);
                UpdateExternalDataModemPasswordAfterRead(pba);

                return pba;
            }
            else
            {
                throw new ArgumentNullException();
            }
        }

        protected override IshItemCollection ReadIshItems(IEnumerable<IshHeader> ishHeaders)
        {
            // The names of failed items are discarded; only the items that were read are returned.
            string failedIshs;

            return IOController.ReadItemsByIshHeaders(ishHeaders, out failedIshs, null);
        }

        public override LanguagePackData ReadLanguagePacksInfo()
        {
            List<FileListItemStruct> lpFileList = IOController.ListDirectoryContents(0, "/LANGUAGE/");

            LanguagePackData langPackData = new LanguagePackData();

            foreach (FileListItemStruct item in lpFileList)
            {
                // Only plain files are reported, so subdirectories under /LANGUAGE/ are ignored.
                if (item.FileType == FileListItemStruct.TypeOfFile.FILE)
                {
                    AstroFilePackInfo langPackInfo = new AstroFilePackInfo();
                    langPackInfo.radioFilePath = item.FileName;
                    langPackInfo.radioFileSize = item.FileSize;
                    langPackData.LanguagePacks.Add(langPackInfo);
                }
            }

            langPackData.AvailableSpace = IOController.GetFreeSpace(0, "/LANGUAGE/");

            return langPackData;
        }

        public override void DeleteLanguagePacks(LanguagePackData langPackData)
        {
            // A null container or any null entry is rejected before any radio traffic.
            if (langPackData == null || langPackData.LanguagePacks.Any(p => p == null))
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.INAPPROPRIATE_OBJECT);
            }

            List<FileListItemStruct> lpFileList = IOController.ListDirectoryContents(0, "/LANGUAGE/");
            List<string> radioLPFilesPath = new List<string> ();
            List<string> LPFilesToDelete = new List<string>();
            AstroFilePackInfo mnfFileInfo = new AstroFilePackInfo ();
            bool mnfFileFound = false;
            foreach (FileListItemStruct item in lpFileList)
            {
                    // Radio entries are bare file names, so the comparison below uses only the
                    // file-name part of each pack path.
                    radioLPFilesPath.Add(item.FileName);
            }

            foreach (AstroFilePackInfo lpInfo in langPackData.LanguagePacks)
            {
                if (radioLPFilesPath.Contains(System.IO.Path.GetFileName(lpInfo.radioFilePath)))
                {
                    if (lpInfo.fileType == AstroFilePackInfo.LanguagePackType.MNF)
                    {
                        mnfFileFound = true;
                        mnfFileInfo = lpInfo;
                        if (mnfFileInfo.radioFilePath != null)
                        {
                            // The manifest is put first in the delete list, ahead of the packs.
                            LPFilesToDelete.Insert(0, "/LANGUAGE/" + lpInfo.radioFilePath);
                        }
                    }
                    else
                    {
                        LPFilesToDelete.Add("/LANGUAGE/" + lpInfo.radioFilePath);
                    }
                }
                else if (lpInfo.fileType == AstroFilePackInfo.LanguagePackType.MNF)
                {
                    mnfFileFound = true;
                    mnfFileInfo = lpInfo;
                }
            }
            IOController.DeleteFilesOrDirectory(0, LPFilesToDelete);
            // After the delete, a manifest with a source path is regenerated and written. A null
            // manifest from GetManifest raises CLP_MANIFEST_INFORMATION_FAILED after the files are
            // already deleted.
            if (mnfFileFound && mnfFileInfo.sourceFilePath != null)
            {
                AstroLanguagePack lpw = new AstroLanguagePack();
                byte[] mnfData = lpw.GetManifest(mnfFileInfo);
                if (mnfData != null)
                {
                    using (MemoryStream writeStream = new MemoryStream(mnfData))
                    {
                        IOController.FileWrite(0, "/LANGUAGE/" + mnfFileInfo.sourceFilePath, writeStream, null,false);
                    }
                }
                else
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.CLP_MANIFEST_INFORMATION_FAILED);
                }
            }
        }

        /// <summary>
        /// calls method to write language pack and deletes old language packs
        /// based on code plug version and language pack version
        /// </summary>
        /// <param name="langPackData"></param>
        public override void WriteLanguagePacks(LanguagePackData langPackData)
        {
            LPEngine lpEngine = null;
            try
            {
                DeviceInfo deviceInfo = this.ExtendedDeviceInfo;
                string modelId = GetRadioProductName();

                // Only the first pack supplies the source path, upgrade type and flash-port flag
                // for the whole update. An empty list or a pack that is not an AstroFilePackInfo
                // fails here and is reported as CLP_FAILED.
                AstroFilePackInfo file = langPackData.LanguagePacks[0] as AstroFilePackInfo;
                lpEngine = new LPEngine(modelId, langPackData.ModelType, file.sourceFilePath, file.languageUpgradeType);
                LanguagePackData radioLPInfo = this.ReadLanguagePacksInfo();
                LanguagePackData lpToBeDeleted;
                LanguagePackData lpToBeWritten;
                LPUpdateType radioLPUpdateType = lpEngine.PrepareWriteRadioLanguagePack(deviceInfo, radioLPInfo, out lpToBeDeleted, out lpToBeWritten, file.isFlashPortUpgradeLP);
                // The update type decides whether old packs are deleted before or after the new
                // ones are written; any unrecognized type does nothing.
                switch (radioLPUpdateType)
                {
                    case LPUpdateType.WriteLP:
                        {
                            WriteLanguagePack(lpToBeWritten, false);
                        }
                        break;
                    case LPUpdateType.WriteLPAndDeleteOld:
                        {
                            WriteLanguagePack(lpToBeWritten, false);
                            DeleteLanguagePacks(lpToBeDeleted);
                        }
                        break;
                    case LPUpdateType.DeleteOldAndWriteLP:
                        {
                            DeleteLanguagePacks(lpToBeDeleted);
                            WriteLanguagePack(lpToBeWritten, false);
                        }
                        break;
                    case LPUpdateType.DeleteLP:
                        {
                            DeleteLanguagePacks(lpToBeDeleted);
                        }
                        break;
                    case LPUpdateType.WriteNewLP:
                        {
                            WriteLanguagePack(lpToBeWritten, true);
                        }
                        break;
                    default:
                        break;
                }
                // The engine's warning is always recorded on the first pack after the switch, even
                // when no write or delete took place.
                file.warningOTAPErrorCode = (int)lpEngine.warningOTAPMessage;
                file.warningOTAPErrorId = lpEngine.warningOTAPMessage.ToString();
            }
            catch (Pritatro.Common.CustomException.CommonException)
            {
                // CommonException passes through unchanged; any other failure becomes CLP_FAILED.
                // The engine is cleaned up either way.
                throw;
            }
            catch
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.CLP_FAILED);
            }
            finally
            {
                if (lpEngine != null)
                {
                    lpEngine.Cleanup();
                }
            }
        }

        private void WriteLanguagePack(LanguagePackData langPackData, bool isNewLPSupport)
        {
            if (langPackData == null || langPackData.LanguagePacks.Any(lp => lp == null))
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.INAPPROPRIATE_OBJECT);
            }

            if (ProgressIndicator != null)
            {
                ProgressIndicator.UpdateProgress(0, ProgressStatus.LanguagePackUpdateIndeterminate);
            }

            // The list of files to be written, adjusted so that the MNF appears in the last place
            List<AstroFilePackInfo> orderedPackFiles = new List<AstroFilePackInfo>(langPackData.LanguagePacks.Count);

            List<string> deleteMNFFile = new List<string>();
            
            AstroFilePackInfo mnfFileInfo = null;
            List<FileListItemStruct> lpFileList = IOController.ListDirectoryContents(0, "/LANGUAGE/");

            bool LPFilesFound = false;
            foreach (FileListItemStruct item in lpFileList)
            {
                // Any .mnf file already on the radio means an existing manifest has to be removed
                // before the new one is written.
                if(System.IO.Path.GetExtension(item.FileName) == ".mnf")
                {
                    LPFilesFound = true;
                }
            }

            foreach (AstroFilePackInfo info in langPackData.LanguagePacks)
            {
                if (info.fileType == AstroFilePackInfo.LanguagePackType.MNF)
                {
                    mnfFileInfo = info;
                    if (LPFilesFound && mnfFileInfo.radioFilePath != null)
                    {
                        string filename = "/LANGUAGE/" + info.radioFilePath;
                        deleteMNFFile.Add(filename);
                        // The delete is issued inside the loop with the accumulated list, so a
                        // second manifest entry would re-send names that were already deleted.
                        IOController.DeleteFilesOrDirectory(0, deleteMNFFile);
                    }
                }
                else
                {
                    orderedPackFiles.Add(info);
                }
            }

            // The manifest is written last, after all packs. A manifest with only a radio path is
            // allowed but is not written; a missing manifest raises
            // CLP_MANIFEST_INFORMATION_FAILED.
            if (mnfFileInfo != null && mnfFileInfo.sourceFilePath != null)
            {
                // Put the MNF at the end
                orderedPackFiles.Insert(orderedPackFiles.Count, mnfFileInfo);
            }
            else if (mnfFileInfo == null || (mnfFileInfo.sourceFilePath == null && mnfFileInfo.radioFilePath == null))
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.CLP_MANIFEST_INFORMATION_FAILED);
            }

            AstroLanguagePack lpw = new AstroLanguagePack(langPackData);


            // Each file gets an equal share of progress, for example 4 packs give 0.25 each. The
            // divisor counts the manifest as well, so a manifest that is skipped leaves part of
            // the range unused.
            double subProgressRange = 1.0 / (double)langPackData.LanguagePacks.Count;
            foreach (AstroFilePackInfo pack in orderedPackFiles)
            {
                byte[] lpData = lpw.GetDataForLp(pack);
                if (lpData != null)
                {
                    using (MemoryStream lpStream = new MemoryStream(lpData))
                    {
                        if (pack.fileType == AstroFilePackInfo.LanguagePackType.MNF)
                        {
                            IOController.FileWrite(0, "/LANGUAGE/" + pack.sourceFilePath, lpStream, new IteratedProgressIndicator(ProgressIndicator, subProgressRange),false);
                        }
                        else
                        {
                            if (isNewLPSupport)
                            {
                                // For new language pack support, packs are written with a .tlp
                                // extension in place of .lp; the manifest keeps its name.
                                string filename = pack.sourceFilePath.Replace(".lp",".tlp");
                                IOController.FileWrite(0, "/LANGUAGE/" + filename, lpStream, new IteratedProgressIndicator(ProgressIndicator, subProgressRange),true);
                            }
                            else
                            {
                                IOController.FileWrite(0, "/LANGUAGE/" + pack.sourceFilePath, lpStream, new IteratedProgressIndicator(ProgressIndicator, subProgressRange),true);
                            }
                        }
                    }
                }
                else
                {
                    // A pack with no data aborts the loop, so any packs already written stay on
                    // the radio.
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.CLP_MANIFEST_INFORMATION_FAILED);
                }
            }

            if (ProgressIndicator != null)
            {
                ProgressIndicator.UpdateProgress(1, ProgressStatus.LanguagePackUpdateFinished);
            }
        }

        /// <summary>
        /// Write the codeplug to the radio as a partition common file.
        /// </summary>
        /// <param name="forceWrite">If true, all data partitions are written and the passwords are only updated for hosted depot operations.</param>
        /// <param name="hostedDepotOperation">True if this method was invoked to support a Hosted Depot operation.</param>
        protected override void WriteRadioCodeplug(PbaObject writePBA, bool forceWrite, bool hostedDepotOperation)
        {
            if (this.ProgressIndicator != null)
            {
                this.ProgressIndicator.UpdateProgress(0, ProgressStatus.WriteStarted);
            }

            // Force Write operation will write all the data partitions without CRC check.
            if (forceWrite == false)
            {
                // Except in forced writes, the scratch RAM partition is removed from writePBA
                // itself, so the caller's object is changed.
                writePBA.CodeplugData.DataPartitions.RemoveAll((DataPartition x) => (x.PartitionID == (ushort)XcmpFlashPartition.FpScratchRam1));
            }

            // Passwords are updated for normal writes and for hosted depot forced writes; a plain
            // forced write sends them unchanged.
            if ((forceWrite == false) || hostedDepotOperation == true)
            {
                UpdatePINPasswordBeforeWrite(writePBA);
                UpdateWiFiPasswordBeforeWrite(writePBA);
                UpdateExternalDataModemPasswordBeforeWrite(writePBA);
            }

            if (hostedDepotOperation == true)
            {
                UpdateMacAddressBeforeWrite(writePBA);
            }

            // Set-up the header structure used by the necessary Client App code to part the file.
            Pritatro.Common.Communication.CommonFile.CodeplugCommFileHeader header =
                new Pritatro.Common.Communication.CommonFile.CodeplugCommFileHeader();

            header.HeaderVer = CommFileConstants.CommonFileVersion;

            // The header is marked as a delta whenever the radio is differential-capable, even
            // when the full codeplug is being sent.
            header.FullDelta = (DifferentialWriteCapableRadio == true) ? Pritatro.Common.Communication.CommonFile.FullDeltaCodeplug.DELTA_CODEPLUG : Pritatro.Common.Communication.CommonFile.FullDeltaCodeplug.FULL_CODEPLUG;

            header.Level = Pritatro.Common.Communication.CommonFile.InfoLevel.ALL;

            //1_2_1.cmp file will be serialized and sent to radio here.
            byte[] codeplugCmpFile = new Pritatro.Common.Communication.CommonFile.PartitionCommonFile(true).Serialize(header, writePBA);

            using (System.IO.MemoryStream memStream = new System.IO.MemoryStream())
            {
                memStream.Write(codeplugCmpFile, 0, codeplugCmpFile.Length);

                // Perform the write operation.
                IOController.FileWrite(0, "1_2_1.cmp", memStream, this.ProgressIndicator, false);
            }

            if (this.ProgressIndicator != null)
            {
                this.ProgressIndicator.UpdateProgress(1, ProgressStatus.WriteRunning);
            }
        }

        /// <summary>
        /// Perform a write to the radio device.
        /// This method should only write the differential codeplug data partition on dedicated factory partition.
        /// </summary>
        /// <remarks>
        /// This is intended to be used primarily in R56 reload emergency and in authoring/packaging situations.
        /// </remarks>
        /// <param name="writePBA">PbaObject containing the data to be written.</param>
        protected void WriteRadioDifferentialCodeplug(PbaObject writePBA, bool forceWrite)
        {
            if (this.ProgressIndicator != null)
            {
                this.ProgressIndicator.UpdateProgress(0, ProgressStatus.WriteStarted);
            }

            // Force Write operation will write all the data partitions without CRC check.
            if (forceWrite == false)
            {
                // In this variant the password updates also depend only on forceWrite; there is no
                // hosted depot case.
                writePBA.CodeplugData.DataPartitions.RemoveAll((DataPartition x) => (x.PartitionID == (ushort)XcmpFlashPartition.FpScratchRam1));

                UpdatePINPasswordBeforeWrite(writePBA);
                UpdateWiFiPasswordBeforeWrite(writePBA);
                UpdateExternalDataModemPasswordBeforeWrite(writePBA);
            }

            // Set-up the header structure used by the necessary Client App code to part the file.
            Pritatro.Common.Communication.CommonFile.CodeplugCommFileHeader header =
                new Pritatro.Common.Communication.CommonFile.CodeplugCommFileHeader();

            header.HeaderVer = CommFileConstants.CommonFileVersion;

            // The header is always marked as a delta here, whatever the radio's capability.
            header.FullDelta = Pritatro.Common.Communication.CommonFile.FullDeltaCodeplug.DELTA_CODEPLUG;

            header.Level = Pritatro.Common.Communication.CommonFile.InfoLevel.ALL;

            //1_2_1.cmp file will be serialized and sent to radio here.
            byte[] codeplugCmpFile = new Pritatro.Common.Communication.CommonFile.PartitionCommonFile(true).Serialize(header, writePBA);

            using (System.IO.MemoryStream memStream = new System.IO.MemoryStream())
            {
                memStream.Write(codeplugCmpFile, 0, codeplugCmpFile.Length);

                // Perform the write operation.
                IOController.FileWrite(0, "1_2_1.cmp", memStream, this.ProgressIndicator, false);
            }

            if (this.ProgressIndicator != null)
            {
                this.ProgressIndicator.UpdateProgress(1, ProgressStatus.WriteRunning);
            }
        }
    }
}
