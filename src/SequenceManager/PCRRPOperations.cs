namespace Pritatro.Common.Communication.SequenceManager
{
    using Pritatro.Common.Communication.CommonUtil;
    using Pritatro.Common.Communication.Rcmp;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Threading;
    using Pritatro.Common.Communication.PCRRemoteProgramming;
    using Pritatro.Common.Communication.CompressionWrapper;
    using CommonCommunicationError;

    /// <summary>
    /// contains remote programming low level operations for portable radio
    /// </summary>
    internal class PCRRPOperations : PcrBootOperations, IPCRRPOperations, IDisposable
    {
        private readonly PCRRPRcmpMessageExecutor _messageExecutor;
        private string _fileId = string.Empty;
        private readonly AutoResetEvent _brdcstWaitHandle;

        private static readonly int OPERATION_DONE = 10000;
        private static readonly int OPERATION_FAILED = -1;
        private int _operationProgress;
        private readonly bool useCompress = true;

        private RcmpMemoryStreamReadBroadcast _msReadBroadcast;
        private RcmpMemoryStreamStatusBroadcast _msWriteStatusBroadcast;

        private XcmpPsdtAccessBroadcast _msPsdtAccessBroadcast;

        private readonly bool legacyUpdate = false; //using Rcmp proprietary commands for update

        /// <summary>
        /// constructor
        /// </summary>
        public PCRRPOperations(PcrRcmpMessageExecutor msgExecutor, int maxDataPayload) :
            base(msgExecutor, maxDataPayload)
        {
            _messageExecutor = msgExecutor as PCRRPRcmpMessageExecutor;
            _brdcstWaitHandle = new AutoResetEvent(false);
        }

        /// <summary>
        /// Perform the ReadMemory operation
        /// </summary>
        /// <param name="fileId">File ID</param>
        /// <param name="startAddress">Start Address</param>
        /// <param name="endAddress">End Address</param>
        /// <param name="filePath">SREC file to be created</param>
        /// <param name="progressIndicator"></param>
        /// <returns></returns>
        public void ReadMemory(string fileId, int startAddress, int endAddress, string filePath, IProgressIndicator progressIndicator)
        {
            if (endAddress <= startAddress || filePath == null)
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.ERR_PARAM_INVALID);
            }
            try
            {
                // Inclusive range: 0x1000 to 0x1FFF gives 4096 bytes.
                int fileSize = endAddress - startAddress + 1;
                byte[] dataBlock = _ReadMemory(fileId, startAddress, endAddress, progressIndicator);
                // The length check applies only to raw data. Compressed data is naturally shorter
                // than the address range.
                if (dataBlock == null || (!useCompress && dataBlock.Length < fileSize))
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.RP_READMEMORY_DATA_INVALID);
                }
                byte[] decompressedData;

                if (useCompress)
                {
                    UInt64 outsize = 0;
                    LZMAWrapper.DataDecompress(dataBlock, out decompressedData, ref outsize);
                }
                else
                {
                    decompressedData = dataBlock;
                }

                using (Srecord srecFile = new Srecord())
                {
                    byte[] pdata = decompressedData;
                    // The record length is taken from the requested range, not from the length of
                    // the decompressed data.
                    SrecData record = new SrecData((uint)fileSize, (uint)startAddress, pdata, SrecType.DataRecord16);
                    srecFile.DataRecords.Add(record);
                    WriteRecordsToFile(srecFile.DataRecords, filePath);
                }
            }
            catch (Common.CustomException.CommonException commonException)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.RP_READMEMORY_FAILED, commonException);
            }
        }

        /// <summary>
        /// do reading memory
        /// </summary>
        /// <param name="fileId">File ID</param>
        /// <param name="startAddress">start address</param>
        /// <param name="endAddress">end address</param>
        /// <param name="progressIndicator"> progress indicator</param>
        /// <returns></returns>
        private byte[] _ReadMemory(string fileId, int startAddress, int endAddress, IProgressIndicator progressIndicator)
        {
            // The handler is attached before the request goes out, so the first broadcast cannot
            // arrive before anyone is listening.
            ResetBroadcastReceiveEnvironment();

            // Register message reception handler
            _messageExecutor.BroadcastDataMessageReceived += ReadMemory_BroadcastDataMessageReceived;

            // Read Memory Start
            RcmpMemoryStreamRead rcmpMSRead = new RcmpMemoryStreamRead(fileId);
            _messageExecutor.SendAndReceiveMessage(rcmpMSRead);

            if (rcmpMSRead.ReplyResult == RcmpReplyResult.RPLY_SUCCESS)
            {
                //From Firmware:
                //In order to support DeviceHandler streaming messages from XCMP, RM will send an empty success reply to MM, and set up the streaming and then return a streaming success reply through the callback function of StreamingReplyClientRsp() in DeviceClient.cs file when the RM is moving from the ParamDownload_ACK state to the ParamDownload_Streaming state. (v2.1.17.2.104)
                //So the WaitOnBackground operation waits for the first progress update from the firmware, and this would mean that read memory operation has started at the firmware, after that the MM waits for the frequent update from firmware to know the progress of the read memory operation at the firmware. 

                // Wait for Background operation to complete
                if (WaitOnBackgroundOperation(progressIndicator))
                {
                    // The broadcast object is replaced on every message, so this returns the block
                    // from the last decoded broadcast.
                    return _msReadBroadcast.DataBlock;
                }

                _messageExecutor.BroadcastDataMessageReceived -= ReadMemory_BroadcastDataMessageReceived;
                throw new CommonCommunicationException(CommonCommunicationErrorCode.RP_READFILE_FAILED);
            }

            // A rejected request detaches the read handler before failing.
            _messageExecutor.BroadcastDataMessageReceived -= ReadMemory_BroadcastDataMessageReceived;
            throw new CommonCommunicationException(CommonCommunicationErrorCode.RP_READFILE_FAILED);
        }

        /// <summary>
        /// Perform a RM Reorganization
        /// </summary>
        /// <param name="progressIndicator"></param>
        public void SendImageReorg(IProgressIndicator progressIndicator)
        {
            ImageReorgMessage(progressIndicator);
        }

        private void ImageReorgMessage(IProgressIndicator progressIndicator)
        {
            ResetBroadcastReceiveEnvironment();

            _messageExecutor.BroadcastDataMessageReceived += ImageReorgBrodcastDataMessageRecived;
            if (!WaitOnBackgroundOperation(progressIndicator))
            {
                _messageExecutor.BroadcastDataMessageReceived -= ImageReorgBrodcastDataMessageRecived;
                throw new CommonCommunicationException(CommonCommunicationErrorCode.RP_APC_UPGRADE_FAILURE);
            }
        }

        private void ImageReorgBrodcastDataMessageRecived(object sender, EventArgs e)
        {
            _msPsdtAccessBroadcast = new XcmpPsdtAccessBroadcast();
            try
            {
                _msPsdtAccessBroadcast.DecodeReplyMessage((e as RnlBrdcstMsgEventArgs).packet.payload, 0, (int)(e as RnlBrdcstMsgEventArgs).packet.payloadLength);

                //Check if operation is completed 
                if (_msPsdtAccessBroadcast.Status == XcmpPsdtAccessBroadcast.PsdtAccessBroadcastStatus.SUCCESS &&
                    _msPsdtAccessBroadcast.CompletionPrecentage == 100)
                {
                    _operationProgress = OPERATION_DONE;
                }
                else if (_msPsdtAccessBroadcast.Status == XcmpPsdtAccessBroadcast.PsdtAccessBroadcastStatus.IN_PROGRESS)
                {
                    // Reorganization in progress is scaled to 90% of the range, so the bar never
                    // reaches 100 before SUCCESS arrives. For example, a reported 50% becomes 45.
                    _operationProgress = (int)(_msPsdtAccessBroadcast.CompletionPrecentage * 0.9);
                }
                else
                {
                    _operationProgress = OPERATION_FAILED;
                    TraceLogger.Instance.WriteVerbose("RP:PSDT Reorg...status={0}, progress={1}.",
                    _msPsdtAccessBroadcast.Status.ToString(),
                    _msPsdtAccessBroadcast.CompletionPrecentage);
                }

                TraceLogger.Instance.WriteVerbose("RP:PSDT Reorg...status={0}, progress={1}, whole_progress={2}.",
                    _msPsdtAccessBroadcast.Status.ToString(),
                    _msPsdtAccessBroadcast.CompletionPrecentage,
                    _operationProgress);
            }
            catch (Exception)
            {
                _operationProgress = OPERATION_FAILED;
                throw;
            }
            finally
            {
                // The handle is set even when decoding throws, so the waiting loop wakes and reads
                // OPERATION_FAILED instead of waiting out the timeout.
                _brdcstWaitHandle.Set();

                // The handler stays subscribed through intermediate updates and detaches only on a
                // terminal state. Otherwise later progress broadcasts would be missed.
                if ((_operationProgress == OPERATION_DONE) || (_operationProgress == OPERATION_FAILED))
                {
                    _messageExecutor.BroadcastDataMessageReceived -= ImageReorgBrodcastDataMessageRecived;
                }
            }
        }


        private void ReadMemory_BroadcastDataMessageReceived(object sender, EventArgs e)
        {
            // The file ID passed here is only a placeholder for decoding; the received message's
            // own content fills the object.
            _msReadBroadcast = new RcmpMemoryStreamReadBroadcast("\0\0\0\0");
            try
            {
                _msReadBroadcast.DecodeReplyMessage((e as RnlBrdcstMsgEventArgs).packet.payload, 0, (int)(e as RnlBrdcstMsgEventArgs).packet.payloadLength);
                // Reading finishes on the first broadcast: that single message carries the whole
                // data block. So the handler always detaches after one message.
                _operationProgress = OPERATION_DONE;
            }
            catch (Exception)
            {
                _operationProgress = OPERATION_FAILED;
                throw;
            }
            finally
            {
                _brdcstWaitHandle.Set();
                _messageExecutor.BroadcastDataMessageReceived -= ReadMemory_BroadcastDataMessageReceived;
            }
        }

        private delegate bool UpdateProgressDelegate(IProgressIndicator progressIndicator);

        private bool WaitOnBackgroundOperation(IProgressIndicator ProgressIndicator)
        {
            UpdateProgressDelegate dlgateUpdateProgress = (IProgressIndicator progressIndicator) => {
                // Each broadcast handler sets the handle once per decoded message, so every wake
                // here is one progress update. A gap longer than RPWriteProgressUpdateTimeout with
                // no broadcast ends the loop and counts as failure.
                while (_brdcstWaitHandle.WaitOne(PCRRPConstants.RPWriteProgressUpdateTimeout))
                {
                    _brdcstWaitHandle.Reset();
                    // OPERATION_DONE (10000) and OPERATION_FAILED (-1) lie outside the 0..100
                    // percentage range, so a real progress value can never be taken for a terminal
                    // state.
                    if (_operationProgress == OPERATION_DONE || _operationProgress == OPERATION_FAILED)
                    {
                        return _operationProgress == OPERATION_DONE;
                    }
                    else
                    {
                        // Progress is held as a whole percentage, so 45 becomes 0.45 for the
                        // indicator.
                        progressIndicator.UpdateProgress((double)_operationProgress / 100.0);
                    }
                }

                // Reached only on timeout. The result is forced to failure so a late broadcast
                // cannot turn this wait into success.
                _brdcstWaitHandle.Reset(); //reset the handle if for any reason we get untriggered
                _operationProgress = OPERATION_FAILED;
                return _operationProgress == OPERATION_DONE;
            };

            // The polling loop runs on a thread-pool thread through the delegate's asynchronous
            // invoke, but the caller still blocks on AsyncWaitHandle until it ends. The method
            // stays synchronous for its caller.
            IAsyncResult ar = dlgateUpdateProgress.BeginInvoke(ProgressIndicator, null, null); //wait in thread, for updating the reading progress, otherwise the indicator UI freezes..
            ar.AsyncWaitHandle.WaitOne();
            // EndInvoke hands back the loop's result and rethrows any exception raised inside the
            // loop, such as one from UpdateProgress.
            return dlgateUpdateProgress.EndInvoke(ar);
        }

        /// <summary>
        /// Write each file one by one
        /// </summary>
        /// <param name="imageFileInfoList"></param>
        /// <param name="ramAddressArray"></param>
        /// <param name="flashAddressArray"></param>
        /// <param name="payloadSizeArray"></param>
        /// <param name="repeaterDataObjectsFlashed"></param>
        /// <param name="dualBrick"></param>
        /// <param name="fileCount"></param>
        /// <param name="progressData"></param>
        /// <param name="ProgressIndicator"></param>
        internal override void WriteFiles(List<PCRImageFileInfo> imageFileInfoList, ref ArrayList ramAddressArray, ref ArrayList flashAddressArray, ref ArrayList payloadSizeArray, ref List<RamDataObjectInfo> repeaterDataObjectsFlashed, bool dualBrick, int fileCount, ProgressInfoObject progressData, IProgressIndicator ProgressIndicator)
        {
            // All paths are checked before any image is sent, so an invalid entry cannot leave the
            // radio half-written.
            foreach (PCRImageFileInfo imgInfo in imageFileInfoList)
            {
                if (string.IsNullOrEmpty(imgInfo.ImageFilePath))
                {
                    throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.ERR_PARAM_INVALID);
                }
            }

            int currentProgress = progressData.startScope;
            foreach (PCRImageFileInfo imgInfo in imageFileInfoList)
            {
                // Each image gets an equal slice of the overall bar, starting at startScope. For
                // example, a start of 20 with 10 per image gives 20–30, then 30–40.
                ProgressIndicator.SetCurrentScope(currentProgress, currentProgress + progressData.percentPerOperation);
                ProgressIndicator.UpdateProgress(0.0d, ProgressStatus.PreparingToDownload);
                WriteFile(imgInfo.ImageFilePath, imgInfo.ImageFileId, ProgressIndicator);
                //image list is include standalone component images, only need to flash once
                currentProgress += progressData.percentPerOperation;
            }
        }

        /// <summary>
        /// Write the data out to the device
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <param name="fileId">File ID</param>
        /// <param name="ProgressIndicator">Progress indicator</param>
        private void WriteFile(string fileName, string fileId, IProgressIndicator ProgressIndicator)
        {
            if (!legacyUpdate)
            {
                SrecDataCollection dataRecords = LoadValidateSrecFile(fileName).DataRecords;

                //calculate total data length for each file
                int totalLen = 0;
                // Each non-empty record takes its data plus a block header in the packed buffer.
                // For example, two 256-byte records give 2 × (256 + DataBlockHdrSize).
                foreach (SrecData record in dataRecords)
                {
                    if (record.DataLen > 0)
                    {
                        totalLen += (int)record.DataLen + MemoryStreamDataBlock.DataBlockHdrSize;
                    }
                }

                uint numOfDataBlk = 0;
                int offset = 0;
                int subTotal = 0;
                byte[] uncompress = new byte[totalLen];

                foreach (SrecData record in dataRecords)
                {
                    uint address = record.Address;
                    byte[] pdata = record.GetData();
                    // Empty records are allowed only as start-address records, which carry no
                    // payload. Any other empty record aborts the upgrade.
                    if (pdata == null || record.DataLen == 0)
                    {
                        if (!((record.Type == SrecType.StartAddress16) ||
                            (record.Type == SrecType.StartAddress24) ||
                            (record.Type == SrecType.StartAddress32)))
                        {
                            throw new CommonCommunicationException(CommonCommunicationErrorCode.RP_APC_UPGRADE_FAILURE);
                        }
                        continue;
                    }

                    MemoryStreamDataBlock dblk = new MemoryStreamDataBlock(address, record.DataLen, pdata);
                    // Pack returns the number of bytes it wrote, so blocks are laid end to end.
                    // The sum must match totalLen, because only non-empty records were counted.
                    subTotal = dblk.Pack(uncompress, offset);
                    offset += subTotal;
                    numOfDataBlk++;
                }

                if (useCompress) //for RDT, doesn't support compression
                {
                    int store = 64 * 1024; //64k is a good number
                    // The output buffer allows for data that does not compress: about 5% growth
                    // plus 64 KB. For example, 1,000,000 bytes gives 1,050,000 + 65,536.
                    int outbuflen = totalLen / 20 * 21 + store;
                    byte[] outbuf = new byte[outbuflen];
                    //initialize the bufer size as the length of outbuf
                    UInt64 outsize = (UInt64)outbuflen;

                    LZMAWrapper.DataCompress(uncompress, outbuf, ref outsize, store);
                    _WriteMemory(fileId, numOfDataBlk, outbuf.Take((int)outsize).ToArray(), ProgressIndicator);

                }
                else
                {
                    _WriteMemory(fileId, numOfDataBlk, uncompress, ProgressIndicator);
                }
                ProgressIndicator.UpdateProgress(1.0d, ProgressStatus.PreparingToDownload);
            }
        }
        
        private void _WriteMemory(string fileID, uint numOfDataBlk, byte[] Data, IProgressIndicator ProgressIndicator)
        {
            //Reset broadcast receive environment
            ResetBroadcastReceiveEnvironment();

            // Register message reception handler
            _messageExecutor.BroadcastDataMessageReceived += WriteMemory_BroadcastStatusMessageReceived;
            _fileId = fileID;

            TraceLogger.Instance.WriteVerbose("RP-Write Start - fileId:{0} size:{1}.", fileID, Data.Length.ToString());

            //Write Memory Start
            RcmpMemoryStreamWrite rcmpMSWrite = new RcmpMemoryStreamWrite(fileID, (uint)Data.Length);
            _messageExecutor.SendAndReceiveMessage(rcmpMSWrite);
            if (rcmpMSWrite.ReplyResult == RcmpReplyResult.RPLY_SUCCESS)
            {
                //Send data blocks
                RcmpMemoryStreamWriteBroadcast rcmpMSBroadcast = new RcmpMemoryStreamWriteBroadcast(fileID, numOfDataBlk, Data);
                // The data broadcast gets no direct reply. Completion is reported only through
                // status broadcasts, which WaitOnBackgroundOperation collects.
                rcmpMSBroadcast.hasReply = false;
                _messageExecutor.SendAndReceiveMessage(rcmpMSBroadcast);

                if (rcmpMSBroadcast.ReplyResult == RcmpReplyResult.RPLY_SUCCESS)
                {
                    // Wait for Background operation to complete
                    if (WaitOnBackgroundOperation(ProgressIndicator))
                    {
                        TraceLogger.Instance.WriteVerbose("RP-Write File Done. ");
                        return;
                    }
                }
            }
            _messageExecutor.BroadcastDataMessageReceived -= WriteMemory_BroadcastStatusMessageReceived;
            throw new CommonCommunicationException(CommonCommunicationErrorCode.RP_APC_UPGRADE_FAILURE);
        }

        /// <summary>
        /// Handle Write Memory Reply
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WriteMemory_BroadcastStatusMessageReceived(object sender, EventArgs e)
        {
            _msWriteStatusBroadcast = new RcmpMemoryStreamStatusBroadcast("FILE");
            byte[] msgbuf = (e as RnlBrdcstMsgEventArgs).packet.payload;
            try
            {
                _msWriteStatusBroadcast.DecodeReplyMessage((e as RnlBrdcstMsgEventArgs).packet.payload, 0, (int)(e as RnlBrdcstMsgEventArgs).packet.payloadLength);

                //Check if operation is completed
                if (_msWriteStatusBroadcast.Status == MemoryStreamStatus.STATUS_SUCCESS
                    && _msWriteStatusBroadcast.Progress == 100
                    && _msWriteStatusBroadcast.FILEID == _fileId)
                {
                    _operationProgress = OPERATION_DONE;
                }
                else if (_msWriteStatusBroadcast.Status == MemoryStreamStatus.STATUS_OUT_OF_RANGE
                    || _msWriteStatusBroadcast.Status == MemoryStreamStatus.STATUS_MALLOC_ERR)
                {
                    _operationProgress = OPERATION_FAILED;
                    TraceLogger.Instance.WriteVerbose("RP: Broadcast writing...status={0}, progress={1}.",
                        _msWriteStatusBroadcast.Status.ToString(),
                        _msWriteStatusBroadcast.Progress);
                }
                else
                {
                    // Any other status leaves the previous progress value unchanged, and the
                    // waiter is still signalled below.
                    if (_msWriteStatusBroadcast.Status == MemoryStreamStatus.STATUS_WRITE)
                    {
                        // Writing to radio RAM covers the first (1 - FLASH_PROGRESS_PROPORTION) of
                        // the bar, and flashing covers the rest. For example, with a proportion of
                        // 0.5, RAM at 40% gives 20, and flash at 40% gives 50 + 20 = 70.
                        _operationProgress = (int)(_msWriteStatusBroadcast.Progress * (1 - RcmpMemoryStreamStatusBroadcast.FLASH_PROGRESS_PROPORTION)); 
                    }
                    else if (_msWriteStatusBroadcast.Status == MemoryStreamStatus.STATUS_FLASH_WRITE)//flashing in progress
                    {
                        _operationProgress = (int)(100 * (1 - RcmpMemoryStreamStatusBroadcast.FLASH_PROGRESS_PROPORTION))    //progress for writing to radio RAM
                            + (int)(_msWriteStatusBroadcast.Progress * RcmpMemoryStreamStatusBroadcast.FLASH_PROGRESS_PROPORTION); //progress for writing to flash
                    }

                    TraceLogger.Instance.WriteVerbose("RP: Broadcast writing...status={0}, progress={1}, whole_progress={2}.",
                        _msWriteStatusBroadcast.Status.ToString(),
                        _msWriteStatusBroadcast.Progress,
                        _operationProgress);
                }

            }
            catch (Exception)
            {
                _operationProgress = OPERATION_FAILED;
                throw;
            }
            finally
            {
                _brdcstWaitHandle.Set();

                if ((_operationProgress == OPERATION_DONE) || (_operationProgress == OPERATION_FAILED))
                {
                    _messageExecutor.BroadcastDataMessageReceived -= WriteMemory_BroadcastStatusMessageReceived;
                }
            }
        }

        private void ResetBroadcastReceiveEnvironment()
        {
            // This must run before the handler is subscribed and the request is sent. A broadcast
            // arriving earlier would otherwise be lost to the reset or mixed with the previous
            // operation's state.
            _operationProgress = 0;
            _fileId = string.Empty;
            _brdcstWaitHandle.Reset();
            _msWriteStatusBroadcast = null;
            _msReadBroadcast = null;
        }

        /// <summary>
        /// load a S record file, from the local disk, and parsing them out
        /// </summary>
        /// <param name="srecFile">srec file path</param>
        /// <returns>successfully read, return value would be non-null object
        /// read failed, return null
        /// </returns>
        protected override Srecord LoadValidateSrecFile(string srecFile)
        {
            if (string.IsNullOrEmpty(srecFile))
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.RP_INVALID_SRECFILE);
            }

            Srecord srecData = null;
            Srecord unusedSRec = null;

            try
            {
                FileInfo fileInfo = new FileInfo(srecFile);
                unusedSRec = new Srecord();

                unusedSRec.LoadSrecordData(srecFile, (int)fileInfo.Length, false);

                SrecDataCollection dataRecords = unusedSRec.DataRecords;

                int lineCount = dataRecords.Count;
                // Count is read before the null check, so a null collection would throw before
                // reaching that check.
                if (dataRecords == null || lineCount == 0)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.RP_INVALID_SRECFILE);
                }
                // Ownership moves to the caller only after validation. Clearing the local stops
                // the finally block from disposing the returned object.
                srecData = unusedSRec;
                unusedSRec = null;
            }
            finally
            {
                if (unusedSRec != null)
                    unusedSRec.Dispose();
            }
            return srecData;
        }

        /// <summary>
        /// Connect to the XNL device originated from PCR device
        /// </summary>
        /// <param name="deviceID"></param>
        internal override void RemoteConnect(ushort deviceID)
        {
            if (!legacyUpdate)
            {
                base.RemoteConnect(deviceID); 
            }
        }

        /// <summary>
        /// Terminate the XNL channel to PCR radio
        /// </summary>
        internal override void RemoteDisconnect()
        {
            if (!legacyUpdate)
            {
                base.RemoteDisconnect();
            }
        }

        /// <summary>
        /// Discover target devices. Only available on EHA xnl interface.
        /// </summary>
        internal override ushort DiscoverRemoteDevice()
        {
            ushort receiveDevId = 0;

            if (legacyUpdate)
            {
                // Zero is returned as the receiver ID when no real device ID is discovered.
                return receiveDevId;//incase no real dev id is available, add 0x0000 receiver ID
            }
            return base.DiscoverRemoteDevice();
        }

        /// <summary>
        /// PCR510 13 Feb: FEA
        /// Once ESN num is set, set the RM into Image Symmetry mode.
        /// 
        /// From FEA, to SYMMETRY emeory device, it says
        /// RM has Write change control: SYMMETRY_STAGE and devStageSwitchStatus = DEVICE_UPGRADE_INITIATED
        /// RM to return 0 to MM, otherwise, return NAK
        /// RM transition to SYMMETRY_STAGE and return 0 to MM
        /// </summary>
        internal override void BootDuplicateSetup()
        {
            if (!legacyUpdate)
            {
                base.BootDuplicateSetup();
            }
        }

        /// <summary>
        /// to disable image symmetry functionality on the radio
        /// </summary>
        internal override void BootDuplicateDisable()
        {
            if (!legacyUpdate)
            {
                base.BootDuplicateDisable();
            }
        }

        /// <summary>
        /// Over here we do the NVM Image stage switch as part of COMMIT
        /// </summary>
        /// <param name="RamAddressArray">RAM addresses</param>
        /// <param name="FlashAddressArray">Flash Addresses</param>
        /// <param name="PayloadSizeArray">payload sizes</param>
        /// <param name="FPGAType">FPGA type present in the file array</param>
        /// <param name="ProgressIndicator">progress indicator </param>
        internal override void BootCommit(uint[] RamAddressArray, uint[] FlashAddressArray, uint[] PayloadSizeArray, BootCommitFunctionType FPGAType, IProgressIndicator ProgressIndicator)
        {
            if (!legacyUpdate)
            {
                // The commit sends only the stage-switch control. The address, size and FPGA
                // arguments are not used on this path.
                XcmpRadioUpdateControl rcmpControl = new XcmpRadioUpdateControl(UpdateControlAction.RP_SYMMETRY_STAGE_SWITCH, 0);
                _messageExecutor.SendAndReceiveMessage(rcmpControl);
            }
        }

        /// <summary>
        /// the radio will restart after this call
        /// </summary>
        internal override void ResetRadioNormal()
        {
            if (!legacyUpdate)
            {
                base.ResetRadioNormal();
            }
        }

        public void EnableDecompression()
        {
            // 0x01 switches the radio's decompression on; DisableDecompression sends 0x00 with the
            // same action.
            byte comp = 0x01; //enable decompression
            XcmpRadioUpdateControl ctlMesg = new XcmpRadioUpdateControl(UpdateControlAction.RP_COMPRESSION_FLAG, comp);
            _messageExecutor.SendAndReceiveMessage(ctlMesg);
        }

        void DisableDecompression()
        {
            byte comp = 0x00; //disable decompression
            XcmpRadioUpdateControl ctlMesg = new XcmpRadioUpdateControl(UpdateControlAction.RP_COMPRESSION_FLAG, comp);
            _messageExecutor.SendAndReceiveMessage(ctlMesg);
        }

        #region IDisposable Members

        protected virtual void Dispose(bool disposing)
        {
            if (!m_IsDisposed)
            {
                if (disposing)
                {
                    if (_brdcstWaitHandle != null)
                    {
                        // Close and Dispose release the same wait handle, and the flag makes
                        // repeated Dispose calls harmless.
                        _brdcstWaitHandle.Close();
                        _brdcstWaitHandle.Dispose();
                    }
                }

                m_IsDisposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put clean-up code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        private bool m_IsDisposed;
    }
}
