using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pritatro.Common.CustomException;
using Pritatro.Common.Communication.CommonFile;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.Rcmp;
using System.IO;
using System.Text;
using System.Globalization;
using System.Threading;

namespace Pritatro.Common.Communication.IshHandler
{
    /// <summary>
    /// This class provides all the possible IO operation towards Radio via SNS Channel
    /// It serves as an engineering IO class for Tuner and PBA ISH data transfer
    /// Upper layer can use this class directly
    /// Refactoring: It is a new layer over Rcmp which provides useful IO functions.
    /// </summary>
    public class IOController : IRadioCommand
    {
        /// <summary>
        /// All radio I/O goes through this executor. Each message carries its own reply result
        /// after SendAndReceiveMessage returns.
        /// </summary>
        private readonly IMessageExecutor m_RcmpWrapper;
        /// <summary>
        /// Fixed limit used for program-mode data and component-read lists. Packet transfers use
        /// MaxDataTransferSize instead.
        /// </summary>
        private readonly int m_MaxPacketSize;
        private const int RADIO_STATUS_TIMEOUT = 20;
        private XcmpComponentSession sessionCommandReply;
        private bool retryDifferentialWriteNotSupported;
        private bool misMatchedRadioAndRMSessionId;

        #region File Operation

        /// <summary>
        /// Gets or sets if common File CRC is Big Endian
        /// </summary>
        public bool IsCommonFileCrcBigEndian { get; private set; }

        /// <summary>
        /// Gets or sets the maximum packet size.
        /// </summary>
        public int MaxDataTransferSize { get; set; }

