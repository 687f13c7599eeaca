/*
 * Drives RP-mode file sequences for PCR devices on top of PcrDeviceUpdateFileSequencer. It adds RP
 * credentials, a network-layer pipe and a huge-transfer mode to the base update, read and close
 * steps. UpdateDevice and ReadImage set the RP flag before delegating to the base, and
 * UpdateDevice also switches huge mode on for the length of the base update. CloseSession clears
 * the flag and the stored credentials. The isHugeMode field, changed by SwitchHugeTransferMode,
 * decides which size UpdateMaxDataTransferSize applies, while SyncCodeplug merges the codeplug
 * partition of a PBA into the partitions read from the radio and returns them packed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.IshHandler;
using GeneralError;
using Pritatro.Common.Communication;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.PCRRemoteProgramming;

namespace Pritatro.Common.Communication.SequenceManager
{
    public class PCRRPFileSequenceManager: PcrDeviceUpdateFileSequencer
    {
        /// <summary>
        /// Partition number that marks codeplug items; SyncCodeplug only removes or overwrites
        /// headers that carry this number.
        /// </summary>
        private const int CodeplugPartitionNumber = 128;

        //MessageExecutorBase
        private PCRRPRcmpMessageExecutor _messageExecutor;
        private readonly int maxDataPayload;
        
        /// <summary>
        /// Set by SwitchRemoteDeviceToRPMode, passed into both authentication messages in
        /// ValidateRemotePassword, and reset to false in CloseSession.
        /// </summary>
        private bool IsInRPMode = false;
        private string rpUserName = string.Empty;
        private string rpPassword = string.Empty;
        /// <summary>
        /// SwitchHugeTransferMode keeps this in step with the P2P pipe's huge-mode flag, and
        /// UpdateMaxDataTransferSize reads it.
        /// </summary>
        private bool isHugeMode = false;


        private PCRRPRcmpMessageExecutor MessageExecutor
        {
            get{ return _messageExecutor;}
            set{ _messageExecutor = value;}
        }
        
        public PCRRPFileSequenceManager(PCRRPRcmpMessageExecutor messageExecutor, int maxDataPayload,
            IRadioCommand ioController, IIshHandler ishHandler) : base(messageExecutor, maxDataPayload, ioController, ishHandler)
        {
            MessageExecutor = messageExecutor;
            this.maxDataPayload = maxDataPayload;
        }

        /// <summary>
        /// Runs the four-argument constructor first, then stores the feature-enable object in the
        /// inherited featureEnable field and starts outside huge mode.
        /// </summary>
        public PCRRPFileSequenceManager(PCRRPRcmpMessageExecutor messageExecutor, int maxDataPayload, 
            fxpcommunication.FxpCommunication rpFeatureEnable, IRadioCommand ioController, 
            IIshHandler ishHandler) : this(messageExecutor, maxDataPayload, ioController, ishHandler)
        {
            featureEnable = rpFeatureEnable;
            isHugeMode = false;
        }

        /// <summary>
        /// Picks the transfer size from isHugeMode: 65400 while SwitchHugeTransferMode(true) is in
        /// effect, 1000 otherwise.
        /// </summary>
        protected override void UpdateMaxDataTransferSize()
        {
            if (isHugeMode)
            {
                IOController.MaxDataTransferSize = 65400; //huge data mode, update file 
            }
            else
            {
                IOController.MaxDataTransferSize = 1000; //normal mode
            }
        }

        /// <summary>
        /// Builds the codeplug returned with the written PBA. Radio partitions are read, the
        /// codeplug items named by GetIshItemsToDelete are dropped, and then every
        /// codeplug-partition item from the PBA overwrites or is added to the radio set. For
        /// example, if the radio holds codeplug headers A and B and the PBA holds B and C, B is
        /// replaced by the PBA's copy and C is added; A stays unless GetIshItemsToDelete returns
        /// it.
        /// </summary>
        protected PackedRadioData SyncCodeplug(PbaObject writePba)
        {
            //read codeplug from radio(in PPSE format)
            IshItemCollection radioIshItems = new IshItemCollection();
            // Fills radioIshItems with every partition listed in the product family's
            // ReadPartitions and reports through the progress indicator.
            IshHandler.ReadIshPartions(radioIshItems, ProductFamily.ReadPartitions.ToArray(), ProgressIndicator, null);
                
            //codeplug in PBA, which is in ppse format
            //we always include the coeplug data in the UpdateID1806HotFix, UpdatePartitionsRequest
            //radiocpdata will not be null and will only be inited by function GetCodeplugInIshItemCollection
            IshItemCollection PBACPCollection = writePba.GetCodeplugInIshItemCollection();

            // Only the radio's codeplug-partition headers are passed to GetIshItemsToDelete, so
            // items in other partitions are never removed by this step.
            List<IshHeader> ishTypeIDPariSetInRadio = new List<IshHeader>();
            radioIshItems.Headers.ToList().ForEach(header => { 
                if (header.PartitionNumber == CodeplugPartitionNumber){ 
                    ishTypeIDPariSetInRadio.Add( header ); 
                } 
            }); 
            //get items that are in the codeplug ISH, but not in the CP partition
            //remove it fro the radioIshItems
            GetIshItemsToDelete(writePba, ishTypeIDPariSetInRadio).ForEach(s => radioIshItems.Remove(s));

            //sync codeplug partition in radio ISH will codeplug PBA doesn't exist
            foreach (IshHeader header in PBACPCollection.Headers)
            {
                if (header.PartitionNumber == CodeplugPartitionNumber)
                {
                    IshItem item = PBACPCollection[header];
                    // Existing headers go through Update and missing ones through Add, so a header
                    // is never added a second time.
                    if (radioIshItems.ContainsHeader(header))
                    {
                        radioIshItems.Update(header, item);
                    }
                    else
                    {
                        radioIshItems.Add(header, item);
                    }
                }
            }

            // Packs the merged collection; the codeplug version is taken from the device info
            // fetcher, not from the PBA.
            PackedRadioData pd = new PackedRadioData();
            pd.Initialize(radioIshItems);
            //assign radio codeplug version, this will be used to determine whether this is a dual band codeplug
            pd.CPVersion = DeviceInfoFetcher.CodeplugVersion;
            return pd;
        }

        /// <summary>
        /// Validate the provided username and password against current radio
        /// session lock.  If both user and password credentials match, then
        /// return true;
        /// </summary>
        /// <param name="username">user name that stored in the PCR device.</param>
        /// <param name="password">password that stored in the PCR device.</param>
        /// <returns></returns>
        public bool ValidateRemotePassword(string username, string password)
        {
            // Stays false unless the authentication reply sets PASS, so an exception from either
            // exchange produces false.
            bool rpAuthenticationPassed = false;
            try
            {
                // The request goes out first and its reply is not inspected; only the credential
                // message that follows decides the result.
                RPAuthenticationRequest msgRequest = new RPAuthenticationRequest(IsInRPMode);
                MessageExecutor.SendAndReceiveMessage(msgRequest);

                //Send Remote Programming Authentication Messages for normal ops.
                RPAuthenticationMessage msg = new RPAuthenticationMessage(username, password, IsInRPMode);
                MessageExecutor.SendAndReceiveMessage(msg);
                rpAuthenticationPassed = msg.PASS;
            }
            catch (Exception e)
            {
                TraceLogger.Instance.WriteError(e.Message);
            }

            // Credentials are stored only after a successful check, so a failed attempt leaves
            // earlier values in place.
            if(rpAuthenticationPassed)
            {
                rpUserName = username;
                rpPassword = password;
            }

            return rpAuthenticationPassed;
        }

        /// <summary>
        /// Wraps the executor's current pipe in a network-layer pipe opened for remote programming
        /// and installs it as the executor's pipe.
        /// </summary>
        public void AssembleRPCommPipeForNormalOps()
        {
            ICommunicationPipe rpCommPipe = new NLCommPipe(MessageExecutor.CommPipe, Constants.NLOptions.NLOpt_RemoteProgrammingOpen,
                                Constants.BRDCAST_TIMEOUT, Constants.DEFAULT_TIMEOUT, Constants.ADDITIONAL_ACK_TIMEOUT, Constants.BRDCAST_POLL_TIMER);
            try
            {
                // If opening fails, the error is logged, the pipe is disposed and the exception
                // is passed on to the caller.
                rpCommPipe.OpenPort(PCRRPConstants.RPOpenPortTimeout);
            }
            catch (Exception e)
            {
                if (rpCommPipe is NLCommPipe)
                {
                    ((NLCommPipe)rpCommPipe).Dispose();
                }

                TraceLogger.Instance.WriteError("RP: AssembleRPCommPipeForNormalOps() Failed..{0} ", e.Message);
                throw;
            }
            
            // Reached only when the port opened, so after a failure the executor keeps its
            // previous pipe.
            MessageExecutor.CommPipe = rpCommPipe;
        }

        private void AssembleRPCommPipeForUpdateOps()
        {
            ICommunicationPipe rpCommPipe = new NLCommPipe(MessageExecutor.CommPipe, Constants.NLOptions.NLOpt_ClientWriteMessage,
                                Constants.BRDCAST_TIMEOUT, Constants.DEFAULT_TIMEOUT, Constants.ADDITIONAL_ACK_TIMEOUT, Constants.BRDCAST_POLL_TIMER);

            try
            {
                rpCommPipe.OpenPort(PCRRPConstants.RPOpenPortTimeout);
            }
            catch (Exception e)
            {
                if (rpCommPipe is NLCommPipe)
                {
                    ((NLCommPipe)rpCommPipe).Dispose();
                }

                TraceLogger.Instance.WriteError("RP: AssembleRPCommPipeForUpdateOps() Failed..{0} ", e.Message);
            }
            
            MessageExecutor.CommPipe = rpCommPipe;

            MessageExecutor.ListenOnBroadcastMessage();
        }

        /// <summary>
        /// Order matters: RP mode is set and huge mode is switched on before the base update, so
        /// isHugeMode and the P2P pipe stay in huge mode for the whole base update.
        /// </summary>
        public override void UpdateDevice(PbaObject pbaObject, ushort sessionId, bool hostedDepotOperation)
        {
            SwitchRemoteDeviceToRPMode();

            // Called outside the try: if the pipe cast fails here, no huge-mode state has changed
            // and there is nothing to restore.
            SwitchHugeTransferMode(true);

            try
            {
                base.UpdateDevice(pbaObject, sessionId, hostedDepotOperation);
            }
            finally
            {
                //always restore back to normal mode after update file
                //even if it works not
                SwitchHugeTransferMode(false);
            }
        }

        public override UpdateDeviceData ReadImage(UpdateDeviceData images)
        {
            SwitchRemoteDeviceToRPMode();

            return base.ReadImage(images);
        }

        /// <summary>
        /// The nested finally blocks close the port even if the base close throws, and clear the RP
        /// flag and stored credentials even if closing the port throws.
        /// </summary>
        public override void CloseSession(ushort sessionId, RadioOperation operation, bool pendingDeploy)
        {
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
                IsInRPMode = false;
                rpUserName = string.Empty;
                rpPassword = string.Empty;
            }
        }

        #region toolkit functions for RP mode
        /// <summary>
        /// Maps an update file type to its four-letter partition ID; any type not listed returns an
        /// empty string.
        /// </summary>
        private static String GetPartitionIDFromImage(RadioImage image)
        {
            string sPartitionID = string.Empty;
            switch (image.FileType)
            {
                case RadioImage.UpdateFileType.MainPSDataFile:
                    {
                        sPartitionID = "PSDX"; //main pscode
                        break;
                    }
                case RadioImage.UpdateFileType.CodePlugDataFile:
                    {
                        sPartitionID = "CPGX"; //codeplug
                        break;
                    }
                case RadioImage.UpdateFileType.TunerXPCode:
                    {
                        sPartitionID = "TUNX"; //tuner
                        break;
                    }
                case RadioImage.UpdateFileType.SecDataFile:
                    {
                        sPartitionID = "SECX"; //security
                        break;
                    }
                case RadioImage.UpdateFileType.ClearListPartition:
                    {
                        sPartitionID = "UCLX";
                        break;
                    }
                default:
                    { break; }
            }
            return sPartitionID;
        }

        /// <summary>
        /// Expects the executor's pipe to be an NLCommPipe over a P2PCommPipe. Otherwise an as-cast
        /// yields null and the member access throws NullReferenceException before isHugeMode
        /// changes.
        /// </summary>
        private void SwitchHugeTransferMode(bool bHugeMode)
        {
            ((MessageExecutor.CommPipe as NLCommPipe).LowerPipe as P2PCommPipe).IsInHugeMode = bHugeMode;

            isHugeMode = bHugeMode;
        }

        /// <summary>
        /// Only sets the flag that later authentication messages carry and always returns true;
        /// nothing is sent to the device here.
        /// </summary>
        private bool SwitchRemoteDeviceToRPMode()
        {
            IsInRPMode = true;
            return true;
        }
        #endregion
    }
}
