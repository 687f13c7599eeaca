/*
 * Copies files between the radio's file system and local disk, and writes update images to the
 * radio. ReadImage sizes every requested radio file, reads each one whole, and writes it to the
 * local FilePath of its image. UpdateDevice checks that each local image file exists and records
 * its size. It then hands each file to WriteUpdateFileXml, which reads it twice: once to count
 * Payload elements and once to send each payload to the radio as a file, NAND or FTL write.
 * IOController and ProgressIndicator come from the base class, and BootOperations carries the RAM
 * downloader and boot-mode reset calls.
 */
namespace Pritatro.Common.Communication.SequenceManager
{
    using System;
    using System.IO;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Xml;
    using CommonUtil;
    using Communication.IshHandler;
    using Communication.Pba;
    using Pritatro.Common.EncryptDecryptStreamHelper;

    /// <summary>
    /// This class contains the srecord sequence for PCR file system.
    /// </summary>
    public class PcrFileSystemDeviceUpdateBootSequencer : PcrCpsSequenceManager, IFlashSequenceManager, IUpdatesDeviceForFlash
    {
        /// <summary>
        /// Holds the max data payload
        /// </summary>
        protected int m_maxDataPayload;

        /// <summary>
        /// For PCR file system boot operations
        /// </summary>
        protected PcrFileSystemBootOperations BootOperations;

        /// <summary>
        /// RAM downloader file
        /// </summary>
        private string ramdownloaderFile;

        /// <summary>
        /// Initializes a new instance of the PcrFileSystemDeviceUpdateBootSequencer class
        /// </summary>
        /// <param name="rcmpWrapper">Rcmp Wrapper instance</param>
        /// <param name="maxDataPayload">RCMP Max Data Payload</param>
        /// <param name="ioController">Radio Command instance</param>
        /// <param name="ishHandler">ISH Handler instance to get strings</param>
        public PcrFileSystemDeviceUpdateBootSequencer(IMessageExecutor rcmpWrapper, int maxDataPayload, IRadioCommand ioController, IIshHandler ishHandler)
            : base(rcmpWrapper, maxDataPayload, ioController, ishHandler)
        {
            // Only rcmpWrapper is checked here; ioController and ishHandler go to the base
            // constructor without a null check in this class.
            GeneralError.GeneralErrorHelper.CheckIfParameterIsNull(rcmpWrapper, GeneralError.GeneralErrorCode.GEN_ERR_ARGUMENTS_NULL);
            // A zero or negative payload size is rejected, although the value kept afterwards does
            // not come from this argument.
            if (maxDataPayload <= 0)
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.GEN_ERR_INTERNAL_DATA_NULL);
            }

            // At present a Maximum DataPayload is engrained for all sequences.
            m_maxDataPayload = 9568256;

