/*
 * Reads files and directories from a radio's file system into local update files, and writes
 * update files back to the radio. ReadImage first asks the radio for every item's size so progress
 * can be a fraction of the total, then reads each item and saves it to the image's local FilePath,
 * turning directories into XML. UpdateDevice checks the battery and validation, enters program
 * mode and brings the device to foreground. It then passes each update file to WriteUpdateFileXml,
 * which counts Payload elements in one pass and, in a second pass, checks each payload's MD5
 * before a NAND, FTL or file write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Xml;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.IshHandler;
using Pritatro.Common.Communication.Pba;
using GeneralError;
using CommonCommunicationError;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.EncryptDecryptStreamHelper;

namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// Adds flash-update operations to the base sequence manager; ValidateUpdate,
    /// WriteRamdownloader and PreUpdateDevice always throw NotSupport.
    /// </summary>
    public class PcrDeviceUpdateFileSequencer : PcrCpsSequenceManager, IFlashSequenceManager, IUpdatesDeviceForFlash
    {
        /// <summary>
        /// The base constructor runs first with the same arguments; the body then rejects a null
        /// executor and a payload size of zero or less.
        /// </summary>
        public PcrDeviceUpdateFileSequencer(IMessageExecutor rcmpWrapper, int maxDataPayload, IRadioCommand ioController, IIshHandler ishHandler)
            : base(rcmpWrapper, maxDataPayload, ioController, ishHandler)
        {
            GeneralErrorHelper.CheckIfParameterIsNull(rcmpWrapper, GeneralErrorCode.CodePlugAPI_InvalidNullParameter);
            if (maxDataPayload <= 0)
            {
                throw new GeneralException(GeneralErrorCode.CodePlugAPI_InvalidParameter);
            }
        }

        /// <summary>
        /// Program mode is left with argument 1 only for an immediate close outside batch mode;
        /// when a deploy is pending or the BatchMode flag is set, nothing is sent. The session id
        /// is not used.
        /// </summary>
        public override void CloseSession(ushort sessionId, RadioOperation operation,
                                          bool pendingDeploy)
        {
            // This case is illegal for the PCR500/650 platform
            if (!pendingDeploy && ((operation & RadioOperation.BatchMode) != RadioOperation.BatchMode))
            {
                IOController.EnterProgramMode(1, null);
            }
        }

        #region IUpdatesDeviceForFlash Members
        /// <summary>
        /// The functionality of this method is to validate update operation.
        /// </summary>
        /// <exception cref="GeneralException">NotSupport</exception>
        public void ValidateUpdate()
        {
            throw new GeneralException(GeneralErrorCode.NotSupport);
        }

        /// <summary>
        /// See IFlashSequenceManager.ReadImage
        /// </summary>
        public virtual UpdateDeviceData ReadImage(UpdateDeviceData updateData)
        {
            var memoryImages = updateData.MemoryImages;

            // currSize adds up the sizes the radio reports in the first pass, and totalSize adds
            // up the bytes actually read in the second pass; their ratio is the progress fraction.
            long currSize = 0;
            long totalSize = 0;

            // Keyed by image so the second pass can write each item to that image's FilePath;
            // listing the same image twice makes Dictionary.Add throw before any content is read.
            Dictionary<PcrFileSystemMemoryImage, FileItem> fileItemList = new Dictionary<PcrFileSystemMemoryImage, FileItem>();

            if (ProgressIndicator != null)
            {
                // Progress is reset to 0 before any radio traffic.
                ProgressIndicator.UpdateProgress(0, ProgressStatus.ReadImage);
            }


            //iterate through the file tags in the update file, validate the required tags,
            //construct a FileItem for each file and store it in a Dictionary
            foreach (PcrFileSystemMemoryImage currFile in memoryImages)
            {
                // Every entry must be an FsFile with a nonzero partition and a non-empty radio
                // path; any entry that breaks this aborts the whole read before content is
                // fetched.
                if ((int)currFile.PartitionId == 0x0 || currFile.FileType != RadioImage.UpdateFileType.FsFile ||
                   currFile.RadioPathName == string.Empty || currFile.RadioPathName == null)
                {
                    throw new GeneralException(GeneralErrorCode.CodePlugAPI_InvalidParameter);
                }
                // Create a FileItem
                FileItem item = new FileItem((ushort)currFile.PartitionId, currFile.RadioPathName, 0, null, null, null);
                // The size comes from the radio up front and is stored on the image, so the total
                // is known before any content is read.
                currFile.FileSize = GetFileOrDirSize(item);
                fileItemList.Add(currFile, item);
                currSize += currFile.FileSize;
            }

            // iterate through the FileItem list
            foreach (KeyValuePair<PcrFileSystemMemoryImage, FileItem> entry in fileItemList)
            {
                byte[] fileContent;

                PcrFileSystemMemoryImage currFile = entry.Key;
                FileItem item = entry.Value;

                if (currFile.IsDirectory)
                {
                    // For a directory, each listed file is read and its content and size are
                    // copied onto the listed item, which then goes into the XML built below.
                    List<FileItem> filesList = ReadFilesListInDir(item);

                    foreach (FileItem dirFileItem in filesList)
                    {
                        FileItem tempItem = ReadFile(dirFileItem);
                        dirFileItem.FileContent = tempItem.FileContent;
                        dirFileItem.FileSize = tempItem.FileSize;
                        totalSize += dirFileItem.FileSize;

                        if (ProgressIndicator != null)
                        {
                            // Example: items of 300 and 700 bytes report 0.3 after the first file
                            // and 1.0 after the second.
                            double percent = (double)totalSize / currSize;
                            ProgressIndicator.UpdateProgress(percent, ProgressStatus.ReadImage);
                        }
                    }

                    // The directory is saved as one UTF-8 XML document rather than as raw file
                    // bytes.
                    XmlDocument xmlDocument = PcrFileSystemUpdateFile.CreateUpdateFileXml(currFile, filesList);
                    fileContent = Encoding.UTF8.GetBytes(xmlDocument.OuterXml);

                }

                else
                {
                    // A single file is saved exactly as read, without any XML wrapping.
                    FileItem tempItem = ReadFile(item);
                    fileContent = tempItem.FileContent;
                    totalSize += tempItem.FileSize;

                    double percent = (double)totalSize / currSize;
                    if (ProgressIndicator != null)
                    {
                        ProgressIndicator.UpdateProgress(percent, ProgressStatus.ReadImage);
                    }
                }


                // Write the content in the corresponding file in updateData.Filepath
                try
                {
                    // OpenOrCreate does not truncate, so SetLength(0) drops leftover bytes when
                    // the new content is shorter than an existing file.
                    using (FileStream stream = new FileStream(currFile.FilePath, FileMode.OpenOrCreate, FileAccess.Write))
                    {
                        stream.SetLength(0);
                        stream.Write(fileContent, 0, fileContent.Length);
                    }
                    FileSecurity fileSecurity = File.GetAccessControl(currFile.FilePath);
                    // Gives the world SID read, attribute, permission-read and delete rights on
                    // the saved file.
                    SecurityIdentifier identifier = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                    fileSecurity.AddAccessRule(new FileSystemAccessRule(identifier, FileSystemRights.ReadData | FileSystemRights.ReadExtendedAttributes | FileSystemRights.ReadAttributes | FileSystemRights.Delete | FileSystemRights.ReadPermissions, AccessControlType.Allow));
                    File.SetAccessControl(currFile.FilePath, fileSecurity);
                }
                catch
                {
                    // Any failure while writing or setting permissions, not only a missing file,
                    // is reported as ApplicationSourceFileNotFound, and the original exception is
                    // dropped.
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.ApplicationSourceFileNotFound);
                }
            }
            // Returns the same object it was given; its images now carry the sizes reported by the
            // radio.
            return updateData;
        }


        ///  <summary>
        /// Defines the method that a plug-in must implement to write the ram downloader command line parameters into EDACS files
        ///  </summary>
        ///  <param name="filepath">
        ///  Path of the file to write the ram downloader command line parameters into
        /// </param>
        /// <exception cref="GeneralException">NotSupport</exception>
        public bool WriteRamdownloader(string filepath)
        {
            throw new GeneralException(GeneralErrorCode.NotSupport);
        }


        /// <summary>
        /// Defines the method that a plug-in must implement to perform update preparation on a device
        /// </summary>
        /// <param name="pbaObject">
        /// PCR file-system-specific implementation of PbaObject
        /// </param>
        /// <param name="sessionID">
        /// A PCR 5XX-specific parameter.
        /// </param>
        /// <exception cref="GeneralException">This method is not currently supported for PCR file sequence manager</exception>
        public void PreUpdateDevice(PbaObject pbaObject, ushort sessionID, bool hostedDepotOperation)
        {
            throw new GeneralException(GeneralErrorCode.NotSupport);
        }

        /// <summary>
        /// Passes the current programming status on to the radio.
        /// </summary>
        /// <param name="status">
        /// A 8-bit value which defines the current programming status
        /// </param>
        /// <param name="sessionID">
        /// A PCR 5XX-specific parameter.
        /// </param>
        public override bool UpdateProgrammingStatus(ProgrammingStatus status, ushort sessionID)
        {
            return IOController.UpdateProgrammingStatus(status, sessionID);
        }
        #endregion

        #region IControlsDevice Members
        public virtual void UpdateDevice(PbaObject pbaObject, ushort sessionId, bool hostedDepotOperation)
        {
            // The battery is checked first, so a low battery fails before validation or program
            // mode.
            if (DeviceInfoFetcher.GetDeviceInfo<bool>(DeviceInfoField.IsLowBattery))
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.LowBatteryError);
            }
            try
            {
                UpdateDeviceData updateData = null;
                // Pre-update images take precedence when there is at least one; otherwise
                // UpdateData is used, and the check below rejects it if it is null or empty.
                if (pbaObject.PreUpdateData.MemoryImages != null && pbaObject.PreUpdateData.MemoryImages.Count > 0)
                {
                    updateData = pbaObject.PreUpdateData;
                }
                else
                {
                    updateData = pbaObject.UpdateData;
                }

                //validated against infokey before getting into program mode
                WriteValidation(pbaObject);
                // Validation has already run at this point, so an empty image list fails after
                // validation but before program mode is entered.
                if (updateData == null || updateData.MemoryImages == null || updateData.MemoryImages.Count == 0)
                {
                    throw new GeneralException(GeneralErrorCode.CodePlugAPI_InvalidParameter);
                }

                // Program mode is entered with 0 here and left with 1 after the writes; an
                // exception in between skips that exit call, because the finally block only runs
                // garbage collection.
                IOController.EnterProgramMode(0, null);
                //This is work only for PCR650E pacthcable mulitcpu system. The power state always is BackGround state before mchange is done and the foreground loads the RamDownLoader.exe
                //While writing any flash image, the power state must be foreground. The action 'GoingForeground' will do a WarmReset and set boot complete and foreground.
                IOController.RadioUpdateControl(UpdateControlAction.GoingForground, -1);

                if (ProgressIndicator != null)
                {
                    ProgressIndicator.UpdateProgress(0, ProgressStatus.WriteImage);
                }

                List<RadioImage> imageFileList = updateData.MemoryImages;
                // Sum of the local file lengths, used to weight each file's share of the progress.
                long totalSize1 = 0;

                // update the size ans the total size, calculated here
                foreach (PcrFileSystemMemoryImage mImage in imageFileList)
                {
                    // Every file is checked for existence before any image is written, so a
                    // missing file aborts without writing any image.
                    if (File.Exists(mImage.FilePath))
                    {
                        FileInfo tinfo = new FileInfo(mImage.FilePath);
                        mImage.FileSize = tinfo.Length;
                        totalSize1 += tinfo.Length;
                    }
                    else
                    {
                        throw new CommonCommunicationException(CommonCommunicationErrorCode.UpdateFileNotFound);
                    }
                }

                foreach (PcrFileSystemMemoryImage mImage in imageFileList)
                {
                    // Example: files of 1 MB and 3 MB get weights 0.25 and 0.75, and each weight
                    // is passed with the shared indicator to that file's write.
                    double currentImageWeight = (double)mImage.FileSize / (double)totalSize1;

                    this.WriteUpdateFileXml(mImage.FilePath, new IteratedProgressIndicator(ProgressIndicator, currentImageWeight));
                }


                // Runs after every image is written and before program mode is left; subclasses
                // can override this completion step.
                this.AfterWriteImages();

                IOController.EnterProgramMode(1, null);

                if (ProgressIndicator != null)
                {
                    ProgressIndicator.UpdateProgress(1, ProgressStatus.WriteImage);
                }
            }
            finally
            {
                // Forces a full collection whether the update succeeds or throws, so the payload
                // buffers allocated during the writes are reclaimed.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }
        #endregion

        protected virtual void AfterWriteImages()
        {
            // The ImageWriteComplete call gets 75000 for model numbers starting with H06 and -1
            // otherwise; a null model number takes the -1 path.
            int timeoutAddMs = DeviceInfoFetcher.ModelNumber?.StartsWith("H06") == true ? 75000 : -1;
            this.IOController.RadioUpdateControl(UpdateControlAction.ImageWriteComplete, timeoutAddMs);
        }


        private void WriteUpdateFileXml(string fileName, IProgressIndicator progressIndicator)
        {
            // Runs once per update file, before the file is parsed.
            this.UpdateMaxDataTransferSize();

            try
            {
                // Need to pre-parse to see how many nodes there are!
                int iNodeCount = this.GetXmlNodeCount(fileName);
                // The count sets each payload's share of this file's progress, so it needs a full
                // pass before any write starts.
                this.WriteDataToRadio(fileName, progressIndicator, iNodeCount);
            }
            catch (OutOfMemoryException)
            {
                // Only OutOfMemoryException is translated; other errors propagate unchanged.
                throw new CommonCommunicationException(CommonCommunicationErrorCode.LargeImageWriteMemoryException);
            }
        }

        /// <summary>
        /// Streams the decrypted XML once. The three flags hold the Type of the most recent
        /// Partition element and choose the write used for each Payload that follows.
        /// </summary>
        private void WriteDataToRadio(string fileName, IProgressIndicator progressIndicator, int nodes)
        {
            bool ftlType = false;
            bool fileSystemType = false;
            bool nandType = false;


            // Each payload gets an equal share whatever its size, e.g. 4 payloads get 0.25 each;
            // with zero payloads this is infinity, but no write then uses it.
            double percentTile = 1D / nodes;

            using (Stream stream = EnDecryptStreamHelper.Instance.CreateCryptoFlStream(fileName, FileAccess.Read))
            {
                using (XmlTextReader reader = new XmlTextReader(stream))
                {
                    // A null resolver stops the reader from fetching external resources such as
                    // DTDs.
                    reader.XmlResolver = null;
                    while (reader.Read())
                    {
                        // Read also stops on end tags, so a closing Partition tag matches too; it
                        // has no attributes, so the flags stay as they are.
                        if (reader.Name == "Partition")
                        {
                            if (reader.MoveToFirstAttribute() && reader.MoveToAttribute("Type") && reader.HasValue)
                            {
                                // An unrecognized Type leaves the previous flags in place, so
                                // later payloads use the last recognized partition type.
                                switch (reader.Value)
                                {
                                    case "FileSystem":
                                        fileSystemType = true;
                                        ftlType = false;
                                        nandType = false;
                                        break;
                                    case "RawNAND":
                                        fileSystemType = false;
                                        ftlType = false;
                                        nandType = true;
                                        break;
                                    case "FTL":
                                        fileSystemType = false;
                                        ftlType = true;
                                        nandType = false;
                                        break;
                                }
                            }
                        }

                        else if ((reader.Name == "Payload") && (nandType))
                        {
                            // A Payload node with no attributes, such as its end tag, is ignored.
                            if (reader.MoveToFirstAttribute())
                            {
                                UInt32 partitionId = 0;

                                UInt32 startId = 0;
                                UInt32 endId = 0;
                                UInt32 optionFlags = 0;
                                string MD5Sum = string.Empty;
                                byte[] md5Bytes = null;
                                string checksum = string.Empty;


                                if (reader.MoveToAttribute("ID") && reader.HasValue)
                                {
                                    // Numeric attributes are parsed as hexadecimal; a missing
                                    // attribute leaves 0, and a malformed value throws
                                    // FormatException.
                                    partitionId = Convert.ToUInt32(reader.Value, 16);
                                }

                                if (reader.MoveToAttribute("Start_ID") && reader.HasValue)
                                {
                                    startId = Convert.ToUInt32(reader.Value, 16);
                                }

                                if (reader.MoveToAttribute("End_ID") && reader.HasValue)
                                {
                                    endId = Convert.ToUInt32(reader.Value, 16);
                                }

                                if (reader.MoveToAttribute("OptionFlags") && reader.HasValue)
                                {
                                    optionFlags = Convert.ToUInt32(reader.Value, 16);
                                }

                                if (reader.MoveToAttribute("MD5_CheckSUM") && reader.HasValue)
                                {
                                    MD5Sum = reader.Value;
                                }

                                // Moves back from the attributes to the element so that ReadBinHex
                                // reads its text content.
                                if (reader.MoveToElement())
                                {
                                    md5Bytes = this.GetData(fileName, reader);

                                    checksum = PcrFileSystemUpdateFile.GetMd5(md5Bytes);
                                }

                                // Both sides are upper-cased, so the hex case in the file does not
                                // matter; all three partition types use the same error code.
                                if (!string.Equals(MD5Sum.ToUpperInvariant(), checksum.ToUpperInvariant(), StringComparison.Ordinal))
                                {
                                    throw new CommonCommunicationException(CommonCommunicationErrorCode.UpdateFileMD5CheckFailureRawFirmware);
                                }

                                using (MemoryStream md5Stream = new MemoryStream(md5Bytes))
                                {
                                    // The whole decoded payload is held in memory and written with
                                    // its option flags and its start and end IDs.
                                    this.IOController.NandWrite((ushort)partitionId, md5Stream, optionFlags, startId, endId, new IteratedProgressIndicator(progressIndicator, percentTile));
                                }

                            }
                        }

                        else if ((reader.Name == "Payload") && (ftlType))
                        {
                            if (reader.MoveToFirstAttribute())
                            {
                                UInt32 partitionId = 0;

                                UInt32 startId = 0;
                                UInt32 endId = 0;
                                UInt32 optionFlags = 0;
                                string MD5Sum = string.Empty;
                                byte[] md5Bytes = null;
                                string checksum = string.Empty;


                                if (reader.MoveToAttribute("ID") && reader.HasValue)
                                {
                                    partitionId = Convert.ToUInt32(reader.Value, 16);
                                }

                                if (reader.MoveToAttribute("Start_ID") && reader.HasValue)
                                {
                                    startId = Convert.ToUInt32(reader.Value, 16);
                                }

                                if (reader.MoveToAttribute("End_ID") && reader.HasValue)
                                {
                                    endId = Convert.ToUInt32(reader.Value, 16);
                                }

                                if (reader.MoveToAttribute("OptionFlags") && reader.HasValue)
                                {
                                    optionFlags = Convert.ToUInt32(reader.Value, 16);
                                }

                                if (reader.MoveToAttribute("MD5_CheckSUM") && reader.HasValue)
                                {
                                    MD5Sum = reader.Value;
                                }

                                if (reader.MoveToElement())
                                {
                                    md5Bytes = this.GetData(fileName, reader);

                                    checksum = PcrFileSystemUpdateFile.GetMd5(md5Bytes);
                                }

                                if (!string.Equals(MD5Sum.ToUpperInvariant(), checksum.ToUpperInvariant(), StringComparison.Ordinal))
                                {
                                    throw new CommonCommunicationException(CommonCommunicationErrorCode.UpdateFileMD5CheckFailureRawFirmware);
                                }

                                using (MemoryStream md5Stream = new MemoryStream(md5Bytes))
                                {
                                    this.IOController.FtlWrite((ushort)partitionId, md5Stream, optionFlags, startId, endId, new IteratedProgressIndicator(progressIndicator, percentTile));
                                }

                            }
                        }

                        else if ((reader.Name == "Payload") && (fileSystemType))
                        {
                            if (reader.MoveToFirstAttribute())
                            {
                                UInt32 partitionId = 0;

                                string filePath = string.Empty;
                                string MD5Sum = string.Empty;
                                byte[] md5Bytes = null;
                                string checksum = string.Empty;

                                if (reader.MoveToAttribute("ID") && reader.HasValue)
                                {
                                    partitionId = Convert.ToUInt32(reader.Value, 16);
                                }

                                if (reader.MoveToAttribute("Path") && reader.HasValue)
                                {
                                    filePath = reader.Value;
                                }

                                if (reader.MoveToAttribute("OptionFlags") && reader.HasValue)
                                {
                                    Convert.ToUInt32(reader.Value, 16);
                                }

                                if (reader.MoveToAttribute("MD5_CheckSUM") && reader.HasValue)
                                {
                                    MD5Sum = reader.Value;
                                }

                                if (reader.MoveToElement())
                                {
                                    md5Bytes = this.GetData(fileName, reader);

                                    checksum = PcrFileSystemUpdateFile.GetMd5(md5Bytes);

                                }

                                if (!string.Equals(MD5Sum.ToUpperInvariant(), checksum.ToUpperInvariant(), StringComparison.Ordinal))
                                {
                                    throw new CommonCommunicationException(CommonCommunicationErrorCode.UpdateFileMD5CheckFailureRawFirmware);
                                }

                                using (MemoryStream md5Stream = new MemoryStream(md5Bytes))
                                {
                                    this.IOController.FileWrite((ushort)partitionId, filePath, md5Stream, new IteratedProgressIndicator(progressIndicator, percentTile), false);
                                }
                            }
                        }
                    } // end while
                }// end reader
            }
        }

        /// <summary>
        /// Uses the same Partition-type tracking as WriteDataToRadio, so both passes count the same
        /// Payload elements; a Payload before any recognized Partition is not counted.
        /// </summary>
        private int GetXmlNodeCount(string fileName)
        {
            bool ftlType = false;
            bool fileSystemType = false;
            bool nandType = false;

            int noOfnode = 0;


            using (Stream stream = EnDecryptStreamHelper.Instance.CreateCryptoFlStream(fileName, FileAccess.Read))
            {
                using (XmlTextReader reader = new XmlTextReader(stream))
                {
                    reader.XmlResolver = null;
                    while (reader.Read())
                    {
                        if (reader.Name == "Partition")
                        {
                            if (reader.MoveToFirstAttribute() && reader.MoveToAttribute("Type") && reader.HasValue)
                            {
                                switch (reader.Value)
                                {
                                    case "FileSystem":
                                        fileSystemType = true;
                                        ftlType = false;
                                        nandType = false;
                                        break;
                                    case "RawNAND":
                                        fileSystemType = false;
                                        ftlType = false;
                                        nandType = true;
                                        break;
                                    case "FTL":
                                        fileSystemType = false;
                                        ftlType = true;
                                        nandType = false;
                                        break;
                                }
                            }
                        }

                        else if ((reader.Name == "Payload") && nandType)
                        {
                            if (reader.MoveToFirstAttribute())
                            {
                                noOfnode++;
                                // Skip from an attribute moves past the whole Payload element, so
                                // its content is never decoded.
                                reader.Skip();
                            }
                        }
                        else if ((reader.Name == "Payload") && ftlType)
                        {
                            if (reader.MoveToFirstAttribute())
                            {
                                noOfnode++;
                                reader.Skip();
                            }
                        }
                        else if ((reader.Name == "Payload") && fileSystemType)
                        {
                            if (reader.MoveToFirstAttribute())
                            {
                                noOfnode++;
                                reader.Skip();
                            }
                        }
                    }
                }
            }
            return noOfnode;
        }

        private byte[] GetData(string fileName, System.Xml.XmlTextReader reader)
        {
            //A loose calculation is made using file size. Due to white spaces in XML formatting the byte array size will be lesser than this calculation.
            //so the array will be trimmed by Array.Copy to consume only reader.ReadBinHex() bytes.
            byte[] tempContent = new byte[new FileInfo(fileName).Length / 2];

            int bytesRead = 0;
            int binHexResult = 0;

            do
            {
                // Decodes one byte per call and stops when ReadBinHex returns 0 at the end of the
                // content.
                binHexResult = reader.ReadBinHex(tempContent, bytesRead, 1);

                if (binHexResult == 1)
                {
                    bytesRead++;
                }
            } while (binHexResult == 1);

            // Keeps only the decoded bytes; an empty payload gives an empty array.
            byte[] content = new byte[bytesRead];

            Array.Copy(tempContent, 0, content, 0, bytesRead);

            return content;
        }
    }


}
