using System;
using System.Collections.Generic;
using System.Linq;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.IshHandler;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.PCRRemoteProgramming;
using System.IO;

namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// Remote-programming sequencer that also reads back the device's main, security and tuner
    /// partition images and attaches them to the PBA.
    /// </summary>
    public class PCRRPFullCPSequenceManager: PCRRPSequenceManager
    {
        #region PCR fullCP mode

        private const int CodeplugPartitionNumber = 128;

        private readonly IntPtr ish = IntPtr.Zero; //< allocated handle for ISH data receive
        private readonly IntPtr ishMemory = IntPtr.Zero; //< pointer to allocated ISH data receive

        public PCRRPFullCPSequenceManager(PCRRPRcmpMessageExecutor messageExecutor, int maxDataPayload,
            IRadioCommand ioController, IIshHandler ishHandler) : base(messageExecutor, maxDataPayload, ioController, ishHandler)
        {
        }

        public override PbaObject ReadDevice(PbaObject referencePba, ushort sessionID, List<ushort> skippedIshTypes = null)
        {
            PbaObject fullCodeplugPba = new PbaObject();
            // create PBA for reading

            PbaObject readPBAForModeDetection = base.ReadDevice(referencePba, sessionID, skippedIshTypes);

            // The partition images are read after the base read and attached to its result.
            UpdateDeviceData updataData = GetCPPartitionsImage();

            readPBAForModeDetection.UpdateData = updataData;

            return readPBAForModeDetection;
        }

        /// <summary>
        /// -PSE partition from ISHRadio will be put into secData.
        /// -Radio Codeplug partition from ISHRadio will be put into codeplug variable in PackedData.
        /// </summary>
        /// <returns>Returns packed data object with SecData and communication data files.</returns>
        private PackedRadioData SyncCodeplug(PbaObject writePba)
        {
            //read codeplug from radio(in PPSE format)
            IshItemCollection radioIshItems = new IshItemCollection();
            IshHandler.ReadIshPartions(radioIshItems, ProductFamily.ReadPartitions.ToArray(),
                                             ProgressIndicator, null);

            //codeplug in PBA, which is in ppse format
            //we always include the coeplug data in the UpdateID1806HotFix, UpdatePartitionsRequest
            //radiocpdata will not be null and will only be inited by function GetCodeplugInIshItemCollection
            IshItemCollection PBACPCollection = writePba.GetCodeplugInIshItemCollection();

            List<IshHeader> ishTypeIDPariSetInRadio = new List<IshHeader>();
            radioIshItems.Headers.ToList().ForEach(header => { if (header.PartitionNumber == CodeplugPartitionNumber) { ishTypeIDPariSetInRadio.Add(header); } });

            //get items that are in the codeplug ISH, but not in the CP partition
            //remove it fro the radioIshItems
            GetIshItemsToDelete(writePba, ishTypeIDPariSetInRadio).ForEach(s => radioIshItems.Remove(s));

            //sync codeplug partition in radio ISH will codeplug PBA doesn't exist
            foreach(IshHeader header in PBACPCollection.Headers)
            {
                if(header.PartitionNumber == CodeplugPartitionNumber)
                {
                    IshItem item = PBACPCollection[header];
                    if(radioIshItems.ContainsHeader(header))
                    {
                        radioIshItems.Update(header, item);
                    }
                    else
                    {
                        radioIshItems.Add(header, item);
                    }
                }
            }

            PackedRadioData pd = new PackedRadioData();
            pd.Initialize(radioIshItems);
            //assign radio codeplug version, this will be used to determine whether this is a dual band codeplug
            pd.CPVersion = DeviceInfoFetcher.CodeplugVersion;
            return pd;
        }

        public override void UpdateDevice(PbaObject pbaObject, ushort sessionId, bool hostedDepotOperation)
        {
            // The package is validated before any data is written.
            WriteValidation(pbaObject);

            base.UpdateDevice(pbaObject, sessionId, hostedDepotOperation);
        }
        /// <summary>
        /// Encapsulates the logic needed to interface with the in/out PBA message protocol.
        /// </summary>
        /// <param name="writePBA">PBA object.</param>
        /// <param name="sessionID">A session ID for write activity.</param>
        /// <param name="pcrNewPassword">new password to be set to PCR device after update file completed</param>
        /// <returns>Output PBA object.</returns>
        public override PbaObject WriteDevice(PbaObject writePBA, ushort sessionID, string pcrNewPassword,
                bool hostedDepotOperation)
        {
            PackedRadioData radioCPData = null;
            
            if (ProgressIndicator != null)
            {
                ProgressIndicator.SetCurrentScope(0, 40);
            }

            radioCPData = SyncCodeplug(writePBA);

            if (ProgressIndicator != null)
            {
                ProgressIndicator.SetCurrentScope(41, 100);
            }

            PbaObject outputPba = base.WriteDevice(writePBA, sessionID, null, hostedDepotOperation);

            //create update data horizon this image if exists
            UpdateDeviceData updataData = GetCPPartitionsImage(true, pcrNewPassword);

            outputPba.UpdateData = updataData;

            if (radioCPData != null)
            {
                outputPba.CodeplugData = radioCPData;
            }

            return outputPba;
        }

        private UpdateDeviceData GetCPPartitionsImage()
        {
            return GetCPPartitionsImage(false, null);
        }
        
        private UpdateDeviceData GetCPPartitionsImage(bool CheckNewPassword, string pcrNewPassword)
        {
            UpdateDeviceData updataData = new UpdateDeviceData();
            // workShare only tracks the remaining share of progress; it is not used to scale
            // progress.
            double workShare = 1.0;

            if (ProgressIndicator != null)
            {
                ProgressIndicator.UpdateProgress(0.05, ProgressStatus.Uploading);
                workShare -= 0.05;
            }

            try
            {
                // The device must be in remote-programming mode before partition addresses are
                // looked up.
                SwitchRemoteDeviceToRPMode(CheckNewPassword, pcrNewPassword);

                //for single node device, TUNX, PSDX, SECX will be fetched
                PcrMemoryImage image = CreatePcrMemoryImageObject(RadioImage.UpdateFileType.MainPSDataFile, false);
                updataData.MemoryImages.Add(image);

                image = CreatePcrMemoryImageObject(RadioImage.UpdateFileType.SecDataFile, false);
                updataData.MemoryImages.Add(image);

                //don't remove ISH, remove it will cause addr misalign
                image = CreatePcrMemoryImageObject(RadioImage.UpdateFileType.TunerXPCode, false);
                updataData.MemoryImages.Add(image);

                if (ProgressIndicator != null)
                {
                    ProgressIndicator.IncreaseProcess(.25);
                    workShare -= 0.25;
                }

                if (IsDualDevice)
                {
                    // must set the client radio to the rx brick and process the image
                    // using the array updateDeviceData.RemoteSW expects the same thing
                    //the initial rx ccs wifi brick is remote
                    BootOperations.RemoteConnect(rxBrickAddr);

                    //for single node device, TUNX, PSDX, SECX will be fetched
                    image = CreatePcrMemoryImageObject(RadioImage.UpdateFileType.MainPSDataFile, true);
                    updataData.MemoryImages.Add(image);

                    image = CreatePcrMemoryImageObject(RadioImage.UpdateFileType.SecDataFile, true);
                    updataData.MemoryImages.Add(image);

                    //don't remove ISH, remove it will cause addr misalign
                    image = CreatePcrMemoryImageObject(RadioImage.UpdateFileType.TunerXPCode, true);
                    updataData.MemoryImages.Add(image);

                    BootOperations.RemoteDisconnect();
                }

                if (ProgressIndicator != null)
                {
                    ProgressIndicator.IncreaseProcess(.20);
                    workShare -= 0.20;
                }
            }
            catch (Exception)
            {
                // if this fails to work, we are dealing with a legacy device. For now, lets
                // not handle it. May need to prompt the customer that no options are selected.
                TraceLogger.Instance.WriteVerbose("RP: Issue for getting codeplug partition address.");
                // Any failure is rethrown after logging, so no partial image set is returned.
                throw;
            }

            //this function will work both on single and dual node radios
            ReadImage(updataData);

            //update progress
            if (ProgressIndicator != null)
            {
                ProgressIndicator.IncreaseProcess(.30);
                workShare -= 0.30;
            }

            //remove temp files in downloaded images
            foreach (PcrMemoryImage image in updataData.MemoryImages)
            {
                FileInfo fi = new FileInfo(image.FilePath);
                // Images of 2 GiB or more overflow this int cast.
                image.ImageSize = (int)fi.Length;
                image.fileData = new byte[image.ImageSize];
                FileStream fs = fi.OpenRead();

                // read entire file into buffer;
                fs.Read(image.fileData, 0, image.ImageSize);
                fs.Close();

                // remove temporary files now
                File.Delete(image.FilePath);
                image.FilePath = string.Empty;
            }

            if (ProgressIndicator != null)
            {
                ProgressIndicator.UpdateProgress(1.0, ProgressStatus.Uploading);
            }
            return updataData;
        }

        private PcrMemoryImage CreatePcrMemoryImageObject(RadioImage.UpdateFileType filetype, bool isRemoteBrick)
        {
            PcrMemoryImage image = new PcrMemoryImage();
            uint startAddr = 0;
            uint endAddr = 0;
            string path = System.IO.Path.GetTempPath();
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            image.FileType = filetype;
            // Start and end addresses come from the device and are narrowed to int; values above
            // int.MaxValue become negative.
            GetPtnStartEndAddress(PCRRPSequenceManager.GetPartitionIDFromImage(image), ref startAddr, ref endAddr);

            image.StartAddress = (int)startAddr;
            image.EndAddress = (int)endAddr;
            image.RemoteImage = isRemoteBrick;
            
            //create file for each memory image
            image.FilePath = path + Guid.NewGuid().ToString("D");
            return image;
        }
        #endregion
    }
}