            // BootOperations gets the fixed value held in m_maxDataPayload, not the maxDataPayload
            // argument.
            BootOperations = new PcrFileSystemBootOperations(rcmpWrapper, m_maxDataPayload);
        }

        /// <summary>
        /// Close the session of the radio.
        /// </summary>
        /// <param name="sessionId">Session Id</param>
        /// <param name="operation">Radio operation</param>
        public override void CloseSession(ushort sessionId, CommonUtil.RadioOperation operation, bool pendingDeploy)
        {
            // With a deploy pending, the radio is left running without a reset; sessionId and
            // operation play no part in the decision.
            if (!pendingDeploy)
            {
                this.IOController.ResetRadio();
            }
        }

        /// <summary>
        /// Hook that UpdateDevice calls after its null checks and before it looks at any local
        /// file; the base body is empty.
        /// </summary>
        public virtual void PreWriteImages()
        {
            // Subclass can override if any operation is required to perform. 
        }

        /// <summary>
        /// Every call ends in a GEN_ERR_MEMORY_OPERATION exception, so no caller can rely on this
        /// returning.
        /// </summary>
        public void ValidateUpdate()
        {
            throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.GEN_ERR_MEMORY_OPERATION);
        }

        /// <summary>
        /// Reads the image from handset.
        /// </summary>
        /// <param name="updateData">The updateData.</param>
        /// <returns>UpdateDeviceData Instance</returns>
        public UpdateDeviceData ReadImage(UpdateDeviceData updateData)
        {
            // A null argument is rejected before progress is reported or the radio is touched.
            if (updateData == null)
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.GEN_ERR_INTERNAL_DATA_NULL);
            }

            var memoryImages = updateData.MemoryImages;
            // Kept as a double so that the division by readDataSize below yields a fraction and
            // not an integer quotient.
            var bytesNumberToBeRead = 0D;
            long readDataSize = 0L;
            // Pairs each image object with the FileItem used to reach its radio file, so the
            // second pass can write content to the matching local path.
            var result = new System.Collections.Generic.Dictionary<PcrFileSystemMemoryImage, FileItem>();
            if (this.ProgressIndicator != null)
            {
                this.ProgressIndicator.UpdateProgress(0, ProgressStatus.PCRReadingImage);
            }

            // First pass only asks the radio for sizes, so the total is known before any content
            // is read.
            foreach (PcrFileSystemMemoryImage memoryImage in memoryImages)
            {
                // Directory entries are neither sized, read nor written locally.
                if (memoryImage.IsDirectory)
                {
                    continue;
                }

                // Every non-directory image must have a nonzero partition, the Sw file type and a
                // radio path. One bad entry aborts the call before any file content has been read.
                if (memoryImage.PartitionId == 0 || memoryImage.FileType != RadioImage.UpdateFileType.Sw || string.IsNullOrEmpty(memoryImage.RadioPathName))
                {
                    throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.GEN_ERR_INTERNAL_DATA_NULL);
                }

                // Only the partition and radio path matter for the size query and the read; size
                // and content start empty.
                var fileItemTemp = new FileItem((ushort)memoryImage.PartitionId, memoryImage.RadioPathName, 0, null, null, null);
                // The size reported by the radio is stored on the caller's image object, so
                // updateData carries it after the call.
                memoryImage.FileSize = this.GetFileSize(fileItemTemp);
                // If the same image object appears twice in the list, Add throws before any
                // content is read.
                result.Add(memoryImage, fileItemTemp);
                // Running total of radio sizes; for example, files of 100 and 300 bytes give 400.
                readDataSize = readDataSize + memoryImage.FileSize;
            }

            // Second pass pulls each file's entire content into memory before writing it to disk.
            foreach (var item in result)
            {
                byte[] fileContent;
                var memoryImage = item.Key;
                var fileItem = item.Value;
                // ReadFileSystem returns a new FileItem, so the item stored in the dictionary
                // keeps no content.
                fileItem = this.ReadFileSystem(fileItem);
                fileContent = fileItem.FileContent;
                // Adds the length of the stream actually read, which may differ from the size
                // reported in the first pass.
                bytesNumberToBeRead += fileItem.FileSize;

                //// Update the progress indicator if it is specified
                if (this.ProgressIndicator != null)
                {
                    //// bytes_number_to_be_read_Division
                    var progress = bytesNumberToBeRead / readDataSize;
                    this.ProgressIndicator.UpdateProgress(0, ProgressStatus.PCRReadingImage);
                }

                try
                {
                    // OpenOrCreate keeps an existing file, so SetLength(0) is needed first;
                    // without it, bytes of a longer old file would remain after the new content.
                    using (FileStream fs = new FileStream(memoryImage.FilePath, FileMode.OpenOrCreate, FileAccess.Write))
                    {
                        fs.SetLength(0);   //// clear original data first.
                        fs.Write(fileContent, 0, fileContent.Length);  //// new content
                    }

                    // After writing, an allow rule for the world SID is added to the file's
                    // existing ACL: read data, read attributes and extended attributes, read
                    // permissions and delete.
                    var fileSecurity = File.GetAccessControl(memoryImage.FilePath);
                    var identifier = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                    fileSecurity.AddAccessRule(new FileSystemAccessRule(identifier, FileSystemRights.ReadData | FileSystemRights.ReadExtendedAttributes | FileSystemRights.ReadAttributes | FileSystemRights.Delete | FileSystemRights.ReadPermissions, AccessControlType.Allow));
                    File.SetAccessControl(memoryImage.FilePath, fileSecurity);
                }
                catch
                {                   
                    // Any failure while writing or changing the ACL, such as a missing folder or
                    // denied access, surfaces only as COMM_NO_ACCESS_WRITE_FILE. The original
                    // exception is not attached.
                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.COMM_NO_ACCESS_WRITE_FILE);
                }
            }

            // Returns the same instance it was given: each image now holds its radio size, and its
            // content is on disk at FilePath.
            return updateData;
        }

        /// <summary>
        /// Logs ramdownloader
        /// </summary>
        /// <param name="filepath">File path to ramdownloader file</param>
        /// <returns>Returns weather download was successful</returns>
        public bool WriteRamdownloader(string filepath)
        {
            // A null or empty path is rejected before anything is sent to the radio.
            if (string.IsNullOrEmpty(filepath))
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.GEN_ERR_INTERNAL_DATA_NULL);
            }

            // The path is stored in the field before the call, so it stays set even if
            // WriteRamDownloader throws.
            this.ramdownloaderFile = filepath;
            this.BootOperations.WriteRamDownloader(this.ramdownloaderFile, null);
            // True is returned whenever WriteRamDownloader returns; failures can only come back as
            // exceptions.
            return true;
        }

        /// <summary>
        /// Reset Radio to Boot mode
        /// </summary>
        public void ResetRadioBoot()
        {
            // Delegates wholly to BootOperations, which was built in the constructor with the same
            // executor.
            this.BootOperations.ResetRadioBoot();
        }

        /// <summary>
        /// Hook that UpdateDevice calls after every image has been written and before the radio is
        /// reset; the base body is empty.
        /// </summary>
        public virtual void AfterWriteImages()
        {
            // Subclass can override if any operation is required to perform.
        }

        /// <summary>
        /// Update Device
        /// </summary>
        /// <param name="pbaObject">PBA File object</param>
        /// <param name="sessionId">Session ID</param>
        /// <param name="hostedDepotOperation">Hosted depot operation</param>
        public void UpdateDevice(PbaObject pbaObject, ushort sessionId, bool hostedDepotOperation)
        {
            // The try/finally makes the forced garbage collection run on both success and failure.
            try
            {
                // A null PBA object fails with the same internal-data error as missing update
                // data.
                if (pbaObject == null)
                {
                    throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.GEN_ERR_INTERNAL_DATA_NULL);
                }

                var updateData = pbaObject.UpdateData;
                // Missing update data or an empty image list is rejected before PreWriteImages
                // runs.
                if (updateData == null || updateData.MemoryImages.Count == 0 || updateData.MemoryImages == null)
                {
                    throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.GEN_ERR_INTERNAL_DATA_NULL);
                }

                // Runs before the local files are checked, so the hook has already run if a file
                // later turns out to be missing.
                this.PreWriteImages();

                if (this.ProgressIndicator != null)
                {
                    this.ProgressIndicator.UpdateProgress(0, ProgressStatus.PCRWriting);
                }

                // Count the data size to handle the progress indicator
                var memoryImages = updateData.MemoryImages;
                // Total local byte count, used to give each file its share of the progress bar.
                long writtenDataSize = 0;
                // Every image in the list is treated as a local file to be sent, unlike ReadImage,
                // which skips directories.
                foreach (PcrFileSystemMemoryImage memoryImage in memoryImages)
                {
                    if (System.IO.File.Exists(memoryImage.FilePath))
                    {
                        var fileInfo = new System.IO.FileInfo(memoryImage.FilePath);
                        // Overwrites FileSize with the local length; the write loop below uses
                        // that value to compute each file's share.
                        memoryImage.FileSize = fileInfo.Length;
                        writtenDataSize = writtenDataSize + fileInfo.Length;
                    }
                    else
                    {
                        // One missing file stops the update before anything has been written to
                        // the radio.
                        throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.COMM_FILE_DOES_NOT_EXIST);
                    }
                }

                foreach (PcrFileSystemMemoryImage memoryImage in memoryImages)
                {
                    // Share of the whole update taken by this file; for example, files of 300 and
                    // 700 bytes give 0.3 and 0.7. If every file is empty, 0/0 gives NaN.
                    var proportion = (double)memoryImage.FileSize / writtenDataSize;
                    // Each file's writes report through an indicator built from the shared
                    // ProgressIndicator and this file's share.
                    IProgressIndicator progress = new IteratedProgressIndicator(this.ProgressIndicator, proportion);
                    // Each file is parsed and fully written before the next one starts, in list
                    // order.
                    this.WriteUpdateFileXml(memoryImage.FilePath, progress);
                }

                // The hook runs before the reset, while the radio still holds the session used for
                // the writes.
                this.AfterWriteImages();
                // The radio is reset only after every file has been written and AfterWriteImages
                // has returned; a failure earlier skips the reset.
                this.IOController.ResetRadio();

                if (this.ProgressIndicator != null)
                {
                    // Full progress is reported only after the reset call returns.
                    this.ProgressIndicator.UpdateProgress(1, ProgressStatus.PCRWriting);
                }
            }
            finally
            {
                // Forces collection of the large payload and content buffers, then waits for
                // finalizers, whether the update succeeded or threw.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Pre-Update Device
        /// </summary>
        /// <param name="pbaObject">PBA File object</param>
        /// <param name="sessionID">Session Id</param>
        /// <param name="hostedDepotOperation">Hosted depot operation</param>
        public void PreUpdateDevice(PbaObject pbaObject, ushort sessionID, bool hostedDepotOperation)
        {
            // Every call ends in a GEN_ERR_MEMORY_OPERATION exception, so no caller can rely on
            // this returning.
            throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.GEN_ERR_MEMORY_OPERATION);
        }

        /// <summary>
        /// Read file system and returns the File item instance
        /// </summary>
        /// <param name="file">file item</param>
        /// <returns>Returns file item instance with content</returns>
        private FileItem ReadFileSystem(FileItem file)
        {
            // Builds a fresh item so the caller's FileItem is left unchanged.
            FileItem fileItem1 = new FileItem(file.PartionID, file.FilePath, 0, null, null, null);
            // The whole radio file arrives as one memory stream; its length becomes the item's
            // size.
            using (System.IO.MemoryStream memoryStream = this.IOController.FileRead(file.PartionID, file.FilePath, null))
            {
                fileItem1.FileContent = memoryStream.ToArray();
                fileItem1.FileSize = memoryStream.Length;
            }

            return fileItem1;
        }

        /// <summary>
        /// Write the updateFile.xml to file system
        /// </summary>
        /// <param name="fileName">XML file path</param>
        /// <param name="progressIndicator">Progress Indicator</param>
        private void WriteUpdateFileXml(string fileName, IProgressIndicator progressIndicator)
        {
            // Reads the update file twice: the first pass counts payloads so that the second can
            // give each one an equal slice of this file's progress.
            try
            {
                //// Write data to interface
                var count = this.GetXmlNodeCount(fileName);
                this.WriteDataToRadio(fileName, progressIndicator, count);
            }
            catch (OutOfMemoryException)
            {
                // Only running out of memory is turned into COMM_SREC_FILE_SYSTEM_ERR; any other
                // exception passes out unchanged.
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.COMM_SREC_FILE_SYSTEM_ERR);
            }
        }

        /// <summary>
        /// Writes data to radio in terms of FS, FTL and NAND by parsing XML
        /// </summary>
        /// <param name="fileName">file path to update file</param>
        /// <param name="progressIndicator">progress indicator.</param>
        /// <param name="nodes">XML node count</param>
        private void WriteDataToRadio(string fileName, IProgressIndicator progressIndicator, int nodes)
        {
            // At most one flag is true, set by the Type of the latest Partition element. A Payload
            // that comes before any Partition is ignored, and an unknown Type keeps the previous
            // mode.
            bool isFtl = false;
            bool isFs = false;
            bool isNand = false;

            // Equal progress share per payload; for example, 4 payloads give 0.25 each.
            var progressScale = 1d / nodes;

            // The update file is opened through EnDecryptStreamHelper, in the same way as in
            // GetXmlNodeCount, so both passes see the same XML.
            using (var streamReader = EnDecryptStreamHelper.Instance.CreateCryptoFlStream(fileName, FileAccess.Read))
            {
                using (var reader = new XmlTextReader(streamReader))
                {
                    while (reader.Read())
                    {
                        // Name matches start and end tags alike. An end tag has no attributes, so
                        // MoveToFirstAttribute fails and the mode is left as it was.
                        if (reader.Name == PcrFileSystemUpdateFile.PARTITION)
                        {
                            //// Partition
                            if (reader.MoveToFirstAttribute())
                            {
                                // MoveToAttribute finds Type by name, so Type need not be the
                                // first attribute.
                                if (reader.MoveToAttribute(PcrFileSystemUpdateFile.TYPE))
                                {
                                    if (reader.HasValue)
                                    {
                                        if (reader.Value == PcrFileSystemUpdateFile.FILESYSTEM)
                                        {
                                            //// FileSystem 
                                            isFs = true;
                                            isFtl = false;
                                            isNand = false;
                                        }
                                        else if (reader.Value == PcrFileSystemUpdateFile.RAWNAND)
                                        {
                                            //// NAND 
                                            isFs = false;
                                            isFtl = false;
                                            isNand = true;
                                        }
                                        else if (reader.Value == PcrFileSystemUpdateFile.FTL)
                                        {
                                            //// FTL 
                                            isFs = false;
                                            isFtl = true;
                                            isNand = false;
                                        }
                                    }
                                }
                            }
                        }
                        else if (reader.Name == "Payload" & isNand)
                        {
                            if (reader.MoveToFirstAttribute())
                            {
                                // Any attribute that is missing or empty leaves its default of
                                // zero or an empty string.
                                uint radioUid = 0;
                                uint startId = 0;
                                uint endId = 0;
                                uint optionFlags = 0;
                                var md5Check = string.Empty;
                                byte[] data = null;
                                string md5CheckFound = string.Empty;
                                if (reader.MoveToAttribute(PcrFileSystemUpdateFile.ID))
                                {
                                    if (reader.HasValue)
                                    {
                                        // Parsed as hex, and Convert.ToUInt32 with base 16 accepts
                                        // a leading 0x; for example, "0x0012" gives 18. Text that
                                        // is not hex throws.
                                        radioUid = Convert.ToUInt32(reader.Value, 16);
                                    }
                                }

                                if (reader.MoveToAttribute(PcrFileSystemUpdateFile.PARTITION_STARTID))
                                {
                                    if (reader.HasValue)
                                    {
                                        startId = Convert.ToUInt32(reader.Value, 16);
                                    }
                                }

                                if (reader.MoveToAttribute(PcrFileSystemUpdateFile.PARTITION_ENDID))
                                {
                                    if (reader.HasValue)
                                    {
                                        endId = Convert.ToUInt32(reader.Value, 16);
                                    }
                                }

                                if (reader.MoveToAttribute(PcrFileSystemUpdateFile.OPTIONFLAGS))
                                {
                                    if (reader.HasValue)
                                    {
                                        optionFlags = Convert.ToUInt32(reader.Value, 16);
                                    }
                                }

                                if (reader.MoveToAttribute(PcrFileSystemUpdateFile.MD5CHECKSUM))
                                {
                                    if (reader.HasValue)
                                    {
                                        md5Check = reader.Value;
                                    }
                                }

                                // Moves back from the attributes to the element so that its hex
                                // content can be read.
                                if (reader.MoveToElement())
                                {
                                    data = this.GetData(fileName, reader);
                                    md5CheckFound = PcrFileSystemUpdateFile.GetMd5(data);
                                }

                                // The checksum comparison ignores case. A missing MD5 attribute
                                // leaves an empty string, which fails the check. Payloads already
                                // sent from this file stay on the radio.
                                if (!string.Equals(md5Check.ToUpperInvariant(), md5CheckFound.ToUpperInvariant(), StringComparison.Ordinal))
                                {
                                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.COMM_FTL_UPDATE_ERR);
                                }

                                // The NAND range from start to end ID is deleted before the write;
                                // radioUid is cast to ushort, which keeps only its low 16 bits.
                                this.IOController.NandDelete(
                                    (ushort)radioUid,
                                    optionFlags,
                                    startId,
                                    endId,
                                    new IteratedProgressIndicator(progressIndicator, progressScale));

                                // The payload bytes reach NandWrite through a memory stream that
                                // is disposed after the call.
                                using (MemoryStream nandDataStream = new MemoryStream(data))
                                {
                                    this.IOController.NandWrite(
                                        (ushort)radioUid,
                                        nandDataStream,
                                        optionFlags,
                                        startId,
                                        endId,
                                        new IteratedProgressIndicator(progressIndicator, progressScale));
                                }
                            }
                        }
                        else if (reader.Name == "Payload" & isFtl)
                        {
                            if (reader.MoveToFirstAttribute())
                            {
                                uint radioUid = 0;
                                uint startId = 0;
                                uint endId = 0;
                                uint optionFlags = 0;
                                var md5Check = string.Empty;
                                byte[] data = null;
                                string md5CheckFound = string.Empty;
                                if (reader.MoveToAttribute(PcrFileSystemUpdateFile.ID))
                                {
                                    if (reader.HasValue)
                                    {
                                        radioUid = Convert.ToUInt32(reader.Value, 16);
                                    }
                                }

                                if (reader.MoveToAttribute(PcrFileSystemUpdateFile.PARTITION_STARTID))
                                {
                                    if (reader.HasValue)
                                    {
                                        startId = Convert.ToUInt32(reader.Value, 16);
                                    }
                                }

                                if (reader.MoveToAttribute(PcrFileSystemUpdateFile.PARTITION_ENDID))
                                {
                                    if (reader.HasValue)
                                    {
                                        endId = Convert.ToUInt32(reader.Value, 16);
                                    }
                                }

                                if (reader.MoveToAttribute(PcrFileSystemUpdateFile.OPTIONFLAGS))
                                {
                                    if (reader.HasValue)
                                    {
                                        optionFlags = Convert.ToUInt32(reader.Value, 16);
                                    }
                                }

                                if (reader.MoveToAttribute(PcrFileSystemUpdateFile.MD5CHECKSUM))
                                {
                                    if (reader.HasValue)
                                    {
                                        md5Check = reader.Value;
                                    }
                                }

                                if (reader.MoveToElement())
                                {
                                    data = this.GetData(fileName, reader);
                                    md5CheckFound = PcrFileSystemUpdateFile.GetMd5(data);
                                }

                                if (!string.Equals(md5Check.ToUpperInvariant(), md5CheckFound.ToUpperInvariant(), StringComparison.Ordinal))
                                {
                                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.COMM_FTL_UPDATE_ERR);
                                }

                                // Unlike the NAND path, FTL data is written without a delete call
                                // first.
                                using (MemoryStream ftlDataStream = new MemoryStream(data))
                                {
                                    this.IOController.FtlWrite(
                                        (ushort)radioUid,
                                        ftlDataStream,
                                        optionFlags,
                                        startId,
                                        endId,
                                        new IteratedProgressIndicator(progressIndicator, progressScale));
                                }
                            }
                        }
                        else if (reader.Name == "Payload" & isFs)
                        {
                            // The FileSystem branch also checks HasAttributes before it reads any
                            // attribute.
                            if (reader.HasAttributes)
                            {
                                if (reader.MoveToFirstAttribute())
                                {
                                    uint radioUid = 0;
                                    var path = string.Empty;
                                    var md5Check = string.Empty;
                                    byte[] data = null;
                                    string md5CheckFound = string.Empty;
                                    if (reader.MoveToAttribute(PcrFileSystemUpdateFile.ID))
                                    {
                                        if (reader.HasValue)
                                        {
                                            radioUid = Convert.ToUInt32(reader.Value, 16);
                                        }
                                    }

                                    // Path names the target file on the radio; without it, the
                                    // calls below get an empty path.
                                    if (reader.MoveToAttribute(PcrFileSystemUpdateFile.PATH))
                                    {
                                        if (reader.HasValue)
                                        {
                                            path = reader.Value;
                                        }
                                    }

                                    if (reader.MoveToAttribute(PcrFileSystemUpdateFile.OPTIONFLAGS))
                                    {
                                        if (reader.HasValue)
                                        {
                                            Convert.ToUInt32(reader.Value, 16);
                                        }
                                    }

                                    if (reader.MoveToAttribute(PcrFileSystemUpdateFile.MD5CHECKSUM))
                                    {
                                        if (reader.HasValue)
                                        {
                                            md5Check = reader.Value;
                                        }
                                    }

                                    if (reader.MoveToElement())
                                    {
                                        data = this.GetData(fileName, reader);
                                        md5CheckFound = PcrFileSystemUpdateFile.GetMd5(data);
                                    }

                                    if (!string.Equals(md5Check.ToUpperInvariant(), md5CheckFound.ToUpperInvariant(), StringComparison.Ordinal))
                                    {
                                        throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.COMM_FTL_UPDATE_ERR);
                                    }

                                    using (MemoryStream radioDataStream = new MemoryStream(data))
                                    {
                                        // Delete, then create, then write: the radio file is
                                        // replaced rather than appended to.
                                        this.IOController.FileDelete((ushort)radioUid, path);
                                        this.IOController.FileCreate((ushort)radioUid, path);
                                        this.IOController.FileWrite((ushort)radioUid, path, radioDataStream, new IteratedProgressIndicator(progressIndicator, progressScale), false);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// To get the xmlnodecount
        /// </summary>
        /// <param name="fileName">XML file path</param>
        /// <returns>returns the xml node count</returns>
        private int GetXmlNodeCount(string fileName)
        {
            // Tracks partition mode in the same way as WriteDataToRadio, so the count matches the
            // payloads that the write pass handles.
            bool isFtl = false;
            bool isFs = false;
            bool isNand = false;
            int count = 0;

            using (var streamReader = EnDecryptStreamHelper.Instance.CreateCryptoFlStream(fileName, FileAccess.Read))
            {
                using (var reader = new XmlTextReader(streamReader))
                {
                    while (reader.Read())
                    {
                        if (reader.Name == PcrFileSystemUpdateFile.PARTITION)
                        {
                            // Partition
                            if (reader.MoveToFirstAttribute())
                            {
                                if (reader.MoveToAttribute(PcrFileSystemUpdateFile.TYPE))
                                {
                                    if (reader.HasValue)
                                    {
                                        if (reader.Value == PcrFileSystemUpdateFile.FILESYSTEM)
                                        {
                                            // FileSystem 
                                            isFs = true;
                                            isFtl = false;
                                            isNand = false;
                                        }
                                        else if (reader.Value == PcrFileSystemUpdateFile.RAWNAND)
                                        {
                                            // NAND 
                                            isFs = false;
                                            isFtl = false;
                                            isNand = true;
                                        }
                                        else if (reader.Value == PcrFileSystemUpdateFile.FTL)
                                        {
                                            // FTL 
                                            isFs = false;
                                            isFtl = true;
                                            isNand = false;
                                        }
                                    }
                                }
                            }
                        }
                        else if (reader.Name == "Payload" && isNand)
                        {
                            // Counts each Payload with attributes under a recognised partition.
                            // Skip then moves past the element, so its hex content is not parsed
                            // in this pass.
                            if (reader.MoveToFirstAttribute())
                            {
                                count++;
                                reader.Skip();
                            }
                        }
                        else if (reader.Name == "Payload" && isFtl)
                        {
                            if (reader.MoveToFirstAttribute())
                            {
                                count++;
                                reader.Skip();
                            }
                        }
                        else if (reader.Name == "Payload" && isFs)
                        {
                            if (reader.MoveToFirstAttribute())
                            {
                                count++;
                                reader.Skip();
                            }
                        }
                    }
                }
            }

            // Becomes the divisor for progressScale in WriteDataToRadio.
            return count;
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <param name="fileName">File path to read</param>
        /// <param name="reader">XML file reader object</param>
        /// <returns>Byte data for the given file item</returns>
        private byte[] GetData(string fileName, XmlTextReader reader)
        {
            // Two hex characters make one byte, so half the update file's length is an upper bound
            // for any single payload. For example, a 10,000-byte file gives a 5,000-byte buffer.
            var inputData = new byte[new FileInfo(fileName).Length / 2];
            var count = 0;
            int bin = 0;
            do
            {
                // Decodes one byte at a time until ReadBinHex returns 0 at the end of the
                // element's content.
                bin = reader.ReadBinHex(inputData, count, 1);
                if (bin == 1)
                {
                    count++;
                }
            }
            while (bin == 1);
            //// NOTE: count is the number of items, while data is the array containing the items
            byte[] data = new byte[count];
            // Trims the buffer to the decoded length so the MD5 and the radio write cover only
            // real data.
            Array.Copy(inputData, 0, data, 0, count);
            return data;
        }

        /// <summary>
        /// To find File size
        /// </summary>
        /// <param name="file">file item</param>
        /// <returns>Returns file size</returns>
        private long GetFileSize(FileItem file)
        {
            // Size comes from the radio, not from a local file.
            return this.IOController.GetFileOrDirSize(file.PartionID, file.FilePath);
        }
    }
}