        /// <summary>
        /// File Read, The file could be any type of file.
        /// </summary>
        /// <param name="filePath">Full path of the file which to be read.</param>
        /// <param name="filePartition">partition ID</param>
        /// <returns>File content in byte array.</returns>
        public MemoryStream FileRead(ushort filePartition, string filePath, IProgressIndicator progressIndicator = null)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.NullParameter);
            }

            // uint.MaxValue is sent as the size because the size is not yet known. The real size
            // is taken from the reply and used to drive the read.
            uint fileSize = uint.MaxValue;
            XcmpFileAccess rcmpFileRead = new XcmpFileAccess(filePartition, (byte)XcmpFileAccess.TransferType.Read, 0, 0, fileSize,
                (ushort)(filePath.Length), filePath);
            m_RcmpWrapper.SendAndReceiveMessage(rcmpFileRead);

            if (rcmpFileRead.ReplyResult != RcmpReplyResult.Success)
            {
                if (progressIndicator != null)
                {
                    // On a failed open the whole progress share of 1 is added, so the indicator
                    // still completes before the exception is thrown.
                    progressIndicator.IncreaseProcess(1);
                }

                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.RadioRespondError);
            }

            fileSize = rcmpFileRead.FileSize;
            MemoryStream memoryStream = DoDataReadTransfer(fileSize, (byte)XcmpTransferData.DataType.File, progressIndicator);

            // A stream shorter than the size the radio announced is treated as a failed read.
            // Extra bytes are accepted.
            if (memoryStream == null || memoryStream.Length < (long)fileSize)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.ReadRadioFileError);
            }
            return memoryStream;
        }

        /// <summary>
        /// Write file to specified full name path.
        /// </summary>
        /// <param name="FileName">Full path of the file to be read.</param>
        /// <param name="File">The file stream which will be sent.</param>
        public void FileWrite(ushort FilePartition, string FileName, Stream File, IProgressIndicator progressIndicator = null, bool isFileCompressed = false)
        {
            if ((null == FileName) || ("" == FileName) || (null == File))
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.NullParameter);
            }

            ushort filePartition = FilePartition;
            byte typeCmd = (byte)XcmpFileAccess.TransferType.Write;
            uint commandOptionFlag = (uint)XcmpFileAccess.CreateWriteOptionFlag.FILE_ACCESS_CREATE_WRITE;
            string filePathName = FileName;
            ushort filePathSize = (ushort)filePathName.Length;
            uint fileSize = (uint)(File.Length);
            uint fileOffset = 0;

            // maybe a folder.
            if (0 == fileSize)
            {
                typeCmd = (byte)XcmpFileAccess.TransferType.CreateFile;
            }

            XcmpFileAccess rcmpFileWrite = new XcmpFileAccess(filePartition, typeCmd, commandOptionFlag, fileOffset,
                fileSize, filePathSize, filePathName);
            m_RcmpWrapper.SendAndReceiveMessage(rcmpFileWrite);

            double subProgressRate = 1D;

            if (progressIndicator != null)
            {
                // 1% of the progress is given to the access command. DoDataWriteTransfer receives
                // the remaining 0.99 to distribute.
                progressIndicator.IncreaseProcess(0.01D);
                subProgressRate -= 0.01D;
            }

            XcmpTransferData.DataType dataType = isFileCompressed ? XcmpTransferData.DataType.CompressedFile : XcmpTransferData.DataType.File;
            if (rcmpFileWrite.ReplyResult == RcmpReplyResult.Success)
            {
                // The transfer starts only after the radio has accepted the create/write request.
                // The data type tells the radio whether the payload is compressed.
                DoDataWriteTransfer(File, progressIndicator, fileSize, dataType, subProgressRate);
            }
            else
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.RadioRespondError);
            }
        }

        /// <summary>
        /// Create file.
        /// </summary>
        /// <param name="FilePartition"></param>
        /// <param name="FileName"></param>
        public void FileCreate(ushort FilePartition, string FileName)
        {
            if (string.IsNullOrEmpty(FileName))
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.NullParameter);
            }

            ushort filePartition = FilePartition;
            byte typeCmd = (byte)XcmpFileAccess.TransferType.CreateFile;
            uint commandOptionFlag = 0;
            string filePathName = FileName;
            ushort filePathSize = (ushort)filePathName.Length;
            uint fileSize = 0;
            uint fileOffset = 0;

            XcmpFileAccess rcmpFileWrite = new XcmpFileAccess(filePartition, typeCmd, commandOptionFlag, fileOffset,
                fileSize, filePathSize, filePathName);
            m_RcmpWrapper.SendAndReceiveMessage(rcmpFileWrite);

            if (rcmpFileWrite.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.RadioRespondError);
            }
        }

        /// <summary>
        /// Delete File.
        /// </summary>
        /// <param name="FilePartition"></param>
        /// <param name="FileName"></param>
        public void FileDelete(ushort FilePartition, string FileName)
        {
            if (string.IsNullOrEmpty(FileName))
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.NullParameter);
            }

            ushort filePartition = FilePartition;
            byte fileDeleteCmd = (byte)XcmpFileAccess.TransferType.Erase; //Delete File CMD
            uint fileOffset = 0;
            string filePathName = FileName;
            ushort filePathSize = (ushort)filePathName.Length;
            uint fileSize = 0;

            // The path is checked with GET_FILE_SYSTEM_INFO first. If that query fails, for
            // example because the file is absent, the method returns without error and sends no
            // delete.
            XcmpFileAccess rcmpFileDeleteUsingGetFileSystemInfo = new XcmpFileAccess(filePartition, (byte)XcmpFileAccess.TransferType.ReadFileLength,
             fileOffset, 0, 0, filePathSize, filePathName);
            m_RcmpWrapper.SendAndReceiveMessage(rcmpFileDeleteUsingGetFileSystemInfo);
            if (rcmpFileDeleteUsingGetFileSystemInfo.ReplyResult == RcmpReplyResult.Success)
            {
                XcmpFileAccess rcmpFileDeleteusingDeletFile = new XcmpFileAccess(filePartition, fileDeleteCmd, fileOffset,
                    fileSize, 0, filePathSize, filePathName);
                m_RcmpWrapper.SendAndReceiveMessage(rcmpFileDeleteusingDeletFile);

                if (rcmpFileDeleteusingDeletFile.ReplyResult != RcmpReplyResult.Success)
                {
                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.RadioRespondError);
                }
            }
        }
        #endregion

        #region Ftl Operation For Compatible Radio Ish File CRC Check
        /// <summary>
        /// Write data to the specified partitionID.
        /// </summary>
        public void FtlWrite(ushort Partition_ID, MemoryStream Data, uint OptionFlag,
            uint Start_ID, uint End_ID, IProgressIndicator progressIndicator = null)
        {
            if (null == Data)
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.NullParameter);
            }

            // The FTL write is opened first, and the data follows in packets of type Ftl once the
            // radio accepts it. The Start_ID and End_ID range is passed through as given.
            XcmpFtlAccess ftlOp = new XcmpFtlAccess((byte)XcmpFtlAccess.TransferType.Write, Partition_ID, OptionFlag,
                Start_ID, End_ID);
            m_RcmpWrapper.SendAndReceiveMessage(ftlOp);
            double subProgressRate = 1D;
            if (progressIndicator != null)
            {
                progressIndicator.IncreaseProcess(0.01D);
                subProgressRate -= 0.01D;
            }
            if (ftlOp.ReplyResult == RcmpReplyResult.Success)
            {
                DoDataWriteTransfer(Data, progressIndicator, (uint)Data.Length, XcmpTransferData.DataType.Ftl, subProgressRate);
            }
            else
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.RadioRespondError);
            }
        }
        #endregion

        #region Nand Operation, for PCR4K MOSL
        /// <summary>
        /// Write data to the specified partitionID.
        /// </summary>
        public void NandWrite(ushort Partition_ID, MemoryStream Data, uint OptionFlag,
            uint Start_ID, uint End_ID, IProgressIndicator progressIndicator = null)
        {
            if (null == Data)
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.NullParameter);
            }

            // Same sequence as FtlWrite, but for a NAND partition with data type Nand.
            XcmpNandAccess nandOp = new XcmpNandAccess((byte)XcmpNandAccess.TransferType.Write, Partition_ID, OptionFlag,
                Start_ID, End_ID);
            m_RcmpWrapper.SendAndReceiveMessage(nandOp);
            double subProgressRate = 1D;
            if (progressIndicator != null)
            {
                progressIndicator.IncreaseProcess(0.01D);
                subProgressRate -= 0.01D;
            }
            if (nandOp.ReplyResult == RcmpReplyResult.Success)
            {
                DoDataWriteTransfer(Data, progressIndicator, (uint)Data.Length, XcmpTransferData.DataType.Nand, subProgressRate);
            }
            else
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.RadioRespondError);
            }
        }

        /// <summary>
        /// Delete data from the specified partitionID.
        /// </summary>
        public void NandDelete(ushort Partition_ID, uint OptionFlag, uint Start_ID, uint End_ID, IProgressIndicator progressIndicator = null)
        {
            XcmpNandAccess nandOp = new XcmpNandAccess((byte)XcmpNandAccess.TransferType.Erase, Partition_ID, OptionFlag,
                Start_ID, End_ID);
            m_RcmpWrapper.SendAndReceiveMessage(nandOp);

            // No data transfer follows the delete. The 1% increment is the only progress this
            // method adds to the indicator.
            double subProgressRate = 1D;
            if (progressIndicator != null)
            {
                progressIndicator.IncreaseProcess(0.01D);
                subProgressRate -= 0.01D;
            }

            if (nandOp.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.RadioRespondError);
            }
        }
        #endregion

        /// <summary>
        /// Do Data write transfer.
        /// </summary>
        /// <param name="DataToWrite">For codeplug item transfer case, data is the XCMP message bundle.
        /// For other transfer cases, data is the file content stream.</param>
        /// <param name="progressIndicator"></param>
        /// <param name="transferType"> This parameter was added for differentiate file, codeplug, FTL transfer.</param>
        /// <param name="subProgressRate"></param>
        private void DoDataWriteTransfer(Stream DataToWrite, IProgressIndicator progressIndicator,
            uint transferSize, XcmpTransferData.DataType transferType, double subProgressRate)
        {
            // Writes the stream in packets of at most MaxDataTransferSize minus the request
            // header. Each packet carries a running packet index, not a byte offset. The stream is
            // always read from position 0, whatever its position was on entry. A transferSize of 0
            // sends nothing.
            byte dataTransferType = (byte)transferType;
            // Adjust the max data transfer size to the maximum supported packet size.
            ushort dataTransferSize = (ushort)(MaxDataTransferSize - XcmpTransferData.RequestHeaderLength);

            byte[] dataTransferBuffer = new byte[transferSize >= dataTransferSize ? dataTransferSize : transferSize];
            uint writeTotalSize = transferSize;
            // This is a packet counter that starts at 0 and goes up by one per packet the radio
            // accepts. It is a ushort, so it can count up to 65535 packets.
            ushort writeOffsetIndex = 0;

            //set the index to 0 for file write, files are defined by the Radio_Update_Support.pdf
            // as offsets between 0 and 0xFFFFFFFF but in the implementation we are using the increments by one
            //if set to transferSize then file transfer will fail as only one or two bytes are sent to actual radio
            //Same for codeplug transfer as well
            DataToWrite.Position = 0L;

            try
            {
                while (writeTotalSize > 0)
                {
                    uint sendDataBytesCount = writeTotalSize > dataTransferSize ? dataTransferSize : writeTotalSize;
                    // The buffer is reallocated only when the packet size changes, which happens
                    // for a shorter final packet. For example, with transferSize 1000 and a packet
                    // size of 400, the packets are 400, 400 and 200, and the buffer is reallocated
                    // once, for the last one.
                    if (dataTransferBuffer.Length != sendDataBytesCount)
                    {
                        dataTransferBuffer = new byte[sendDataBytesCount];
                    }

                    DataToWrite.Read(dataTransferBuffer, 0, dataTransferBuffer.Length);

                    XcmpTransferData rcmpDataSend = new XcmpTransferData(writeOffsetIndex, dataTransferType,
                        (ushort)(dataTransferBuffer.Length), dataTransferBuffer);
                    m_RcmpWrapper.SendAndReceiveMessage(rcmpDataSend);

                    if (progressIndicator != null)
                    {
                        // Each packet adds its share of 99% of the caller's progress. The
                        // remaining 1% was already added by the caller after the access command.
                        double currentProgress = ((double)sendDataBytesCount / (double)transferSize) * 0.99D;
                        progressIndicator.IncreaseProcess(currentProgress);
                        subProgressRate -= currentProgress;
                    }

                    if (rcmpDataSend.ReplyResult == RcmpReplyResult.Success)
                    {
                        // The index and the remaining count advance only on Success. Any other
                        // reply ends the loop, either by returning or by throwing.
                        writeOffsetIndex++;
                        writeTotalSize -= (uint)dataTransferBuffer.Length;
                    }
                    else if (rcmpDataSend.ReplyResult == RcmpReplyResult.EndOfReadInformationFile)
                    {
                        // The radio can end the transfer early with EndOfReadInformationFile. The
                        // rest of the stream is then not sent, and no error is raised.
                        return;
                    }
                    else
                    {
                        throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.WriteInformationError);

                    }
                }
            }
            finally
            {
                if (progressIndicator != null)
                {
                    // Adds whatever part of the progress share was not used, including after an
                    // early return or an exception, so the indicator always receives the full
                    // share it was given.
                    progressIndicator.IncreaseProcess(subProgressRate);
                }
            }
        }

        /// <summary>
        /// Query file size.
        /// </summary>
        /// <param name="filePath">path consists of directory and file name, 
        ///     "/Codeplug/Codeplug.ser" or "/Codeplug/" is an acceptable parameter.
        /// </param>
        /// <returns>file size.</returns>
        public long GetFileOrDirSize(ushort PartitionID, string fileOrDirectoryPath)
        {
            if (string.IsNullOrEmpty(fileOrDirectoryPath))
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.NullParameter);
            }

            ushort partitionID = PartitionID;
            byte cmdType = (byte)XcmpFileAccess.TransferType.ReadFileLength;
            uint commandOptionFlag = 0;
            uint fileOffset = 0;
            uint fileSize = uint.MaxValue;
            string filePath = fileOrDirectoryPath;
            ushort filePathSize = (ushort)(filePath.Length);

            XcmpFileAccess FileSizeQuery = new XcmpFileAccess(partitionID, cmdType, commandOptionFlag,
                fileOffset, fileSize, filePathSize, filePath);
            m_RcmpWrapper.SendAndReceiveMessage(FileSizeQuery);
            if (FileSizeQuery.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.RadioRespondError);
            }
            else
            {
                // For a directory, the value is whatever size the radio reports for the directory
                // entry.
                return FileSizeQuery.FileSize;
            }
        }

        /// <summary>
        /// Get directory items in a directory.
        /// </summary>
        /// <param name="directoryPath">directory path</param>
        /// <returns>A <see cref="FileListItemStruct"/> represents the children of the specified directory path.</returns>
        public List<FileListItemStruct> ListDirectoryContents(ushort PartitionID, string directoryPath)
        {
            if (string.IsNullOrEmpty(directoryPath))
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.NullParameter);
            }
            byte cmdType = (byte)XcmpFileAccess.TransferType.ReadFileList;
            uint commandOptionFlag = 0;
            uint fileOffset = 0;
            const uint fileSize = uint.MaxValue;
            ushort filePathSize = (ushort)(directoryPath.Length);


            XcmpFileAccess readDirRequest = new XcmpFileAccess(PartitionID, cmdType, commandOptionFlag,
                fileOffset, fileSize, filePathSize, directoryPath);
            m_RcmpWrapper.SendAndReceiveMessage(readDirRequest);

            if (readDirRequest.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.RadioRespondError);
            }

            // No progress indicator is used, so DoDataReadTransfer adds no progress here. The
            // directory listing is read through the file transfer type.
            using (MemoryStream dataStream = DoDataReadTransfer(readDirRequest.FileSize, (byte)XcmpTransferData.DataType.File, null))
            {
                // A listing shorter than the announced size is rejected before parsing.
                if (dataStream.Length < (long)readDirRequest.FileSize)
                {
                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.ReadFileDataError);
                }

                return FileListItemStruct.ParseTransferData(dataStream.ToArray());
            }
        }

        public void DeleteFilesOrDirectory(ushort PartitionID, List<string> filePaths)
        {
            // All paths are validated before anything is sent, so one empty entry stops the whole
            // batch before any deletion is made.
            foreach (string path in filePaths)
            {
                if (string.IsNullOrEmpty(path))
                {
                    throw new System.ArgumentNullException();
                }
            }

            ushort partitionID = PartitionID;
            byte cmdType = (byte)XcmpFileAccess.TransferType.Erase;
            uint commandOptionFlag = 0;
            uint fileOffset = 0;
            // uint.MaxValue is sent as the size because the size of each target is unknown.
            uint fileSize = uint.MaxValue; // default file size to be used if not known (see PCR4000 or PCR4500 Software Management Guide).
            foreach (string aPath in filePaths)
            {
                ushort filePathSize = (ushort)aPath.Length;
                XcmpFileAccess customFileAccessRequest = new XcmpFileAccess(partitionID, cmdType,
                   commandOptionFlag, fileOffset, fileSize, filePathSize, aPath);

                // Stops at the first path that fails. Paths already processed stay deleted.
                int ret = DeleteFiles(customFileAccessRequest, aPath);
                if (ret != 0)
                {
                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.RadioRespondError);
                }
            }
        }

        /// <summary>
        /// Get the free space of the specified directory.
        /// </summary>
        /// <param name="directoryPath">the specified directory path.</param>
        /// <returns>the free space.</returns>
        public uint GetFreeSpace(ushort PartitionID, string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.NullParameter);
            }

            ushort partitionID = PartitionID;
            byte cmdType = (byte)XcmpFileAccess.TransferType.GetFreeSpace;
            uint commandOptionFlag = 0;
            uint fileOffset = 0;
            uint fileSize = uint.MaxValue;
            ushort filePathSize = (ushort)(filePath.Length);


            XcmpFileAccess freeSpaceInfoRequest = new XcmpFileAccess(partitionID, cmdType, commandOptionFlag,
                fileOffset, fileSize, filePathSize, filePath);
            m_RcmpWrapper.SendAndReceiveMessage(freeSpaceInfoRequest);

            if (freeSpaceInfoRequest.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.RadioRespondError);
            }
            // For GET_REMAINING_SPACE, the reply carries the free space in its FileSize field.
            return freeSpaceInfoRequest.FileSize;
        }

        #region Delete Operation
        /// <summary>
        /// Returns 0 when the last reply was Success and -1 otherwise. Paths without an extension
        /// (directories) and ordinary files each get one request.
        /// </summary>
        private int DeleteFiles(XcmpFileAccess FileDelete, string path)
        {
            if (false == Path.HasExtension(path))
            {
                m_RcmpWrapper.SendAndReceiveMessage(FileDelete);
            }
            else if (0 == string.Compare(Path.GetExtension(path), "*.*", StringComparison.OrdinalIgnoreCase))
            {
                // For a wildcard extension, the same request is sent repeatedly: FileSize - 1
                // times, counting down from the size carried in the request. The loop stops with
                // -1 at the first failed reply.
                for (uint i = FileDelete.FileSize; i > 1; i--)
                {
                    m_RcmpWrapper.SendAndReceiveMessage(FileDelete);

                    if (FileDelete.ReplyResult != RcmpReplyResult.Success)
                    {
                        return -1;
                    }
                }
            }
            else
            {
                m_RcmpWrapper.SendAndReceiveMessage(FileDelete);
            }

            if (FileDelete.ReplyResult != RcmpReplyResult.Success)
            {
                return -1;
            }
            return 0;
        }
        #endregion

        /// <summary>
        /// Do Data read transfer.
        /// </summary>
        /// <param name="fileSize">file size.</param>
        /// <param name="transferType">specify the command type for the transfer, either file transfer or FTL transfer</param>
        /// <param name="progressIndicator"></param>
        /// <returns>all the data read.</returns>
        private MemoryStream DoDataReadTransfer(uint fileSize, byte transferType, IProgressIndicator progressIndicator)
        {
            // Reads in packets of at most MaxDataTransferSize minus the reply header, with a
            // sequence number starting at 0. The loop ends when fileSize bytes have arrived or
            // when the radio replies EndOfReadInformationFile. A fileSize of 0 returns an empty
            // stream.
            byte[] dataRead = null;
            ushort dataTransferBytesCount = (ushort)(MaxDataTransferSize - XcmpTransferData.ReplyHeaderLength);
            uint readTotalBytesCount = fileSize;
            ushort readOffsetIndex = 0;
            ushort readBytesCount = 0;
            double subProgressRate = 1D;
            // Starts the sequence number from zero.
            ushort sequenceNumber = 0;

            try
            {
                using (MemoryStream streamDataTransfer = new MemoryStream())
                {
                    while (readTotalBytesCount > 0)
                    {
                        readBytesCount = readTotalBytesCount < dataTransferBytesCount ? (ushort)readTotalBytesCount : dataTransferBytesCount;

                        XcmpTransferData rcmpDataRead = new XcmpTransferData(sequenceNumber, transferType, readBytesCount, null);
                        m_RcmpWrapper.SendAndReceiveMessage(rcmpDataRead);

                        sequenceNumber++;

                        if (progressIndicator != null)
                        {
                            // Progress is based on the bytes actually returned, so a short reply
                            // adds less. The finally block adds the remainder.
                            double currentProgress = (double)rcmpDataRead.Length / fileSize;
                            progressIndicator.IncreaseProcess(currentProgress);
                            subProgressRate -= currentProgress;
                        }

                        if (rcmpDataRead.ReplyResult == RcmpReplyResult.Success
                            || rcmpDataRead.ReplyResult == RcmpReplyResult.EndOfReadInformationFile)
                        {
                            // Data is kept for both Success and EndOfReadInformationFile replies.
                            // The end-of-file reply can still carry the last bytes of the file.
                            streamDataTransfer.Write(rcmpDataRead.Data, 0, (int)rcmpDataRead.Length);

                            readTotalBytesCount -= rcmpDataRead.Length;
                            readOffsetIndex += rcmpDataRead.Length;
                            // readOffsetIndex is a ushort, and it is used only to stop the loop
                            // once the running total reaches fileSize. The authoritative counter
                            // is readTotalBytesCount.
                            if (readOffsetIndex >= fileSize)
                            {
                                readTotalBytesCount = 0;
                            }

                            if (rcmpDataRead.ReplyResult == RcmpReplyResult.EndOfReadInformationFile)
                            {
                                break;
                            }
                        }
                        else
                        {
                            throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.WriteInformationError);
                        }
                    }

                    // Copied out before the using block disposes the working stream. The caller
                    // receives a new stream over that copy, positioned at 0.
                    dataRead = streamDataTransfer.ToArray();
                }
            }
            finally
            {
                if (progressIndicator != null)
                {
                    progressIndicator.IncreaseProcess(subProgressRate);
                }
            }
            return new MemoryStream(dataRead);
        }

        /// <summary>
        /// Sends bundled query commands to the radio.
        /// </summary>
        /// <param name="rcmpMessages">A collection of Rcmp messages to bundle together and send to the radio.</param>
        public void BundleQueryInfo(ICollection<RcmpBaseMessage> rcmpMessages)
        {
            // All messages travel in one super-bundle request and one reply. The overall reply
            // result is not checked here; each message holds its own result.
            XcmpSuperBundle bundlesMsg = new XcmpSuperBundle(true);
            foreach (var msg in rcmpMessages)
            {
                bundlesMsg.AddRcmpMessage(msg);
            }
            m_RcmpWrapper.SendAndReceiveMessage(bundlesMsg);
        }

        /// <summary>
        /// This method is used for enter program mode.
        /// </summary>
        public void EnterProgramMode(byte entry, byte[] data = null)
        {
            RcmpIshProgramMode enterProgram = null;

            if (data == null)
            {
                enterProgram = new RcmpIshProgramMode(entry);
            }
            else
            {
                // Extra data longer than the maximum packet size is rejected before anything is
                // sent.
                if (data.Length > m_MaxPacketSize)
                {
                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.EnterProgramModePacketExceedsMaxSize);
                }

                enterProgram = new RcmpIshProgramMode(entry, data);
            }

            m_RcmpWrapper.SendAndReceiveMessage(enterProgram);
            if (enterProgram.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.EnterProgramModeRespondError);
            }
        }

        /// <summary>
        /// This method is used for update radio status.
        /// </summary>
        public bool UpdateProgrammingStatus(ProgrammingStatus status, ushort sessionID)
        {
            try
            {
                // The status is cast to ushort and then widened to uint for the request field.
                XcmpComponentSession rcmpComponentSession = new XcmpComponentSession((ushort)XcmpComponentSession.Actions.ProgrammingIndicator, sessionID, (uint)(ushort)status);

                m_RcmpWrapper.SendAndReceiveMessage(rcmpComponentSession);

                if (rcmpComponentSession.ReplyResult == RcmpReplyResult.Success)
                {
                    return true;
                }

                // This method never throws. Both a failed reply and an exception are logged and
                // reported as false.
                TraceLogger.Instance.WriteError(
                     "Update radio status failed, error: {0}", rcmpComponentSession.ReplyResult);
                return false;
            }
            catch (Exception ex)
            {
                TraceLogger.Instance.WriteError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// This method is used to reset radio.
        /// </summary>
        public void ResetRadio()
        {
            RcmpRadioReset reset = new RcmpRadioReset();
            m_RcmpWrapper.SendAndReceiveMessage(reset);
            if (reset.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.ResetRadioOperationRadioRespondFail);
            }
        }

        /// <summary>
        /// This method is used to exit program mode.
        /// </summary>
        public void ExitProgramMode(byte exit, byte[] data = null)
        {
            RcmpIshProgramMode begExit = null;

            if (data == null)
            {
                begExit = new RcmpIshProgramMode(exit);
            }
            else
            {
                // Uses the same size limit as EnterProgramMode.
                if (data.Length > m_MaxPacketSize)
                {
                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.EnterProgramModePacketExceedsMaxSize);
                }

                begExit = new RcmpIshProgramMode(exit, data);
            }

            m_RcmpWrapper.SendAndReceiveMessage(begExit);

            if (begExit.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.ExitProgramModeRespondError);
            }
        }

        /// <summary>
        /// This method is used to boot mode
        /// </summary>
        public void EnterBootMode()
        {
            XcmpEnterBootMode enterBootMode = new XcmpEnterBootMode();
            m_RcmpWrapper.SendAndReceiveMessage(enterBootMode);

            if (enterBootMode.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.EnterBootModeRespondError);
            }
        }

        /// <summary>
        /// Query the radio whether is low battery.
        /// </summary>
        /// <returns>whether the radio is low battery.</returns>
        public bool IsLowBattery()
        {
            int retryTimes = 0;
            bool isLowBattery = true;

            // Asks at most three times, two seconds apart. The method returns true only if all
            // three replies report low battery, and returns as soon as one reply does not.
            while (isLowBattery && retryTimes < 3)
            {
                byte[] battery = QueryRadioStatus(RadioStatusCondition.RadioLowBattery);
                // The reply must be exactly one byte. A value of 1 means low battery; any other
                // value means not low.
                if ((null == battery) || (1 != battery.Length))
                {
                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.QueryInformationFromRadioError);
                }
                // Every reply is checked the same way, so a malformed reply on a later try also
                // throws.
                isLowBattery = (1 == battery[0]);

                if (!isLowBattery)
                {
                    break;
                }

                ++retryTimes;
                Thread.Sleep(2000);
            }

            return isLowBattery;
        }

        /// <summary>
        /// Queries the current radio status.
        /// </summary>
        /// <param name="condition">The radio status to be queried.</param>
        /// <returns>A byte array containing the data requested.</returns>
        private byte[] QueryRadioStatus(RadioStatusCondition condition)
        {
            RcmpRadioStatus radioStatus = new RcmpRadioStatus(condition);
            m_RcmpWrapper.SendAndReceiveMessage(radioStatus);

            // UnrecognizedValue is reported as a separate "not supported" error so that callers
            // can tell it apart from a failed query.
            if (radioStatus.ReplyResult == RcmpReplyResult.Success)
            {
                return radioStatus.Status;
            }
            else if (radioStatus.ReplyResult == RcmpReplyResult.UnrecognizedValue)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.ReadNotSupportedInformationFromRadio);
            }
            else
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.QueryInformationFromRadioError);
            }
        }

        /// <summary>
        /// Queries the current radio status.
        /// </summary>
        /// <returns>A byte array containing the data requested.</returns>
        public byte QueryRadioUpdateStatus()
        {
            RcmpRadioStatus radioStatus = new RcmpRadioStatus(RadioStatusCondition.RadioUpdateStatus);
            m_RcmpWrapper.SendAndReceiveMessage(radioStatus);

            if (radioStatus.ReplyResult == RcmpReplyResult.Success)
            {
                if (radioStatus.Status == null || radioStatus.Status.Length != 1)
                {
                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.QueryInformationFromRadioError);
                }

                return radioStatus.Status[0];
            }
            else if (radioStatus.ReplyResult == RcmpReplyResult.UnrecognizedValue)
            {
                return 0;
            }
            else
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.QueryInformationFromRadioError);
            }
        }

        /// <summary>
        /// Query radio's serial number.
        /// </summary>
        /// <returns>a value representing the serial number.</returns>
        public byte[] QueryRadioSerialNumber()
        {
            RcmpReadWriteSerialNumber rcmpReadSerialNumber = new RcmpReadWriteSerialNumber(SerialNumberOperationType.ReadDeviceSerialNumber, (string)null);
            m_RcmpWrapper.SendAndReceiveMessage(rcmpReadSerialNumber);

            if (rcmpReadSerialNumber.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.ReadDeviceSerialNumberRadioRespondFail);
            }
            return rcmpReadSerialNumber.SerialRawBytes;
        }

        /// <summary>
        /// Query radio's serial number.
        /// </summary>
        /// <returns>a value representing the serial number.</returns>
        public byte[] QueryProductSerialNumber()
        {
            RcmpReadWriteSerialNumber rcmpReadSerialNumber = new RcmpReadWriteSerialNumber(SerialNumberOperationType.ReadProductionSerialNumber, (string)null);
            m_RcmpWrapper.SendAndReceiveMessage(rcmpReadSerialNumber);

            if (rcmpReadSerialNumber.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.ReadDeviceSerialNumberRadioRespondFail);
            }
            return rcmpReadSerialNumber.SerialRawBytes;
        }

        /// <summary>
        /// Query radio model number.
        /// </summary>
        /// <returns>the radio model number.</returns>
        public string QueryRadioModelNumber()
        {
            RcmpReadWriteModelNumber rcmpReadModelNumber = new RcmpReadWriteModelNumber((byte)ReadWriteOperationType.READ, (string)null);
            m_RcmpWrapper.SendAndReceiveMessage(rcmpReadModelNumber);

            if (rcmpReadModelNumber.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.ReadModelNumberRadioRespondFail);
            }

            return rcmpReadModelNumber.ModelNumber;
        }

        /// <summary>
        /// This method is used to query radio available memory
        /// </summary>
        public uint QueryRadioAvailableMemory()
        {
            XcmpCodeplugAttribute xcmpCodeplugTotalAllowableMemory = new XcmpCodeplugAttribute(
                CodeplugAttributeOperation.QueryCodeplugAttribute,
                CodeplugAttributeType.TotalAllowableMemory,
                null);
            m_RcmpWrapper.SendAndReceiveMessage(xcmpCodeplugTotalAllowableMemory);

            if (xcmpCodeplugTotalAllowableMemory.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.ReadTotalAllowableMemoryRadioRespondFail);
            }

            return xcmpCodeplugTotalAllowableMemory.TotalAllowableMemory;
        }

        /// <summary>
        /// This method is used to query radio region
        /// </summary>
        public byte QueryRadioRegion()
        {
            XcmpCodeplugAttribute xcmpCodeplugRegionalInformation = new XcmpCodeplugAttribute(
                CodeplugAttributeOperation.QueryCodeplugAttribute,
                CodeplugAttributeType.RegionalInformation,
                null);
            m_RcmpWrapper.SendAndReceiveMessage(xcmpCodeplugRegionalInformation);

            if (xcmpCodeplugRegionalInformation.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.ReadTotalAllowableMemoryRadioRespondFail);
            }

            return xcmpCodeplugRegionalInformation.RegionalInformation;
        }

        /// <summary>
        /// Queries radio's Tanapa number.
        /// </summary>
        /// <returns>radio's Tanapa number.</returns>
        public string QueryTanapaNumber()
        {
            RcmpTanapaNumber rcmpTanapaNumber = new RcmpTanapaNumber();
            m_RcmpWrapper.SendAndReceiveMessage(rcmpTanapaNumber);
            if (rcmpTanapaNumber.ReplyResult == RcmpReplyResult.Success)
            {
                return rcmpTanapaNumber.TanapaNumber;
            }
            else
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.ReadTanpaNumberFromRadioFail);
            }
        }

        /// <summary>
        /// This method is used  to read Bandit EEPROM by ISH
        /// </summary>
        /// <param name="partition"></param>
        /// <param name="type"></param>
        /// <param name="id"></param>
        /// <param name="length"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public byte[] QueryBanditEEPROMByIsh(byte partition, ushort type, ushort id, ushort length, ushort offset)
        {
            RcmpReadIshItem readish = new RcmpReadIshItem(partition, type, id, length, offset);
            m_RcmpWrapper.SendAndReceiveMessage(readish);
            if (readish.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.ReadBanditEEPROMByIshRadioRespondFail);
            }

            return readish.Data;
        }

        /// <summary>
        /// This method is used to query radio region by ISH
        /// </summary>
        /// <param name="partition"></param>
        /// <param name="type"></param>
        /// <param name="id"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public byte QueryRadioRegionByIsh(byte partition, ushort type, ushort id, ushort offset)
        {
            RcmpReadIshItem readish = new RcmpReadIshItem(partition, type, id, 1, offset);
            m_RcmpWrapper.SendAndReceiveMessage(readish);
            if (readish.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.ReadBanditEEPROMByIshRadioRespondFail);
            }

            // Only one byte is requested, so the first byte is the region value.
            return readish.Data[0];
        }

        /// <summary>
        /// This method is used to check if it's 32M platform.
        /// </summary>
        public bool Is32MPlatform()
        {
            var versionInfo = new RcmpVersionInformation(VersionInfoType.PlatformType);
            m_RcmpWrapper.SendAndReceiveMessage(versionInfo);

            if (versionInfo.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.QueryVersionFromRadioError);
            }

            return versionInfo.FlashSizeType == FlashSizeType.FlashSize32M;
        }

        /// <summary>
        /// This method is used to check if use not in single board
        /// </summary>
        public bool IsDualBoard()
        {
            RcmpDiscoverRemoteDevice msg = new RcmpDiscoverRemoteDevice();
            m_RcmpWrapper.SendAndReceiveMessage(msg);

            // A reply of RequestedModeInvalid means a single-board radio. Any other non-success
            // reply is an error.
            if (msg.ReplyResult == RcmpReplyResult.Success)
            {
                return true;
            }
            else if (msg.ReplyResult == RcmpReplyResult.RequestedModeInvalid)
            {
                return false;
            }
            else
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.CheckDualBoardHWFail);
            }
        }

        /// <summary>
        /// Queries the security capability of the radio during the talker alias operation.
        /// </summary>
        /// <returns>A byte array containing the security capability of the radio.</returns>
        public byte QuerySecurityCapability(ProductFamily family = ProductFamily.PCR)
        {
            byte securityCapability;

            // MTX radios report the capability through the secure-connect command. Other families
            // report it through the codeplug attribute. In both cases a failed reply yields 0
            // instead of an exception.
            if (ProductFamily.MTX == family)
            {
                XcmpSecureConnect mtxSecureConnectCmd = new XcmpSecureConnect(FuctionOperation.PerformSecureConnectFunctions);
                m_RcmpWrapper.SendAndReceiveMessage(mtxSecureConnectCmd);

                securityCapability = mtxSecureConnectCmd.ReplyResult == RcmpReplyResult.Success ? mtxSecureConnectCmd.SSLCertificateSupportedID : (byte)0;
            }
            else
            {
                XcmpCodeplugAttribute xcmpCodeplugSecurityCapability = new XcmpCodeplugAttribute(
                    CodeplugAttributeOperation.QueryCodeplugAttribute,
                    CodeplugAttributeType.SecurityCapability,
                   null);
                m_RcmpWrapper.SendAndReceiveMessage(xcmpCodeplugSecurityCapability);

                securityCapability = xcmpCodeplugSecurityCapability.ReplyResult == RcmpReplyResult.Success ? xcmpCodeplugSecurityCapability.SecurityCapability : (byte)0;
            }

            return securityCapability;
        }

        /// <summary>
        /// Queries the radio for the IP and Port number
        /// </summary>
        /// <returns>A byte array containing the IpAddress and Port number of the Radio.</returns>
        public SecureConnectionInfo QueryIPandPort()
        {
            SecureConnectionInfo info = new SecureConnectionInfo();
            XcmpSecureConnect mtxSecureConnectCmd = new XcmpSecureConnect(FuctionOperation.RequestRadioIpAndPort);
            m_RcmpWrapper.SendAndReceiveMessage(mtxSecureConnectCmd);

            if (mtxSecureConnectCmd.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.RequestRadioIpAndPortFail);
            }

            info.RadioIP = mtxSecureConnectCmd.RadioIP;
            info.RadioPort = mtxSecureConnectCmd.RadioPort;
            return info;
        }

        /// <summary>
        /// Query radio's serial number.
        /// </summary>
        /// <returns>a value representing the serial number.</returns>
        public byte[] QueryRemoteSerialNumber()
        {
            RcmpReadWriteSerialNumber rcmpReadSerialNumber = new RcmpReadWriteSerialNumber(SerialNumberOperationType.ReadProductionSerialNumber, (string)null);
            try
            {
                // The disconnect runs in finally, so it is attempted even when discovery, the
                // connect or the read fails. An exception from the disconnect itself replaces the
                // original one.
                ushort busId = DiscoverRemoteDevice();
                RemoteConnect(busId);
                m_RcmpWrapper.SendAndReceiveMessage(rcmpReadSerialNumber);

                if (rcmpReadSerialNumber.ReplyResult != RcmpReplyResult.Success)
                {
                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.ReadDeviceSerialNumberRadioRespondFail);
                }
            }
            finally
            {
                RemoteDisconnect();
            }
            return rcmpReadSerialNumber.SerialRawBytes;
        }

        /// <summary>
        /// This method is used to discover remote device
        /// </summary>
        public ushort DiscoverRemoteDevice()
        {
            RcmpDiscoverRemoteDevice deviceCmd = new RcmpDiscoverRemoteDevice();
            m_RcmpWrapper.SendAndReceiveMessage(deviceCmd);

            if (deviceCmd.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.CheckDualBoardHWFail);
            }
            return deviceCmd.BusID;
        }

        /// <summary>
        /// This method is used for remote connect.
        /// </summary>
        public bool RemoteConnect(ushort deviceId)
        {
            RcmpRemoteConnect remoteConnect = new RcmpRemoteConnect(deviceId);
            m_RcmpWrapper.SendAndReceiveMessage(remoteConnect);
            if (remoteConnect.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.ConnectRemoteDeviceFail);
            }
            return true;
        }

        /// <summary>
        /// This method is used for remote disconnect.
        /// </summary>
        public bool RemoteDisconnect()
        {
            RcmpRemoteDisconnect remoteDisconnect = new RcmpRemoteDisconnect();
            m_RcmpWrapper.SendAndReceiveMessage(remoteDisconnect);
            if (remoteDisconnect.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.DisconnectRemoteDeviceFail);
            }
            return true;
        }
        
        /// <summary>
        /// Query repeater's MAC address.
        /// </summary>
        /// <returns>a value representing the MAC address.</returns>
        public string QueryRepeaterMacAddress()
        {
            RcmpReadWriteSerialNumber rcmpReadSerialNumber = new RcmpReadWriteSerialNumber(SerialNumberOperationType.ReadRepeaterMacAddress, (string)null);
            m_RcmpWrapper.SendAndReceiveMessage(rcmpReadSerialNumber);
            if (rcmpReadSerialNumber.ReplyResult == RcmpReplyResult.Success)
            {
                // Formats the raw bytes as hyphen-separated hex pairs through BitConverter.
                return BitConverter.ToString(rcmpReadSerialNumber.SerialRawBytes);
            }
            else
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.ReadDeviceSerialNumberRadioRespondFail);
            }
        }

        /// <summary>
        ///  Queries the MAC address of the Ethernet port from R5K neutron.
        /// </summary>
        /// <param name="port">
        ///  1: Port 1 
        ///  2: Port 2 
        /// </param>
        /// <returns>MAC address</returns>
        public string GetMacAddressByPort(MacAddressPort port)
        {
            // One module-info request returns the MACs of both ports. Any value other than Port1
            // selects Port2.
            XcmpModuleInfo xcmpModuleInfo = new XcmpModuleInfo(XcmpModuleInfo.FunctionType.ExecuteOperationTypeWrite, XcmpModuleInfo.ModuleID.Ethernet,
                                                               XcmpModuleInfo.DataType.MacAddressForEth, 1, new Byte[] { 0 });

            m_RcmpWrapper.SendAndReceiveMessage(xcmpModuleInfo);

            string strMacAddress = string.Empty;
            if (port == MacAddressPort.Port1)
            {
                strMacAddress = xcmpModuleInfo.MacAddressPort1;
            }
            else //Port2
            {
                strMacAddress = xcmpModuleInfo.MacAddressPort2;
            }

            return strMacAddress;
        }

        /// <summary>
        ///  Queries the MAC address of the WIFI port from R5K neutron.
        /// </summary>
        /// <param name="port">
        ///  1: Port 1 
        ///  2: Port 2 
        /// </param>
        /// <returns>MAC address</returns>
        public string GetWLANMacAddress(MacAddressPort port)
        {
            // Built like GetMacAddressByPort, but the request addresses the Bluetooth module and
            // returns the Wi-Fi port MACs.
            XcmpModuleInfo xcmpModuleInfo = new XcmpModuleInfo(XcmpModuleInfo.FunctionType.ExecuteOperationTypeWrite, XcmpModuleInfo.ModuleID.Bluetooth,
                                                               XcmpModuleInfo.DataType.MacAddressForEth, 1, new Byte[] { 0 });

            m_RcmpWrapper.SendAndReceiveMessage(xcmpModuleInfo);

            string strMacAddress = string.Empty;
            if (port == MacAddressPort.Port1)
            {
                strMacAddress = xcmpModuleInfo.WIFIMacAddressPort1;
            }
            else //Port2
            {
                strMacAddress = xcmpModuleInfo.WIFIMacAddressPort2;
            }

            return strMacAddress;
        }

        /// <summary>
        /// This method is used to query radio's physical serial number.
        /// </summary>
        /// <returns>returns physical serial number</returns>
        public byte[] QueryRadioPhysicalSerialNumber()
        {
            // Returns null instead of throwing when the radio rejects the query.
            RcmpRadioStatus status = new RcmpRadioStatus(RadioStatusCondition.RadioStatusPhysicalSerialNumber);
            m_RcmpWrapper.SendAndReceiveMessage(status);
            if (status.ReplyResult != RcmpReplyResult.Success)
            {
                return null;
            }
            else
            {
                return status.Status;
            }
        }

        /// <summary>
        /// This method is used to query radio's SMA date
        /// </summary>
        /// <returns>returns SMA date</returns>
        public byte QueryRadioSMADate()
        {
            // Returns 0 on any failed reply. The first status byte is the result.
            RcmpRadioStatus status = new RcmpRadioStatus(RadioStatusCondition.RadioStatusSMADate);
            m_RcmpWrapper.SendAndReceiveMessage(status);
            if (status.ReplyResult != RcmpReplyResult.Success)
            {
                return (byte)0;
            }
            else
            {
                return status.Status[0];
            }
        }

        /// <summary>
        /// This method is used to query radio's warranty date
        /// </summary>
        /// <returns>returns warranty date</returns>
        public byte QueryRadioWarrantyDate()
        {
            // Returns 0 on any failed reply. The first status byte is the result.
            RcmpRadioStatus status = new RcmpRadioStatus(RadioStatusCondition.RadioStatusWarrantyDate);
            m_RcmpWrapper.SendAndReceiveMessage(status);
            if (status.ReplyResult != RcmpReplyResult.Success)
            {
                return (byte)0;
            }
            else
            {
                return status.Status[0];
            }
        }

        /// <summary>
        /// This method is used to query radio's FPGA controller status
        /// </summary>
        /// <returns>returns FPGA controller status</returns>
        public FPGAStatus QueryFPGAControllerStatus()
        {
            // The reply must be exactly one byte, and that byte is cast directly to FPGAStatus.
            byte[] status = QueryRadioStatus(RadioStatusCondition.FPGAControllerStatus);
            if ((null == status) || (1 != status.Length))
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.QueryInformationFromRadioError);
            }

            //FPGAStatus enumeration has been defined in such a way that it directly translates
            //into the data received from the radio
            return (FPGAStatus)status[0];
        }

        /// <summary>
        /// This method is used to query radio's FPGA wireline status
        /// </summary>
        /// <returns>returns FPGA wireline status</returns>
        public FPGAStatus QueryFPGAWirelineStatus()
        {
            byte[] status = QueryRadioStatus(RadioStatusCondition.FPGAWirelineStatus);
            if ((null == status) || (1 != status.Length))
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.QueryInformationFromRadioError);
            }

            //FPGAStatus enumeration has been defined in such a way that it directly translates
            //into the data recieved from the radio
            return (FPGAStatus)status[0];
        }

        /// <summary>
        /// This method is used to check whether the radio's wireline is available
        /// </summary>
        /// <returns>returns true if the wireline is available</returns>
        public bool IsWirelineAvailable()
        {
            // Exactly one byte is expected. The wireline is available only when that byte is 1.
            byte[] status = QueryRadioStatus(RadioStatusCondition.WirelineAvailable);
            if ((null == status) || (1 != status.Length))
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.QueryInformationFromRadioError);
            }

            return (1 == status[0]);
        }

        /// <summary>
        /// This method is used to query radio DSP capability enabled
        /// </summary>
        /// <returns>returns DSP capability enabled</returns>
        public bool IsDspCapabilityEnabled()
        {
            try
            {
                var versionInfo = new RcmpVersionInformation(VersionInfoType.DSPCapability);
                m_RcmpWrapper.SendAndReceiveMessage(versionInfo);
                if (versionInfo.ReplyResult != RcmpReplyResult.Success)
                {
                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.QueryVersionFromRadioError);
                }

                return versionInfo.IsDspCapabilityEnabled;
            }
            catch
            {
                // The failure is logged and the original exception is rethrown unchanged.
                TraceLogger.Instance.WriteError("Query Dsp Capability [{0}] Failure", VersionInfoType.DSPCapability.ToString());
                throw;
            }

        }

        /// <summary>
        /// This method is used to query radio DTP capability enabled
        /// </summary>
        public bool IsDTPCapabilityEnabled()
        {
            try
            {
                RcmpVersionInformation versionInfo = new RcmpVersionInformation(VersionInfoType.DTPCapability);
                m_RcmpWrapper.SendAndReceiveMessage(versionInfo);
                if (versionInfo.ReplyResult != RcmpReplyResult.Success)
                {
                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.QueryVersionFromRadioError);
                }

                return versionInfo.IsDtpCapabilityEnabled();
            }
            catch
            {
                TraceLogger.Instance.WriteError("Query Dtp Capability [{0}] Failure", VersionInfoType.DTPCapability.ToString());
                throw;
            }
        }

        /// <summary>
        /// This method is used to query radio's FPGA controller alternative version.
        /// </summary>
        /// <returns>returns FPGA controller alternative version</returns>
        public string QueryFPGAControllerAlternativeVersion()
        {
            return QueryFPGAVersion(VersionInfoType.FpgaControllerAlternativeVersion);
        }

        /// <summary>
        /// This method is used to query radio's FPGA controller factory version
        /// </summary>
        /// <returns>returns FPGA controller factory version</returns>
        public string QueryFPGAControllerFactoryVersion()
        {
            return QueryFPGAVersion(VersionInfoType.FpgaControllerFactoryVersion);
        }

        /// <summary>
        /// This method is used to query radio's FPGA controller active version
        /// </summary>
        /// <returns>returns FPGA controller active version</returns>
        public string QueryFPGAControllerActiveVersion()
        {
            return QueryFPGAVersion(VersionInfoType.FpgaControllerActiveVersion);
        }

        /// <summary>
        /// This method is used to query radio's FPGA wireline alternative version
        /// </summary>
        /// <returns>returns FPGA wireline alternative version</returns>
        public string QueryFPGAWirelineAlternativeVersion()
        {
            return QueryFPGAVersion(VersionInfoType.FpgaWirelineAlternativeVersion);
        }

        /// <summary>
        /// This method is used to query radio's FPGA wireline factory version
        /// </summary>
        /// <returns>returns FPGA wireline factory version</returns>
        public string QueryFPGAWirelineFactoryVersion()
        {
            return QueryFPGAVersion(VersionInfoType.FpgaWirelineFactoryVersion);
        }

        /// <summary>
        /// This method is used to query radio's FPGA wireline active version
        /// </summary>
        /// <returns>returns FPGA wireline active version</returns>
        public string QueryFPGAWirelineActiveVersion()
        {
            return QueryFPGAVersion(VersionInfoType.FpgaWirelineActiveVersion);
        }

        /// <summary>
        /// This method is used to query radio's FPGA version
        /// </summary>
        /// <param name="type">FPGA version information type</param>
        private string QueryFPGAVersion(VersionInfoType type)
        {
            // Unlike QueryVersion, any failure, including a transport exception, is logged and
            // returned as an empty string instead of being thrown.
            try
            {
                var versionInfo = new RcmpVersionInformation(type);
                m_RcmpWrapper.SendAndReceiveMessage(versionInfo);
                if (versionInfo.ReplyResult != RcmpReplyResult.Success)
                {
                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.QueryVersionFromRadioError);
                }
                return versionInfo.FPGAVersionInformation;
            }
            catch (Exception ex)
            {
                TraceLogger.Instance.WriteError("Query FPGA Version [{0}] Failure {1}", type.ToString(), ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// This method is used to send the erase command for the FPGA associated with the given FPGA ID.
        /// Multiple erase commands are sent (with a one second delay in beteen) until the erase is finished.
        /// Up to three erase commands are attempted.
        /// </summary>
        public void SendFPGAErase(FpgaOperationID fpgaID)
        {
            // Retry Loop (up to three times, one second delay in between for the full erase to complete
            int retryCount = 0;
            // Up to three erase rounds. Each round sends an erase, waits one second, and then
            // polls for completion. MoreDataRequested means the erase is still running and is
            // polled again after another second without limit. Any other non-success reply counts
            // toward three errors, after which a new erase round starts.
            int maxRetries = 3;
            int maxErrorRetryCount = 3;
            bool isSuccess = false;

            while (!isSuccess && (retryCount < maxRetries))
            {
                retryCount++;
                //Send the first erase command
                FpgaOperation fpgaEraseCmd = new FpgaOperation(FPGAOperationType.Erase, fpgaID);
                m_RcmpWrapper.SendAndReceiveMessage(fpgaEraseCmd);

                // A rejected erase command throws at once, without using the remaining rounds.
                if (fpgaEraseCmd.ReplyResult != RcmpReplyResult.Success)
                {
                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.SendFPGAOperationErrorResponseFromRadio);
                }

                Thread.Sleep(1000);

                //Send the operation success request to the radio until we received SUCCESS.
                int errorRetryCount = 0;
                while (!isSuccess && errorRetryCount < maxErrorRetryCount)
                {
                    FpgaOperation fpgaDoneCmd = new FpgaOperation(FPGAOperationType.OperationSuccessfulRequest, fpgaID);
                    m_RcmpWrapper.SendAndReceiveMessage(fpgaDoneCmd);
                    if (fpgaDoneCmd.ReplyResult == RcmpReplyResult.Success)
                    {
                        isSuccess = true;
                    }
                    else if (fpgaDoneCmd.ReplyResult == RcmpReplyResult.MoreDataRequested)
                    {
                        Thread.Sleep(1000);
                    }
                    else
                    {
                        errorRetryCount++;
                    }
                }
            }

            // Reached only after all three rounds have ended without a Success reply to the
            // completion request.
            if (!isSuccess)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.SendFPGAOperationErrorResponseFromRadio);
            }
        }

        /// <summary>
        /// This method is used to send the reset command to the FPGA associated with the given FPGA ID.
        /// </summary>
        public void SendFPGAReset(FpgaOperationID fpgaID)
        {
            FpgaOperation fpgaResetCmd = new FpgaOperation(FPGAOperationType.ResetFPGA, fpgaID);
            m_RcmpWrapper.SendAndReceiveMessage(fpgaResetCmd);

            if (fpgaResetCmd.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.SendFPGAResetCmdErrorResponseFromRadio);
            }
        }

        /// <summary>
        /// This method is used to query radio codeplug version
        /// </summary>
        /// <returns>returns codeplug version</returns>
        public string QueryCodeplugVersion()
        {
            return QueryVersion(VersionInfoType.CodeplugStructureVersion);
        }

        /// <summary>
        /// This method is used to query radio security version
        /// </summary>
        /// <returns>returns security version</returns>
        public string QuerySecurityVersion()
        {
            return QueryVersion(VersionInfoType.SecurityVersion);
        }

        /// <summary>
        /// This method is used to query radio software version
        /// </summary>
        /// <returns>returns software version</returns>
        public string QuerySoftwareVersion()
        {
            return QueryVersion(VersionInfoType.AppSysVersion);
        }

        /// <summary>
        /// This method is used to query radio bootloader version
        /// </summary>
        /// <returns>returns bootloader version</returns>
        public string QueryBootloaderVersion()
        {
            return QueryVersion(VersionInfoType.BootloaderVersion);
        }

        /// <summary>
        /// This method is used to query radio bootloader version
        /// </summary>
        /// <returns>returns bootloader version</returns>
        public string QueryL3BootloaderVersion()
        {
            return QueryVersion(VersionInfoType.L3BootloaderVersion);
        }

        /// <summary>
        /// This method is used to query radio configuration version
        /// </summary>
        /// <returns>returns configuration version</returns>
        public string QueryConfigurationVersion()
        {
            return QueryVersion(VersionInfoType.ConfigurationVersion);
        }

        /// <summary>
        /// This method is used to query radio Kernel version
        /// </summary>
        /// <returns>returns Kernel version</returns>
        public string QueryKernelVersion()
        {
            return QueryVersion(VersionInfoType.KernelVersion);
        }

        /// <summary>
        /// Queries the Universally Unique Identifier (UUID) from the radio.
        /// </summary>
        /// <returns>A byte array representing the UUID.</returns>
        public byte[] QueryRadioUUID()
        {
            RcmpReadUUID rcmpUuidRead = new RcmpReadUUID();
            m_RcmpWrapper.SendAndReceiveMessage(rcmpUuidRead);
            if (rcmpUuidRead.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.ReadRadioUUIDError);
            }
            return rcmpUuidRead.UUID;
        }

        /// <summary>
        /// Write Downloading Version.
        /// </summary>
        /// <returns></returns>
        public bool SetDownLoadTGVersion(ushort downloadTalkgroup, string fwVersionToDownload)
        {
            XcmpRadioUpdateControl xcmpRadioUpdateControl = new XcmpRadioUpdateControl(UpdateControlAction.WriteDowmloadingFWVersion,
                downloadTalkgroup, fwVersionToDownload);
            m_RcmpWrapper.SendAndReceiveMessage(xcmpRadioUpdateControl);
            return xcmpRadioUpdateControl.ReplyResult == RcmpReplyResult.Success;
        }

        /// <summary>
        /// Queries the Psdt version from the radio.
        /// </summary>
        /// <returns>A string representing the version.</returns>
        public string QueryPsdtVersion()
        {
            return QueryVersion(VersionInfoType.PsdtVersion);
        }

        /// <summary>
        /// Queries version from the radio.
        /// This method is used to get Radio CPS compatibility version.
        /// </summary>
        /// <param name="type">The type of version to query.</param>
        /// <returns>A string representing the version.</returns>
        private string QueryVersion(VersionInfoType type)
        {
            RcmpVersionInformation versionInfo = new RcmpVersionInformation(type);
            m_RcmpWrapper.SendAndReceiveMessage(versionInfo);
            // UnrecognizedValue becomes ReadCompatibilityVersionFailure so that callers can
            // recognise a radio without this version type.
            if (versionInfo.ReplyResult != RcmpReplyResult.Success)
            {
                if (versionInfo.ReplyResult == RcmpReplyResult.UnrecognizedValue)
                {
                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.ReadCompatibilityVersionFailure);
                }

                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.QueryVersionFromRadioError);
            }
            return versionInfo.VersionInformation;
        }

        /// <summary>
        /// Queries the LTO available space for language pack
        /// </summary>
        /// <returns>Size of the availalbe space</returns>
        public uint GetAvailabeSpaceForLanguagePack()
        {
            XcmpReadLanguagePackInfo readLanguagePackInfo = new XcmpReadLanguagePackInfo(ReadLanguagePackInfoOperation.LTO, (string)null);
            m_RcmpWrapper.SendAndReceiveMessage(readLanguagePackInfo);

            if (readLanguagePackInfo.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.QueryLanguagePackInfoFromRadioError);
            }

            //Number of available bytes for the LTO 
            return readLanguagePackInfo.AvailableSpace;
        }

        /// <summary>
        /// Sends the Language pack
        /// </summary>
        /// <param name="operation">Operation to be performed</param>
        /// <param name="languagePackID">Language pack ID</param>
        /// <param name="languagePackPayloadUnit">Language pack data</param>
        /// <param name="bigEndianForPackID">Inidcate whether the pack id is BigEndian</param>
        public void AddLanguagePack(LanguagePackControlOperation operation, string languagePackID,
            Byte[] languagePackPayloadUnit, bool bigEndianForPackID)
        {
            // The start step requires a pack ID and each payload step requires data. The end step
            // takes neither.
            if (((operation == LanguagePackControlOperation.START_ADD_LANGUAGE_PACK)
                    && (string.IsNullOrEmpty(languagePackID)))
                || (operation == LanguagePackControlOperation.ADD_LANGUAGE_PACK_PAYLOAD_UNIT
                    && (languagePackPayloadUnit == null)))
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.EmptyParameter);
            }

            XcmpWriteLanguagePack writeLanguagePack = new XcmpWriteLanguagePack(operation, languagePackID,
                languagePackPayloadUnit, bigEndianForPackID);

            m_RcmpWrapper.SendAndReceiveMessage(writeLanguagePack);

            if (writeLanguagePack.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.SendLanguagePackToRadioError);
            }
        }

        /// <summary>
        /// Delete the Language pack
        /// </summary>
        /// <param name="languagePackID">Language pack ID</param>
        /// <param name="bigEndianForPackID">Inidcate whether the pack id is BigEndian</param>
        public void DeleteLanguagePack(string languagePackID, bool bigEndianForPackID)
        {
            // The loop condition post-decrements, so the delete is sent at most four times
            // (retries 3, 2, 1, 0) and stops at the first Success.
            int retries = 3;
            RcmpReplyResult result = RcmpReplyResult.FirmwareError;
            if (string.IsNullOrEmpty(languagePackID))
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.EmptyParameter);
            }
            while (result != RcmpReplyResult.Success && retries-- >= 0)
            {
                XcmpDeleteLanguagePack deletelanguagePack = new XcmpDeleteLanguagePack(languagePackID, bigEndianForPackID);
                m_RcmpWrapper.SendAndReceiveMessage(deletelanguagePack);
                result = deletelanguagePack.ReplyResult;
            }

            if (result != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.DeleteLanguagePackFail);
            }
        }

        /// <summary>
        /// This method is used to read the LP info from the radio
        /// </summary>
        /// <returns>The LP info</returns>
        public List<PcrLanguagePackInfo> ReadLanguagePackInfo()
        {
            UInt32 availableSpace;
            return ReadLanguagePackInfo(out availableSpace);
        }

        /// <summary>
        /// This method is used to read the LP data from the radio
        /// </summary>
        /// <returns>The LP data</returns>
        public LanguagePackData ReadLanguagePackData()
        {
            UInt32 availableSpace;
            List<PcrLanguagePackInfo> languagePackInfo = ReadLanguagePackInfo(out availableSpace);
            LanguagePackData languagePackData = new LanguagePackData();
            languagePackData.AvailableSpace = availableSpace;
            if (languagePackInfo != null)
            {
                foreach (PcrLanguagePackInfo packInfo in languagePackInfo)
                {
                    // Entries with a size of 0 are left out of the returned data.
                    if (packInfo.Size > 0)
                    {
                        languagePackData.LanguagePacks.Add(packInfo);
                    }
                }
            }

            return languagePackData;
        }

        /// <summary>
        /// This method is used to read the LP info from the radio
        /// </summary>
        /// <param name="availableSpace">Gets the available space from the radio</param>
        /// <returns>The LP info</returns>
        private List<PcrLanguagePackInfo> ReadLanguagePackInfo(out UInt32 availableSpace)
        {
            XcmpReadLanguagePackInfo readLanguagePackInfo = new XcmpReadLanguagePackInfo(ReadLanguagePackInfoOperation.LTO, (string)null);
            m_RcmpWrapper.SendAndReceiveMessage(readLanguagePackInfo);
            if (readLanguagePackInfo.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.QueryLanguagePackInfoFromRadioError);
            }
            List<PcrLanguagePackInfo> languagePackInfoList = new List<PcrLanguagePackInfo>(readLanguagePackInfo.LanguagePackInfo.Count);
            foreach (LanguagePackInfo languagePack in readLanguagePackInfo.LanguagePackInfo)
            {
                PcrLanguagePackInfo langPackInfo = new PcrLanguagePackInfo();
                // Trailing NULs, spaces and line breaks are trimmed first. Anything after an
                // embedded NUL is then cut off, so only the text before the first NUL is kept as
                // the ID.
                char[] delimiterChars = { '\0', ' ', '\r', '\n' };
                string packID = languagePack.PackID.TrimEnd(delimiterChars);
                int atPos = packID.IndexOf('\0');
                if (atPos == -1)
                {
                    langPackInfo.PackID = packID;
                }
                else
                {
                    langPackInfo.PackID = packID.Substring(0, atPos);
                }

                langPackInfo.Name = languagePack.Name;
                langPackInfo.Size = languagePack.Size;
                langPackInfo.MajorVersion = languagePack.MajorVersion;
                langPackInfo.MinorVersion = languagePack.MinorVersion;
                languagePackInfoList.Add(langPackInfo);
            }
            availableSpace = readLanguagePackInfo.AvailableSpace;
            return languagePackInfoList;
        }

        /// <summary>
        /// This method is used to write the LP to the radio
        /// </summary>
        public void WriteLanguagePack(PcrLanguagePackInfo languagePack, int maxXcmpPacketSize, bool bigEndianForPackID, IProgressIndicator progressIndicator)
        {
            try
            {
                if (progressIndicator != null)
                {
                    progressIndicator.UpdateProgress(0.0);
                }

                // The sequence is start, then payload units in order, then end. The start step
                // takes 10% of the progress and the payload gets the remaining 90%. The finally
                // block always sets progress to 1.0, even on failure.
                AddLanguagePack(LanguagePackControlOperation.START_ADD_LANGUAGE_PACK, languagePack.PackID, null, bigEndianForPackID);
                double fileProgress = 1.0;
                if (progressIndicator != null)
                {
                    progressIndicator.IncreaseProcess(0.1);
                    fileProgress = 1.0 - 0.1;
                }

                // Add the payload units
                using (Stream stream = Pritatro.Common.EncryptDecryptStreamHelper.EnDecryptStreamHelper.Instance.CreateCryptoFlStream(languagePack.PackFilePath, FileAccess.Read))
                {
                    // The whole decrypted pack is loaded into memory before it is split into
                    // units.
                    Byte[] languagePackBytes = EncryptDecryptStreamHelper.EnDecryptStreamHelper.Instance.GetBytesFromStream(stream);
                    int totalLength = languagePackBytes.Length;
                    int packetLength = 0;
                    int payloadStartIndex = 0;
                    while (totalLength > 0)
                    {
                        // Each unit is at most maxXcmpPacketSize - 100 bytes, which leaves room
                        // for the message header. For example, with a packet size of 1024, a
                        // 2000-byte pack is sent as 924, 924 and 152 bytes.
                        if (totalLength > maxXcmpPacketSize - 100)
                        {
                            packetLength = maxXcmpPacketSize - 100;
                        }
                        else
                        {
                            packetLength = totalLength;
                        }

                        Byte[] payload = new Byte[packetLength];
                        System.Array.Copy(languagePackBytes, payloadStartIndex, payload, 0, packetLength);
                        AddLanguagePack(LanguagePackControlOperation.ADD_LANGUAGE_PACK_PAYLOAD_UNIT, null, payload, bigEndianForPackID);
                        if (progressIndicator != null)
                        {
                            progressIndicator.IncreaseProcess(fileProgress * (packetLength / (double)languagePackBytes.Length));
                        }

                        payloadStartIndex += packetLength;
                        totalLength -= packetLength;
                    }
                }

                // The end request is sent only after every payload unit has been accepted. A
                // failed unit throws before it.
                AddLanguagePack(LanguagePackControlOperation.END_OF_LANGUAGE_PACK, null, null, bigEndianForPackID);
            }
            finally
            {
                if (progressIndicator != null)
                {
                    progressIndicator.UpdateProgress(1.0);
                }
            }
        }

        /// <summary>
        /// Sends the Language pack
        /// </summary>
        /// <param name="operation">Operation to be performed</param>
        /// <param name="languagePackID">Language pack ID</param>
        /// <param name="languagePackPayloadUnit">Language pack data</param>
        /// <param name="bigEndianForPackID">Inidcate whether the pack id is BigEndian</param>
        private void AddTTSLanguagePack(TTSLanguagePackControlOperation operation, string languagePackID,
            Byte[] languagePackPayloadUnit, bool bigEndianForPackID)
        {
            // Same rules as AddLanguagePack: the start step needs an ID and each payload step
            // needs data.
            if (((operation == TTSLanguagePackControlOperation.StartAddTTSLPRequest)
                    && (string.IsNullOrEmpty(languagePackID)))
                || (operation == TTSLanguagePackControlOperation.AddTTSLPPayloadUnitRequest
                    && (languagePackPayloadUnit == null)))
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.EmptyParameter);
            }

            XcmpWriteTTSLanguagePack writeTTSLanguagePack = new XcmpWriteTTSLanguagePack(operation, languagePackID,
                languagePackPayloadUnit, bigEndianForPackID);

            m_RcmpWrapper.SendAndReceiveMessage(writeTTSLanguagePack);

            if (writeTTSLanguagePack.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.WriteTTSLanguagePackFail);
            }
        }

        /// <summary>
        /// Delete the TTS Language pack
        /// </summary>
        /// <param name="languagePackID">languagePackID to be deleted</param>
        /// <param name="bigEndianForPackID">Inidcate whether the pack id is BigEndian</param>
        public void DeleteTTSLanguagePack(string languagePackID, bool bigEndianForPackID)
        {
            int retries = 3;
            RcmpReplyResult result = RcmpReplyResult.FirmwareError;
            // As in DeleteLanguagePack, this makes at most four attempts. The pack ID is not
            // checked for empty here.
            while (result != RcmpReplyResult.Success && retries-- >= 0)
            {
                XcmpDeleteTTSLanguagePack deleteLanguagePackID = new XcmpDeleteTTSLanguagePack(languagePackID, bigEndianForPackID);
                m_RcmpWrapper.SendAndReceiveMessage(deleteLanguagePackID);
                result = deleteLanguagePackID.ReplyResult;
            }

            if (result != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.DeleteTTSLanguagePackFail);
            }
        }

        /// <summary>
        /// This method is used to read the LP info from the radio
        /// </summary>
        /// <returns>The LP info</returns>
        public List<TTSLanguagePackInfo> ReadTTSLanguagePackInfo()
        {
            UInt32 availableSpace;
            return ReadTTSLanguagePackInfo(out availableSpace);
        }

        /// <summary>
        /// This method is used to read the LP data from the radio
        /// </summary>
        /// <returns>The LP data</returns>
        public LanguagePackData ReadTTSLanguagePackData()
        {
            UInt32 availableSpace;
            List<TTSLanguagePackInfo> languagePackInfo = ReadTTSLanguagePackInfo(out availableSpace);
            LanguagePackData languagePackData = new LanguagePackData();
            languagePackData.AvailableSpace = availableSpace;
            if (languagePackInfo != null)
            {
                languagePackData.LanguagePacks.AddRange(languagePackInfo
                    .Where(l => l.Size > 0)
                    .Select(l => l as LanguagePackBase));
            }

            return languagePackData;
        }

        /// <summary>
        /// This method is used to read the LP info from the radio
        /// </summary>
        /// <param name="availableSpace">Gets the available space from the radio</param>
        /// <returns>The LP info</returns>
        private List<TTSLanguagePackInfo> ReadTTSLanguagePackInfo(out UInt32 availableSpace)
        {
            XcmpReadLanguagePackInfo readLanguagePackInfo = new XcmpReadLanguagePackInfo(ReadLanguagePackInfoOperation.TTSLTO, (string)null);
            m_RcmpWrapper.SendAndReceiveMessage(readLanguagePackInfo);
            // LTONotExist means the radio has no TTS storage. It is returned as an empty list with
            // 0 available space, not as an error.
            if ((readLanguagePackInfo.ReplyResult != RcmpReplyResult.Success) && (readLanguagePackInfo.ReplyResult != RcmpReplyResult.LTONotExist))
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.ReadTTSLanguagePackInfoFail);
            }
            if (readLanguagePackInfo.ReplyResult == RcmpReplyResult.LTONotExist)
            {
                availableSpace = 0;
                return new List<TTSLanguagePackInfo>();
            }

            List<TTSLanguagePackInfo> languagePackInfoList = new List<TTSLanguagePackInfo>(readLanguagePackInfo.LanguagePackInfo.Count);
            foreach (LanguagePackInfo languagePack in readLanguagePackInfo.LanguagePackInfo)
            {
                TTSLanguagePackInfo langPackInfo = new TTSLanguagePackInfo();
                // Same ID clean-up as ReadLanguagePackInfo: trailing padding is trimmed and the
                // text is cut at the first NUL.
                char[] delimiterChars = { '\0', ' ', '\r', '\n' };
                string packID = languagePack.PackID.TrimEnd(delimiterChars);
                int atPos = packID.IndexOf('\0');
                if (atPos == -1)
                {
                    langPackInfo.PackID = packID;
                }
                else
                {
                    langPackInfo.PackID = packID.Substring(0, atPos);
                }

                langPackInfo.Name = languagePack.Name;
                langPackInfo.Size = languagePack.Size;
                langPackInfo.MajorVersion = languagePack.MajorVersion;
                langPackInfo.MinorVersion = languagePack.MinorVersion;
                langPackInfo.LanguageCode = languagePack.TTSLanguageCode;
                langPackInfo.SpeakerName = languagePack.TTSSpeakerName;
                langPackInfo.VoiceGender = languagePack.TTSVoiceGender;
                languagePackInfoList.Add(langPackInfo);
            }
            availableSpace = readLanguagePackInfo.AvailableSpace;
            return languagePackInfoList;
        }

        /// <summary>
        /// This method is used to write the LP to the radio
        /// </summary>
        public void WriteTTSLanguagePack(TTSLanguagePackInfo languagePack, int maxXcmpPacketSize, bool bigEndianForPackID, IProgressIndicator progressIndicator)
        {
            try
            {
                if (progressIndicator != null)
                {
                    progressIndicator.UpdateProgress(0.0);
                }

                // Start Add the languagepack
                AddTTSLanguagePack(TTSLanguagePackControlOperation.StartAddTTSLPRequest, languagePack.PackID, null, bigEndianForPackID);
                double fileProgress = 1.0;
                if (progressIndicator != null)
                {
                    progressIndicator.IncreaseProcess(0.1);
                    fileProgress = 1.0 - 0.1;
                }

                // Add the payload units
                using (Stream stream = Pritatro.Common.EncryptDecryptStreamHelper.EnDecryptStreamHelper.Instance.CreateCryptoFlStream(languagePack.PackFilePath, FileAccess.Read))
                {
                    Byte[] languagePackBytes = EncryptDecryptStreamHelper.EnDecryptStreamHelper.Instance.GetBytesFromStream(stream);
                    int totalLength = languagePackBytes.Length;
                    int packetLength = 0;
                    int payloadStartIndex = 0;
                    while (totalLength > 0)
                    {
                        // Units are at most maxXcmpPacketSize - 100 bytes, as in
                        // WriteLanguagePack.
                        if (totalLength > maxXcmpPacketSize - 100)
                        {
                            packetLength = maxXcmpPacketSize - 100;
                        }
                        else
                        {
                            packetLength = totalLength;
                        }

                        Byte[] payload = new Byte[packetLength];
                        System.Array.Copy(languagePackBytes, payloadStartIndex, payload, 0, packetLength);
                        AddTTSLanguagePack(TTSLanguagePackControlOperation.AddTTSLPPayloadUnitRequest, null, payload, bigEndianForPackID);
                        if (progressIndicator != null)
                        {
                            progressIndicator.IncreaseProcess(fileProgress * (packetLength / (double)languagePackBytes.Length));
                        }

                        payloadStartIndex += packetLength;
                        totalLength -= packetLength;
                    }
                }

                AddTTSLanguagePack(TTSLanguagePackControlOperation.EndOfAddTTSLPRequest, null, null, bigEndianForPackID);
            }
            finally
            {
                if (progressIndicator != null)
                {
                    progressIndicator.UpdateProgress(1.0);
                }
            }
        }

        /// <summary>
        /// Syncs the radio's clock with the local time on the PC
        /// </summary>
        public void SyncDateTime()
        {
            // The radio receives UTC, not the PC's local time. The reply result is not examined.
            DateTime now = DateTime.UtcNow;
            XcmpDateTime xcmpDateTime = new XcmpDateTime(now);
            m_RcmpWrapper.SendAndReceiveMessage(xcmpDateTime);
        }

        /// <summary>
        /// This method is used update serial number.
        /// </summary>
        public void UpdateSerialNumber(byte[] serailNumber)
        {
            RcmpReadWriteSerialNumber updateSerialNumber = new RcmpReadWriteSerialNumber(SerialNumberOperationType.WriteDeviceSerialNumber, serailNumber);
            m_RcmpWrapper.SendAndReceiveMessage(updateSerialNumber);
            if (updateSerialNumber.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.UpdateSerialNumberFail);
            }
        }

        /// <summary>
        /// This method is used to factory reset the radio.
        /// </summary>
        public void FactoryReset()
        {
            XcmpFactoryReset factoryReset = new XcmpFactoryReset(Rcmp.FactoryResetOperationType.FactoryReset);
            m_RcmpWrapper.SendAndReceiveMessage(factoryReset);
            if (factoryReset.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.FactoryResetFail);
            }
        }

        /// <summary>
        /// This method is used to initiate the enrollment of a certificate
        /// </summary>
        public void EnrollCertificate(CertificateManagementCertificateType certificateType)
        {
            XcmpCertificateManagement cmCmd = new XcmpCertificateManagement(
                CertificateManagementOperationType.Enroll,
                certificateType,
                CertificateManagementDataFieldStructure.CertificateName);
            m_RcmpWrapper.SendAndReceiveMessage(cmCmd);
            if (cmCmd.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.EnrollCertificateFail);
            }
        }

        /// <summary>
        /// This method is used to read the ESN of the device certificate
        /// </summary>
        /// <returns>returns the ESN value of the certificate</returns>
        public byte[] ReadCMFESN()
        {
            XcmpCertificateManagement cmCmd = new XcmpCertificateManagement(
               CertificateManagementOperationType.Read,
               CertificateManagementCertificateType.DeviceCertificate,
               CertificateManagementDataFieldStructure.NumericSerialNumber);
            m_RcmpWrapper.SendAndReceiveMessage(cmCmd);
            if (cmCmd.ReplyResult == RcmpReplyResult.RequestedModeInvalid)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.NonCPMCertBasedRadio);
            }

            // Only a Success reply with exactly 12 bytes is accepted as the ESN.
            // RequestedModeInvalid has already been reported as a radio without certificate
            // support.
            if ((cmCmd.ReplyResult != RcmpReplyResult.Success) || (cmCmd.DataField.Length != 12))
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.ReadCertificateESNFail);
            }

            return cmCmd.DataField;
        }

        /// <summary>
        /// This method is used to erase CN of the device certificate
        /// </summary>
        public void EraseCertificateCN()
        {
            XcmpCertificateManagement cmCmd = new XcmpCertificateManagement(
                CertificateManagementOperationType.Erase,
                CertificateManagementCertificateType.DeviceCertificate,
                CertificateManagementDataFieldStructure.Empty);
            m_RcmpWrapper.SendAndReceiveMessage(cmCmd);
            if (cmCmd.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.EraseCertificateCNFail);
            }
        }

        /// <summary>
        /// This method is used to connect to WiFi AP.
        /// </summary>
        public void ConnectToWiFiAccessPoint(byte[] ssid, byte[] password, byte securityType)
        {
            // The payload is the function type byte 12, then the SSID bytes, then the password
            // bytes, then one security-type byte. No length fields separate SSID and password.
            List<byte> ssidAndPassword = new List<byte>() { 12 /*in WiFi Connectivity Test the function type of connecting WiFi is 12*/ };
            ssidAndPassword.AddRange(ssid);
            ssidAndPassword.AddRange(password);
            ssidAndPassword.Add(securityType);
            XcmpWiFiConnectivityTest wifiCmd = new XcmpWiFiConnectivityTest(ssidAndPassword.ToArray());
            // Connecting can take a while, so the reply is awaited for up to 60 seconds.
            wifiCmd.ReadTimeout = 60000;
            m_RcmpWrapper.SendAndReceiveMessage(wifiCmd);

            if (wifiCmd.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.ConnectWiFiAccessPointFail);
            }
        }

        /// <summary>
        /// This method is used to check if NTP is configured in the radio.
        /// </summary>
        public bool IsNTPConfigured()
        {
            byte[] NTPConfigurationStatus = QueryRadioStatus(RadioStatusCondition.NTPConfigurationStatus);

            // The status must be a single byte that is 0 or 1. Any other reply is treated as a
            // failed query.
            if (NTPConfigurationStatus.Length != 1 || (NTPConfigurationStatus[0] != 0) && (NTPConfigurationStatus[0] != 1))
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.QueryNTPConfigurationFail);
            }

            return Convert.ToBoolean(NTPConfigurationStatus[0]);
        }

        /// <summary>
        /// This method is used to configure NTP in the radio.
        /// </summary>
        public void ConfigureNTP(byte[] firstNTPServer, byte[] secondNTPServer)
        {
            // The payload is the function type byte 13 followed by both server byte arrays with no
            // separator. The reply is awaited for up to 40 seconds.
            List<byte> ntpServers = new List<byte>() { 13 /*in WiFi Connectivity Test the function type of NTP Configuration is 13*/ };
            ntpServers.AddRange(firstNTPServer);
            ntpServers.AddRange(secondNTPServer);
            XcmpWiFiConnectivityTest wifiCmd = new XcmpWiFiConnectivityTest(ntpServers.ToArray());
            wifiCmd.ReadTimeout = 40000;
            m_RcmpWrapper.SendAndReceiveMessage(wifiCmd);

            if (wifiCmd.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.ConfigureNTPFail);
            }
        }

        #region SecurityHandshake
        /// <summary>
        /// This method is used to send authentication value to radio for unkill.
        /// </summary>
        public void UnkillRadio(byte[] authenticationValue)
        {
            XcmpUnkill unkillRadio = new XcmpUnkill(UnkillFunction.SendAuthenticationValue, authenticationValue);
            m_RcmpWrapper.SendAndReceiveMessage(unkillRadio);
            // Parameter, mode and header errors mean the value was rejected. FirmwareError means
            // the radio is not in the killed state.
            if (unkillRadio.ReplyResult == RcmpReplyResult.ParameterError || unkillRadio.ReplyResult == RcmpReplyResult.RequestedModeInvalid
                || unkillRadio.ReplyResult == RcmpReplyResult.MultiTypeIshHeadersDetected)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.UnkillRadioInvalidValue);
            }
            else if (unkillRadio.ReplyResult == RcmpReplyResult.FirmwareError)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.UnkillRadioNotKilled);
            }
            else if (unkillRadio.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.UnkillRadioOperationFail);
            }
        }

        /// <summary>
        /// This method is used to read challenge value for unkill.
        /// </summary>
        public byte[] ReadUnkillChallengeValue()
        {
            XcmpUnkill rc4Handshake = new XcmpUnkill(UnkillFunction.RequestChallengeValue, null);
            m_RcmpWrapper.SendAndReceiveMessage(rc4Handshake);
            // The same three reply codes are reported as an invalid value, as in UnkillRadio.
            if (rc4Handshake.ReplyResult == RcmpReplyResult.ParameterError
                || rc4Handshake.ReplyResult == RcmpReplyResult.RequestedModeInvalid
                || rc4Handshake.ReplyResult == RcmpReplyResult.MultiTypeIshHeadersDetected)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.UnkillRadioInvalidValue);
            }
            else if (rc4Handshake.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.ReadUnkillChallengeValueFail);
            }

            return rc4Handshake.Values;
        }

        /// <summary>
        /// Used for updating MACAddress.
        /// </summary>
        /// <param name="macAddress"></param>
        public void UpdateMACAddress(byte[] macAddress)
        {
            RcmpReadWriteSerialNumber updateMACAddress = new RcmpReadWriteSerialNumber(SerialNumberOperationType.WriteMacAddress, macAddress);
            m_RcmpWrapper.SendAndReceiveMessage(updateMACAddress);
            if (updateMACAddress.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.UpdateMACAddressFail);
            }
        }
        #endregion


        /// <summary>
        /// This method is used to unlock Radio.
        /// </summary>
        /// <param name="partition"></param>
        public void UnlockISHPartition(byte partition)
        {
            RcmpIshUnlockPartition ish = new RcmpIshUnlockPartition(partition);
            m_RcmpWrapper.SendAndReceiveMessage(ish);
            if (ish.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.UnlockRadioFail);
            }
        }

        /// <summary>
        /// Used for updating Product serial number.
        /// </summary>
        public void UpdateProductSerialNumber(byte[] serailNumber)
        {
            RcmpReadWriteSerialNumber updateSerialNumber = new RcmpReadWriteSerialNumber(SerialNumberOperationType.WriteProductionSerialNumber, serailNumber);
            m_RcmpWrapper.SendAndReceiveMessage(updateSerialNumber);
            if (updateSerialNumber.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.UpdateSerialNumberFail);
            }
        }

        /// <summary>
        /// This method is used to update radio internet message encryption.
        /// </summary>
        public void UpdateIMEType(byte ime)
        {
            // The payload is two bytes: a fixed 255 followed by the chosen type. The length 2 must
            // match the array.
            XcmpConnectivityTest connectivityMsg = new XcmpConnectivityTest(ConnectFunction.SetUpDFAS,
                (ushort)2, new byte[] { 255, ime });
            m_RcmpWrapper.SendAndReceiveMessage(connectivityMsg);
            if (connectivityMsg.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.WriteIMEKeyFail);
            }
        }

        /// <summary>
        /// This method is used to update datecode.
        /// </summary>
        /// <param name="datecode"></param>
        public void UpdateDateCode(byte[] datecode, ushort source)
        {
            RcmpDatecode datecodeRadio = new RcmpDatecode((byte)RCMP_DATECODE_OPERATION.RCMP_DATECODE_OPERATION_WRITE, datecode, source);
            m_RcmpWrapper.SendAndReceiveMessage(datecodeRadio);
            if (datecodeRadio.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.WriteRKDateCodeFail);
            }
        }

        /// <summary>
        /// This method is used to enter radio mode
        /// </summary>
        public void EnterTestMode()
        {
            RcmpEnterTestMode mtm = new RcmpEnterTestMode();
            m_RcmpWrapper.SendAndReceiveMessage(mtm);
            if (mtm.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.EnterTestModeFail);
            }
        }

        /// <summary>
        /// This method is used to control update actions
        /// </summary>
        public void RadioUpdateControl(UpdateControlAction action, int readTimeout = -1 )
        {
            XcmpRadioUpdateControl updateControl = new XcmpRadioUpdateControl(action);

            // A negative timeout keeps the default timeout of the message.
            if (readTimeout > -1)
                updateControl.ReadTimeout = readTimeout;

            m_RcmpWrapper.SendAndReceiveMessage(updateControl);
            if (updateControl.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.RadioUpdateFail);
            }
        }

        #region Query Password status
        /// <summary>
        /// This method is used to query the radio password status
        /// </summary>
        /// <returns>Returns PasswordStatus object</returns>
        public PasswordStatus QueryPasswordStatus()
        {
            XcmpCodeplugPasswordLock xcmpCodeplugPasswordLock = new XcmpCodeplugPasswordLock(CodeplugPasswordLockFunction.RequestPasswordStatus, null);

            m_RcmpWrapper.SendAndReceiveMessage(xcmpCodeplugPasswordLock);
            if (xcmpCodeplugPasswordLock.ReplyResult != RcmpReplyResult.Success)
            {
                // RequestedModeInvalid and MultiTypeIshHeadersDetected mean no password is set.
                if (xcmpCodeplugPasswordLock.ReplyResult == RcmpReplyResult.RequestedModeInvalid
                    || xcmpCodeplugPasswordLock.ReplyResult == RcmpReplyResult.MultiTypeIshHeadersDetected)
                {
                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.PasswordNotConfigured);
                }

                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.CheckPasswordStatusFail);
            }

            PasswordStatusResponse passwordResponse = new PasswordStatusResponse(xcmpCodeplugPasswordLock);

            return passwordResponse.GetPasswordStatus();
        }

        /// <summary>
        /// This method is used to verify the radio password
        /// </summary>
        /// <param name="password"></param>
        /// <returns>Returns PasswordStatus object</returns>
        public PasswordStatus ValidateLocalPassword(string password)
        {
            XcmpCodeplugPasswordLock xcmpCodeplugPasswordLock = new XcmpCodeplugPasswordLock(CodeplugPasswordLockFunction.SendLocalPasswordValidation, password);

            m_RcmpWrapper.SendAndReceiveMessage(xcmpCodeplugPasswordLock);
            PasswordStatusResponse passwordResponse = new PasswordStatusResponse();

            if (xcmpCodeplugPasswordLock.ReplyResult != RcmpReplyResult.Success)
            {
                // SessionMismatch means a wrong password. That is a normal result, not an
                // exception, and the remaining-attempts count is still read from the reply.
                if (xcmpCodeplugPasswordLock.ReplyResult == RcmpReplyResult.SessionMismatch)
                {
                    passwordResponse.SetIsPasswordValidationSuccess(false);
                }
                else
                {
                    if (xcmpCodeplugPasswordLock.ReplyResult == RcmpReplyResult.RequestedModeInvalid
                        || xcmpCodeplugPasswordLock.ReplyResult == RcmpReplyResult.MultiTypeIshHeadersDetected)
                    {
                        throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.PasswordNotConfigured);
                    }

                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.VerifyPasswordFail);
                }
            }
            else
            {
                passwordResponse.SetIsPasswordValidationSuccess(true);
            }

            passwordResponse.SetRemainingAttempts(xcmpCodeplugPasswordLock.RemainingAttempts());

            return passwordResponse.GetPasswordStatus();
        }
        #endregion

        /// <summary>
        /// Qurey message to check whether radio is CLL capable
        /// </summary>
        /// <returns>Returns true if CLL is capable, return false if CLL is not capable</returns>
        public bool IsCLLCapable()
        {
            var versionInfo = new RcmpVersionInformation(VersionInfoType.CLLCapability);
            m_RcmpWrapper.SendAndReceiveMessage(versionInfo);

            // Any non-success reply means the radio is not CLL capable. No exception is raised for
            // a failed reply.
            return (versionInfo.ReplyResult == RcmpReplyResult.Success);
        }

        /// <summary>
        /// This method controls the Radio CPS operation
        /// </summary>
        /// <param name="action"></param>
        /// <param name="Value"></param>
        /// <returns>Returns updated codeplug byte status in out parameter "Value"</returns>
        public int CodeplugUpdate(UpdateControlAction action, out uint Value)
        {
            Value = 0;
            int retValue = 0;

            // 0xFF is returned in Value when the radio does not reply Success. The return value is
            // always 0.
            uint value = 0xFF;

            //Start the update process
            XcmpRadioUpdateControl xcmpRadioUpdateControl = new XcmpRadioUpdateControl(action);
            m_RcmpWrapper.SendAndReceiveMessage(xcmpRadioUpdateControl);
            if (xcmpRadioUpdateControl.ReplyResult == RcmpReplyResult.Success)
            {
                value = xcmpRadioUpdateControl.Value;
            }

            Value = value;

            return retValue;
        }

        /// <summary>
        /// This method is used to read the component files.
        /// </summary>
        public void ReadComponentFile(XcmpComponentRead.ComponentType compType, ushort compInstance, out uint numberOfFiles, out string filePath)
        {
            numberOfFiles = 0;
            filePath = string.Empty;

            XcmpComponentRead compReadFileCmd = new XcmpComponentRead((ushort)compType, compInstance, XcmpComponentRead.Level.Item, 0);
            m_RcmpWrapper.SendAndReceiveMessage(compReadFileCmd);

            if (compReadFileCmd.ReplyResult == RcmpReplyResult.Success)
            {
                numberOfFiles = compReadFileCmd.NumberOfFiles;
                // The decoder throws on invalid UTF-8 instead of substituting characters, and it
                // strips a leading byte-order mark.
                Encoding utf8Encoder = new System.Text.UTF8Encoding(true, true);
                filePath = utf8Encoder.GetString(compReadFileCmd.Information);
            }
            else
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.ReadRadioInformationError);
            }
        }

        /// <summary>
        /// This method is used to read the component version.
        /// </summary>
        public string ReadComponentVersion(XcmpComponentRead.ComponentType compType, ushort compInstance)
        {
            XcmpComponentRead compReadVersionCmd = new XcmpComponentRead((ushort)compType, compInstance,
                XcmpComponentRead.Level.ComponentLevelVersion, 0);
            m_RcmpWrapper.SendAndReceiveMessage(compReadVersionCmd);

            if (compReadVersionCmd.ReplyResult == RcmpReplyResult.Success)
            {
                // Version text is ASCII padded with trailing NULs, which are removed.
                return System.Text.Encoding.ASCII.GetString(compReadVersionCmd.Information).TrimEnd('\0');
            }
            else
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.ReadRadioInformationError);
            }
        }

        /// <summary>
        /// This method is used to perform type level change discovery of types.
        /// </summary>
        public List<TypeLevelChangeDiscovery> TypeLevelChangeDiscoveryOfTypes(IEnumerable<ushort> ishTypes, out string radioFilePath, IProgressIndicator progressIndicator)
        {
            uint numberOfFiles = 0;
            // All codeplug component reads use component instance 2.
            return ReadComponent(XcmpComponentRead.ComponentType.Codeplug, 2, XcmpComponentRead.Level.TypeDiscovery,
                XcmpComponentRead.ListStructure.TypeType, ishTypes, out numberOfFiles, out radioFilePath, progressIndicator).CodeplugData.TypeCounters;
        }

        /// <summary>
        /// This method is used to perform type level change discovery of type difference.
        /// </summary>
        public List<TypeLevelChangeDiscovery> TypeLevelChangeDiscoveryInPartitions(IEnumerable<ushort> ishPartitions, out string radioFilePath, IProgressIndicator progressIndicator)
        {
            uint numberOfFiles = 0;
            return ReadComponent(XcmpComponentRead.ComponentType.Codeplug, 2, XcmpComponentRead.Level.TypeDiscovery,
                XcmpComponentRead.ListStructure.Partition, ishPartitions, out numberOfFiles, out radioFilePath, progressIndicator).CodeplugData.TypeCounters;
        }

        /// <summary>
        /// This method is used to perform item level change discovery of Partitions
        /// </summary>
        public List<ItemLevelChangeDiscovery> ItemLevelChangeDiscoveryInPartitions(IEnumerable<ushort> ishPartitions, out string radioFilePath, IProgressIndicator progressIndicator)
        {
            uint numberOfFiles = 0;
            return ReadComponent(XcmpComponentRead.ComponentType.Codeplug, 2, XcmpComponentRead.Level.IdDiscovery,
                XcmpComponentRead.ListStructure.Partition, ishPartitions, out numberOfFiles, out radioFilePath, progressIndicator).CodeplugData.IDCounters;
        }

        /// <summary>
        /// This method is used to perform item level change discovery
        /// </summary>
        public List<ItemLevelChangeDiscovery> ItemLevelChangeDiscovery(IEnumerable<XcmpComponentTypeIdPair> typeIdPairs,
            out string radioFilePath, IProgressIndicator progressIndicator)
        {
            uint numberOfFiles = 0;
            return ReadComponent(XcmpComponentRead.ComponentType.Codeplug, 2,
                XcmpComponentRead.Level.IdDiscovery, XcmpComponentRead.ListStructure.TypeIdPair, typeIdPairs,
                out numberOfFiles, out radioFilePath, progressIndicator).CodeplugData.IDCounters;
        }

        /// <summary>
        /// This method is used to release one or more items out of the radio ram that are used during the update operation.
        /// </summary>
        public PbaObject ReadCodeplugItemsInPartitions(IEnumerable<ushort> partitions, IProgressIndicator progressIndicator)
        {
            uint numberOfFiles = 0;
            string filePath;
            return ReadComponent(XcmpComponentRead.ComponentType.Codeplug, 2,
                    XcmpComponentRead.Level.Item, XcmpComponentRead.ListStructure.Partition,
                    partitions, out numberOfFiles, out filePath, progressIndicator);
        }

        /// <summary>
        /// This method is used to release one or more items out of the radio ram that are used during the update operation.
        /// </summary>
        public PbaObject ReadCodeplugItemsByTypes(IEnumerable<ushort> ishTypes, IProgressIndicator progressIndicator)
        {
            uint numberOfFiles = 0;
            string filePath;
            return ReadComponent(XcmpComponentRead.ComponentType.Codeplug, 2,
                    XcmpComponentRead.Level.Item, XcmpComponentRead.ListStructure.TypeType, ishTypes, out numberOfFiles, out filePath, progressIndicator);
        }

        /// <summary>
        /// This method is used to release one or more items based on the given Ish Headers.
        /// </summary>
        /// <param name="ishHeaders">The Ish Headers.</param>
        /// <param name="radioFilePath">This will be output param and will provide the file path within radio.</param>
        /// <param name="progressIndicator">progress indicator reference</param>
        /// <returns>Collection of <see cref="IshItem"/>.</returns>
        public IshItemCollection ReadItemsByIshHeaders(IEnumerable<IshHeader> ishHeaders, out string radioFilePath, IProgressIndicator progressIndicator = null)
        {
            // construct the params to be used for Read Component operation
            IEnumerable<XcmpComponentTypeIdPair> typeIdCollection =
                ishHeaders.Select(x => new XcmpComponentTypeIdPair(x.IshType, x.IshID));

            return ReadCodeplugItems(typeIdCollection, out radioFilePath,
                progressIndicator).GetCodeplugInIshItemCollection();
        }

        /// <summary>
        /// This method is used to release one or more items out of the radio ram that are used during the update operation.
        /// </summary>
        public IshItemCollection ReadDifferetialCodeplugByIshTypes(IEnumerable<ushort> ishTypes, IProgressIndicator progressIndicator)
        {
            uint numberOfFiles = 0;
            string filePath;
            return ReadComponent(XcmpComponentRead.ComponentType.Codeplug, 2,
                    XcmpComponentRead.Level.DifferentialItem, XcmpComponentRead.ListStructure.TypeType,
                    ishTypes, out numberOfFiles, out filePath, progressIndicator).GetCodeplugInIshItemCollection();
        }

        /// <summary>
        /// This method is used to release one or more items out of the radio ram that are used during the update operation.
        /// </summary>
        public IshItemCollection ReadDifferetialCodeplugInPartitions(IEnumerable<ushort> partitions, IProgressIndicator progressIndicator)
        {
            uint numberOfFiles = 0;
            string filePath;
            return ReadComponent(XcmpComponentRead.ComponentType.Codeplug, 2,
                    XcmpComponentRead.Level.DifferentialItem, XcmpComponentRead.ListStructure.Partition,
                    partitions, out numberOfFiles, out filePath, progressIndicator).GetCodeplugInIshItemCollection();
        }

        /// <summary>
        /// This method is used to release one or more items out of the radio ram that are used during the update operation.
        /// </summary>
        /// <param name="items">the TypeIdPair of the items which to be read out of the radio ram.</param>
        public PbaObject ReadCodeplugItems(IEnumerable<XcmpComponentTypeIdPair> items, out string radioFilePath,
            IProgressIndicator progressIndicator)
        {
            uint numberOfFiles = 0;
            return ReadComponent(XcmpComponentRead.ComponentType.Codeplug, 2,
                XcmpComponentRead.Level.Item, XcmpComponentRead.ListStructure.TypeIdPair,
                items, out numberOfFiles, out radioFilePath, progressIndicator);
        }

        /// <summary>
        /// This method is used to read specified componenet list. Refer XCMP Specification - COMPONENT_READ  (04h)
        /// </summary>
        /// <param name="componentType">XCMP component type </param>
        /// <param name="componentInstance">Identifies a specific instance of the component for addressable components with multiple available instances.</param>
        /// <param name="level">Level of detail sought from responding node Component or File Level, not supported in PCR4000 Version 05.xx.xx and PCR4500 Version 09.xx </param>
        /// <param name="listStructure">List in the Component Structure.</param>
        /// <param name="componentItems">This could be ishtype, ishtype&amp;id pair or programming ishtype. Lenght is 2 bytes for ishtype and programming ishtype, its 4 bytes for ishtype&amp;id pair</param>
        /// <param name="numberOfFiles">Number of files present in requested directory relative to the SubComponent </param> 
        /// <param name="filePath">File path </param>
        private PbaObject ReadComponent(XcmpComponentRead.ComponentType componentType, ushort componentInstance,
            XcmpComponentRead.Level level, XcmpComponentRead.ListStructure listStructure, IEnumerable componentItems,
            out UInt32 numberOfFiles, out string filePath, IProgressIndicator progressIndicator)
        {
            // The per-request limit is rounded down to a whole number of list items so that no
            // item is split across two requests. For example, with m_MaxPacketSize 1000, a header
            // of 12 and items of 4 bytes: (1000 - 12) / 4 * 4 = 988.
            uint listItemLength = XcmpComponentRead.GetListItemLength(listStructure);
            uint allowedBytesCount = (uint)(m_MaxPacketSize - XcmpComponentRead.RequestHeaderLength) / listItemLength * listItemLength;

            byte[] componentBuffer = XcmpComponentRead.ConvertListItemToBytes(listStructure, componentItems);
            // The discovery request gets 10% of the progress and the later file read gets 90%.
            ReadComponent(componentType, componentInstance, level, listStructure, componentBuffer, allowedBytesCount,
                out numberOfFiles, out filePath, new IteratedProgressIndicator(progressIndicator, 0.1));

            // When the radio reports no files, an empty PbaObject is returned and no file read is
            // attempted.
            if (numberOfFiles == 0)
            {
                return new PbaObject();
            }

            // get the file from radio flash.
            string shortFileName = ((ushort)componentType).ToString(CultureInfo.InvariantCulture) + '_'
                + componentInstance.ToString(CultureInfo.InvariantCulture) + '_'
                + numberOfFiles.ToString(CultureInfo.InvariantCulture) + ".cmp";

            string fileNameInRadio = string.IsNullOrEmpty(filePath) ?
                shortFileName : (filePath + '/' + shortFileName);
            // The result file is always read from partition 0.
            ushort filePartition = 0;
            byte[] data;
            using (MemoryStream sourceMs = FileRead(filePartition, fileNameInRadio, new IteratedProgressIndicator(progressIndicator, 0.90)))
            {
                data = sourceMs.ToArray();
            }

            // The CRC byte order given to the constructor decides how the common file is parsed.
            return new PartitionCommonFile(IsCommonFileCrcBigEndian)
                .Deserialize(data);
        }

        /// <summary>
        /// Sends the list of items in one or more COMPONENT_READ requests, each at most
        /// allowedBytesCount bytes long. The list flag added to the list structure marks the
        /// request's place in the sequence: 64 for the first of several, 128 for a middle one, 192
        /// (0xC0) for the last of several, and 0 when the whole list fits in a single request. Only
        /// the reply to the last or single request sets numberOfFiles and filePath. An empty buffer
        /// sends nothing and leaves both outputs at 0 and empty.
        /// </summary>
        private void ReadComponent(XcmpComponentRead.ComponentType componentType, ushort componentInstance,
            XcmpComponentRead.Level level, XcmpComponentRead.ListStructure listStructure, byte[] componentBuffer,
            uint allowedBytesCount, out UInt32 numberOfFiles, out string filePath, IProgressIndicator progressIndicator)
        {
            numberOfFiles = 0;
            filePath = string.Empty;

            byte listStartEndItems = 64;
            int index = 0;
            int remainSize = 0;
            while (index < componentBuffer.Length)
            {
                // The comparison is strict, so a list that exactly fills allowedBytesCount goes
                // out as a single request with flag 0 rather than as a first request with flag 64.
                // For example, with allowedBytesCount 988, a buffer of 2000 bytes is sent as 988
                // (flag 64), 988 (flag 128) and 24 (flag 192).
                if ((index + allowedBytesCount) < componentBuffer.Length)
                {
                    listStartEndItems = (index == 0) ? (byte)64 : (byte)128;
                    remainSize = (int)allowedBytesCount;
                }
                else
                {
                    listStartEndItems = (index == 0) ? (byte)0 : (byte)192;
                    remainSize = (componentBuffer.Length - index);
                }

                XcmpComponentRead compReadCmd = new XcmpComponentRead((ushort)componentType, componentInstance, level,
                    (byte)(listStartEndItems + listStructure),
                    remainSize > 0 ? componentBuffer.Skip(index).Take(remainSize).ToArray() : null
                    );
                m_RcmpWrapper.SendAndReceiveMessage(compReadCmd);

                if (compReadCmd.ReplyResult == RcmpReplyResult.Success)
                {
                    // Earlier replies in a multi-request sequence only acknowledge their part of
                    // the list. The file count and path come from the final reply.
                    if (listStartEndItems == 0xC0 || listStartEndItems == 0)
                    {
                        numberOfFiles = compReadCmd.NumberOfFiles;
                        // The path arrives padded with NULs, and they are trimmed from both ends
                        // before the path is joined with the file name in ReadComponent.
                        filePath = Encoding.UTF8.GetString(compReadCmd.Information).Trim('\0');
                    }
                }
                else
                {

                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.ReadRadioInformationError);
                }

                index += remainSize;

                if (progressIndicator != null)
                {
                    // Progress is measured against the whole buffer, so the increments add up to
                    // 1.0 of the indicator it was given, which is the 10% share wrapped by the
                    // caller.
                    progressIndicator.IncreaseProcess((double)remainSize / componentBuffer.Length);
                }
            }
        }

        /// <summary>
        /// This method sends session command to the radio.
        /// </summary>
        /// <param name="actions">Opeartion actions like start programing session,enter programming session</param>
        /// <param name="sessionID">Session id can be value from 0x0001 to 0x7FFF</param>
        /// <param name="performedActions">Completed operation as return</param>
        public void ComponentSession(ushort actions, ushort sessionID, out ushort performedActions, out ushort currentSessionId)
        {
            XcmpComponentSession rcmpComponentSession = new XcmpComponentSession(actions, sessionID);
            try
            {
                m_RcmpWrapper.SendAndReceiveMessage(rcmpComponentSession);
            }

            catch (CommonException ex)
            {
                TraceLogger.Instance.WriteError("Exception on session command: " + ex.Message);
                throw;
            }

            catch (Exception e)
            {
                TraceLogger.Instance.WriteError("Exception on session command: " + e.Message);
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.PerformOTAOperationFail);
            }

            // These three action values are the only ones for which an UnrecognizedValue reply is
            // accepted. Such a reply also sets RetryDifferentialWriteNotSupported, which tells the
            // caller to fall back from a differential write to a full write.
            ushort sourceToSVCSession = 0x0420;
            ushort sourceToSVCRM = 0x0007;
            ushort sourceToRMSession = 0x0401;

            // For action 0x0401, a FirmwareError reply is also accepted, and the reply is stored
            // as if it had succeeded.
            if (rcmpComponentSession.ReplyResult == RcmpReplyResult.Success
                 || (rcmpComponentSession.ReplyResult == RcmpReplyResult.FirmwareError && actions == sourceToRMSession))
            {
                performedActions = rcmpComponentSession.CompletedActions;
                currentSessionId = rcmpComponentSession.ReplySessionId;
                // The latest accepted reply is kept in SessionCommandReply for callers to inspect.
                this.sessionCommandReply = rcmpComponentSession;
            }
            else if (rcmpComponentSession.ReplyResult == RcmpReplyResult.UnrecognizedValue)
            {
                if ((actions == sourceToRMSession)
                    || (actions == sourceToSVCRM)
                    || (actions == sourceToSVCSession))
                {
                    performedActions = rcmpComponentSession.CompletedActions;
                    currentSessionId = rcmpComponentSession.ReplySessionId;
                    this.sessionCommandReply = rcmpComponentSession;
                    // The flag is only ever set here. It is cleared only by the constructor or
                    // through the property setter.
                    this.RetryDifferentialWriteNotSupported = true;
                }
                else
                {
                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.PerformOTAOperationFail);
                }
            }
            else
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.PerformOTAOperationFail);
            }
        }

        /// <summary>
        /// Overload that also sends the previous session ID. Unlike the first overload, it lets
        /// transport exceptions pass through unchanged and does not accept FirmwareError. It does
        /// accept SessionMismatch for the three listed actions, which sets
        /// MisMatchedRadioAndRMSessionId.
        /// </summary>
        public void ComponentSession(ushort actions, ushort sessionID, ushort previousSessionID, out ushort performedActions, out ushort currentSessionId)
        {
            UInt32 uPreviousSessionID = (uint)previousSessionID;
            XcmpComponentSession rcmpComponentSession = new XcmpComponentSession(actions, sessionID, uPreviousSessionID);
            m_RcmpWrapper.SendAndReceiveMessage(rcmpComponentSession);

            ushort sourceToSVCSession = 0x0420;
            ushort sourceToSVCRM = 0x0007;
            ushort sourceToRMSession = 0x0401;

            if (rcmpComponentSession.ReplyResult == RcmpReplyResult.Success)
            {
                performedActions = rcmpComponentSession.CompletedActions;
                currentSessionId = rcmpComponentSession.ReplySessionId;
                this.sessionCommandReply = rcmpComponentSession;
            }
            else if (rcmpComponentSession.ReplyResult == RcmpReplyResult.UnrecognizedValue
                && ((actions == sourceToRMSession)
                    || (actions == sourceToSVCRM)
                    || (actions == sourceToSVCSession)))
            {
                performedActions = rcmpComponentSession.CompletedActions;
                currentSessionId = rcmpComponentSession.ReplySessionId;
                this.sessionCommandReply = rcmpComponentSession;
                this.RetryDifferentialWriteNotSupported = true;
            }
            else if (rcmpComponentSession.ReplyResult == RcmpReplyResult.SessionMismatch
                && ((actions == sourceToRMSession)
                    || (actions == sourceToSVCRM)
                    || (actions == sourceToSVCSession)))
            {
                performedActions = rcmpComponentSession.CompletedActions;
                currentSessionId = rcmpComponentSession.ReplySessionId;
                this.sessionCommandReply = rcmpComponentSession;
                // This tells the caller that the radio's session and the RM session differ. Like
                // the other flag, it is never cleared here.
                this.MisMatchedRadioAndRMSessionId = true;
            }
            else
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.PerformOTAOperationFail);
            }
        }

        /// <summary>
        /// This radio session command is added specifically for the case where the radio is programmed in programming mode
        /// so that all the data goes through LP radio in IPSC to the repeater which actually owns the data
        /// this method will by pass the FINITE program mode check in the radio as the radio should also send the data to repeater in case it
        /// is connected to LP radio and not be denied with invalid session id
        /// </summary>
        /// <param name="currentSessionID"></param>
        /// <param name="previousSessionID"></param>
        /// <param name="isRead"></param>
        public bool StartOtapSession(ushort currentSessionID, ushort previousSessionID, bool isRead)
        {
            //Send the start/end session command to the radio
            ushort requestedOperation = 0x0007;//0x0007 = start programming session + perform session start/end occur simultaneously + do not respond to this message
            // Reads keep 0x0007. Writes add 0x0200, giving 0x0207, so the radio accepts a
            // differential codeplug write.
            if (!isRead)
            {
                //0x0200 = write source is RM to enable differential codeplug write
                requestedOperation |= 0x0200;
            }
            XcmpComponentSession componentSection = new XcmpComponentSession(requestedOperation, currentSessionID, (uint)previousSessionID);
            m_RcmpWrapper.SendAndReceiveMessage(componentSection);

            // true means the session IDs matched. false means the radio reported a mismatch, and
            // the caller decides how to continue.
            if (componentSection.ReplyResult == RcmpReplyResult.Success)
            {
                TraceLogger.Instance.WriteVerbose("Start Otap session successfully and session matched. Current session id [{0}]; previous session id [{1}].", currentSessionID, previousSessionID);
                return true;
            }
            else if (componentSection.ReplyResult == RcmpReplyResult.SessionMismatch)
            {
                TraceLogger.Instance.WriteVerbose("Start Otap session successfully and session MIS-matched. Current session id [{0}]; previous session id [{1}].", currentSessionID, previousSessionID);
                return false;
            }
            else if ((componentSection.ReplyResult == RcmpReplyResult.LTONotExist)
                         || ((componentSection.ReplyResult == RcmpReplyResult.FirmwareError) && (currentSessionID == previousSessionID)))
            {
                TraceLogger.Instance.WriteError("Start Otap Session Error. Radio is processing a previous programming session and responses [{0}]", componentSection.ReplyResult.ToString());
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.RadioProgrammingOTA);
            }
            else
            {
                TraceLogger.Instance.WriteError("Start Otap Session Error. Radio responses [{0}]", componentSection.ReplyResult.ToString());
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.PerformOTAOperationFail);
            }
        }

        /// <summary>
        /// This method is used to close Programming session
        /// </summary>
        public void CloseOtapSession(ushort currentSessionID, bool isNomal)
        {
            ushort requestedOperation;

            // 0x0001 on its own closes the session. A normal close also sets 0x0004, giving
            // 0x0005.
            requestedOperation = 0x0001;
            if (isNomal)
            {
                requestedOperation |= 0x0004;
            }

            XcmpComponentSession rcmpComponentSession = new XcmpComponentSession(requestedOperation, currentSessionID);
            m_RcmpWrapper.SendAndReceiveMessage(rcmpComponentSession);

            if (rcmpComponentSession.ReplyResult != RcmpReplyResult.Success)
            {
                TraceLogger.Instance.WriteError("Close Otap Session Error. Radio responses [{0}]", rcmpComponentSession.ReplyResult.ToString());
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.PerformOTAOperationFail);
            }
            else
            {
                TraceLogger.Instance.WriteVerbose("Close Otap session id [{0}] successfully.", currentSessionID);
            }
        }

        /// <summary>
        /// This method is used to commit Programming session
        /// </summary>
        public void CommitOtapSession(ushort currentSessionID)
        {
            XcmpComponentSession rcmpComponentSession = new XcmpComponentSession((ushort)XcmpComponentSession.Actions.Deploy,
                currentSessionID);
            m_RcmpWrapper.SendAndReceiveMessage(rcmpComponentSession);
            if (rcmpComponentSession.ReplyResult != RcmpReplyResult.Success)
            {
                TraceLogger.Instance.WriteError("Commit Otap Session Error. Radio responses [{0}]", rcmpComponentSession.ReplyResult.ToString());
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.PerformOTAOperationFail);
            }
            else
            {
                TraceLogger.Instance.WriteVerbose("Commit Otap session id [{0}] successfully.", currentSessionID);
            }
        }

        /// <summary>
        /// This method is used to commit WiFi session
        /// </summary>
        public void CommitWiFiSession(ushort currentSessionID)
        {
            XcmpComponentSession rcmpComponentSession = new XcmpComponentSession((ushort)XcmpComponentSession.Actions.Deploy,
                currentSessionID);
            // A commit over Wi-Fi may take long, so the reply is awaited for up to 120 seconds.
            // CommitOtapSession keeps the default timeout.
            rcmpComponentSession.ReadTimeout = 120000;
            m_RcmpWrapper.SendAndReceiveMessage(rcmpComponentSession);
            if (rcmpComponentSession.ReplyResult != RcmpReplyResult.Success)
            {
                TraceLogger.Instance.WriteError("Commit WiFi Session Error. Radio responses [{0}]", rcmpComponentSession.ReplyResult.ToString());
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.PerformOTAOperationFail);
            }
            else
            {
                TraceLogger.Instance.WriteVerbose("Commit WiFi session id [{0}] successfully.", currentSessionID);
            }
        }

        /// <summary>
        /// This method is used to create Archive session
        /// </summary>
        public void CreateArchiveSession(ushort currentSessionID)
        {
            // Uses action 0x0401. A RequestedModeInvalid reply is also accepted as success and
            // logged as such.
            XcmpComponentSession rcmpComponentSession = new XcmpComponentSession((ushort)0x0401
                    , currentSessionID);
            m_RcmpWrapper.SendAndReceiveMessage(rcmpComponentSession);
            if (rcmpComponentSession.ReplyResult != RcmpReplyResult.Success && rcmpComponentSession.ReplyResult != RcmpReplyResult.RequestedModeInvalid)
            {
                TraceLogger.Instance.WriteError("Create Archive Session Error. Radio responses [{0}]", rcmpComponentSession.ReplyResult.ToString());
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.PerformOTAOperationFail);
            }
            else
            {
                TraceLogger.Instance.WriteVerbose("Create Archive session id [{0}] successfully.", currentSessionID);
            }
        }
        
        /// <summary>
        /// Gets the session command reply.
        /// </summary>
        /// <value>
        /// The session command reply.
        /// </value>
        public XcmpComponentSession SessionCommandReply
        {
            get
            {
                return sessionCommandReply;
            }
            set
            {
                this.sessionCommandReply = value;
            }
        }

        /// <summary>
        /// Gets or sets 
        /// This will be used to decide diff write or full write in otap operation 
        /// after failure during diff write 
        /// </summary>
        /// <value>
        /// <c>true</c> Retry diff wite need change to full write; <c>false</c>.
        /// </value>
        public bool RetryDifferentialWriteNotSupported
        {
            get
            {
                return retryDifferentialWriteNotSupported;
            }
            set
            {
                this.retryDifferentialWriteNotSupported = value;
            }
        }

        /// <summary>
        /// Gets or sets
        /// This will be used to decide diff write or full write in otap operation 
        /// during retry operation
        /// </summary>
        /// <value>
        /// <c>true</c> Retry diff wite need change to full write; <c>false</c>.
        /// </value>
        public bool MisMatchedRadioAndRMSessionId
        {
            get
            {
                return misMatchedRadioAndRMSessionId;
            }
            set
            {
                this.misMatchedRadioAndRMSessionId = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IOController"/> class.
        /// </summary>
        /// <param name="rcmpWrapper">The object of RCMP wrapper.</param>
        public IOController(IMessageExecutor rcmpWrapper, int maxPacketSize, bool isCommonFileCrcBigEndian)
        {
            if (rcmpWrapper == null)
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.NullParameter);
            }
            // A negative size is rejected; 0 is accepted. The same value becomes both the fixed
            // packet limit and the initial MaxDataTransferSize, and callers may change the latter
            // later.
            if (maxPacketSize < 0)
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.InvalidParameter);
            }
            

            m_RcmpWrapper = rcmpWrapper;
            m_MaxPacketSize = maxPacketSize;
            // Starts equal to the packet limit.
            this.MaxDataTransferSize = maxPacketSize;
            IsCommonFileCrcBigEndian = isCommonFileCrcBigEndian;
            // Both OTA fallback flags start cleared for each new controller.
            this.retryDifferentialWriteNotSupported = false;
            this.misMatchedRadioAndRMSessionId = false;
        }
    }
}
