using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.Rcmp;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.CustomException;
using System.Diagnostics.CodeAnalysis;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Handles the multi-codeplug operations over RCMP. The general sequence calls are not
    /// supported and throw NotSupportedException.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AstroMultiCodeplugSequenceManager : ISequenceManager, IMultiCodeplugSequences
    {
        private readonly IMessageExecutor _rcmpWrapper;
        private const int RcmpMultiCodeplugPrimaryCodeplugIndex = 0;

        public AstroMultiCodeplugSequenceManager(IMessageExecutor rcmpWrapper)
        {
            _rcmpWrapper = rcmpWrapper;
        }
        public IProgressIndicator ProgressIndicator { get; set; }
        public ExtendedDeviceInfo ExtendedDeviceInfo
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }
        public PbaObject ReadDevice(PbaObject referencePba, ushort sessionId, System.Collections.Generic.List<ushort> skippedIshTypes = null)
        {
            throw new System.NotSupportedException();
        }

        public PbaObject WriteDevice(PbaObject pbaObject, ushort sessionId, string pcrNewPassword, bool hostedDepotOperation)
        {
            throw new System.NotSupportedException();
        }

        public void UpdateDigitalSignature(ExtendedDeviceInfo extendedDeviceInfo)
        {
            throw new System.NotSupportedException();
        }

        public DeviceInfo ReadDeviceInfo()
        {
            throw new System.NotSupportedException();
        }

        public ExtendedDeviceInfo ReadExtendedDeviceInfo()
        {
            throw new System.NotSupportedException();
        }

        public bool UpdateProgrammingStatus(ProgrammingStatus status, ushort sessionID)
        {
            throw new System.NotSupportedException();
        }

        #region IMultiCodeplugSequences

        /// <summary>
        /// Open SU session
        /// </summary>
        /// <param name="sessionId">SU session id to open</param>
        /// <param name="operation">Code Plug Service operation type to open</param>
        public void OpenSession(ushort sessionId, RadioOperation operation)
        {
            //do nothing
        }

        /// <summary>
        /// do nothing for CloseSession in AMP case
        /// </summary>
        /// <param name="sessionId">SU session id to close</param>           
        /// <param name="operation">Code Plug Service operation type to close</param>
        /// <param name="pendingDeploy">indicate if codeplugs will be deployed</param>
        public void CloseSession(ushort sessionId, RadioOperation operation, bool pendingDeploy)
        {
            //do nothing
        }
        /// <summary>
        /// Read the list of codeplug information from the radio
        /// </summary>
        /// <returns>object containing the information about codeplugs on the radio</returns>
        public MultiCodeplugInfo ReadCodeplugList()
        {
            // All five queries travel in one super bundle, so the radio answers them in a single
            // exchange. An index of 0xFF asks for the list across all codeplugs. The language pack
            // is read for the primary codeplug only, at index 0.
            var newMessage = new XcmpSuperBundle(false);

            var activeCodeplugMsg =
                new RcmpMultiCodeplug(MultiCodeplugAction.GetActiveCodeplugSelection);
            newMessage.AddRcmpMessage(activeCodeplugMsg);

            var codeplugListMsg =
                new RcmpMultiCodeplug(MultiCodeplugAction.GetCodeplugNameList, 0xFF);
            newMessage.AddRcmpMessage(codeplugListMsg);

            var firmwareCompatibleCodeplugListMsg =
                new RcmpMultiCodeplug(MultiCodeplugAction.GetFirmwareCompatibleCodeplugList, 0xFF);
            newMessage.AddRcmpMessage(firmwareCompatibleCodeplugListMsg);

            var codeplugAliasListMsg =
                new RcmpMultiCodeplug(MultiCodeplugAction.GetCodeplugAliasList, 0xFF);
            newMessage.AddRcmpMessage(codeplugAliasListMsg);

            var languagePackMsg =
               new RcmpMultiCodeplug(MultiCodeplugAction.GetCodeplugLanguagePack, RcmpMultiCodeplugPrimaryCodeplugIndex);
            newMessage.AddRcmpMessage(languagePackMsg);

            _rcmpWrapper.SendAndReceiveMessage(newMessage);

            // Known fatal codes throw first. Any other failure returns null, with no partial info.
            ValidateResponseStatus(newMessage.ReplyResult);
            if (newMessage.ReplyResult != RcmpReplyResult.NoError)
                return null;

            MultiCodeplugInfo info = new MultiCodeplugInfo()
            {
                ActiveCodeplugIndex = activeCodeplugMsg.AccessedCodeplugNumber,
                Codeplugs = codeplugListMsg.AllCodeplugNames,
                FirmwareCompatibleCodeplugs = firmwareCompatibleCodeplugListMsg.AllCodeplugNames,
                CodeplugAliases = codeplugAliasListMsg.AllCodeplugAliases,
                PrimaryCodeplugLanguagePack = languagePackMsg.Language
            };

            return info;
        }
        /// <summary>
        /// Switch to the codeplug with the specified index
        /// </summary>
        /// <param name="codeplugIndex">The index of the codeplug to switch to</param>
        public bool SwitchCodeplug(int codeplugIndex)
        {
            RcmpMultiCodeplug switchCodeplugMessage =
                    new RcmpMultiCodeplug(MultiCodeplugAction.SetActiveCodeplugSelection, (byte)codeplugIndex);

            _rcmpWrapper.SendAndReceiveMessage(switchCodeplugMessage);

            ValidateResponseStatus(switchCodeplugMessage.ReplyResult);
            if (switchCodeplugMessage.ReplyResult != RcmpReplyResult.NoError)
                return false;

            // A successful switch only returns true if the radio reset that follows also succeeds.
            return ResetRadio();
        }
        /// <summary>
        /// Read the primary codeplug's full feature descriptor block from the radio 
        /// </summary>
        /// <returns>full CMP codeplug binary feature descriptor block</returns>
        public byte[] ReadPrimaryRadioFeatureDescriptorBlock()
        {
            RcmpMultiCodeplug readCodeplugMessage =
                    new RcmpMultiCodeplug(MultiCodeplugAction.GetCodeplugFeatureDescriptorBlock);

            _rcmpWrapper.SendAndReceiveMessage(readCodeplugMessage);

            ValidateResponseStatus(readCodeplugMessage.ReplyResult);
            return readCodeplugMessage.ReplyResult != RcmpReplyResult.NoError
                ? null : readCodeplugMessage.FeatureDescriptorBlock;
        }

        /// <summary>
        /// Send a constructed SFS (full codeplug binary with metadata) to the radio
        /// </summary>
        /// <param name="cmpCodeplug">Full cmp codeplug to write to the device</param>
        /// <returns>True if the codeplug was successfully written to the device, false otherwise</returns>
        public bool SendCreatedCmpCodeplug(byte[] cmpCodeplug)
        {
            // For the transfer of a full codeplug, the TCP pipe's buffer is reset with a 50000 ms
            // read timeout. After the send it is reset again with 25000 ms. Other pipe types keep
            // their own settings.
            if (_rcmpWrapper.CommPipe is TcpClientCommPipe tcpClientCommPipe)
            {
                int defaultReadTimeout = 50000;
                tcpClientCommPipe.ResetDataBuffer(defaultReadTimeout);
            }

            RcmpMultiCodeplug setCodeplugMessage =
                    new RcmpMultiCodeplug(MultiCodeplugAction.SetCodeplug, cmpCodeplug);

            _rcmpWrapper.SendAndReceiveMessage(setCodeplugMessage);

            if (_rcmpWrapper.CommPipe is TcpClientCommPipe tcpClientCommPipeCaptured)
            {
                int captureReadTimeout = 25000;
                tcpClientCommPipeCaptured.ResetDataBuffer(captureReadTimeout);
            }

            ValidateResponseStatus(setCodeplugMessage.ReplyResult);
            if (setCodeplugMessage.ReplyResult != RcmpReplyResult.NoError)
                return false;

            return ResetRadio();
        }

        /// <summary>
        /// Delete the codeplug at the specified index
        /// </summary>
        /// <param name="codeplugIndex">The index of the codeplug to delete</param>
        /// <returns>True if deletion was successful and the radio was reset, false otherwise</returns>
        public bool DeleteCodeplug(int codeplugIndex)
        {
            RcmpMultiCodeplug deleteCodeplugMessage =
                        new RcmpMultiCodeplug(MultiCodeplugAction.DeleteCodeplug, (byte)codeplugIndex);

            _rcmpWrapper.SendAndReceiveMessage(deleteCodeplugMessage);

            ValidateResponseStatus(deleteCodeplugMessage.ReplyResult);
            if (deleteCodeplugMessage.ReplyResult != RcmpReplyResult.NoError)
                return false;

            return ResetRadio();
        }

        /// <summary>
        /// Validate codeplug index
        /// </summary>
        /// <param name="codeplugIndex">The index of the codeplug to validate</param>
        /// <returns>True if validation was successful</returns>
        public bool ValidateCodeplugIndex(int codeplugIndex)
        {
            RcmpMultiCodeplug getIndexMessage =
                new RcmpMultiCodeplug(MultiCodeplugAction.GetActiveCodeplugSelection);

            _rcmpWrapper.SendAndReceiveMessage(getIndexMessage);

            ValidateResponseStatus(getIndexMessage.ReplyResult);
            if (getIndexMessage.ReplyResult != RcmpReplyResult.NoError)
                return false;

            // This does not check that the index exists. It returns true only when the given index
            // is the currently active codeplug.
            return (codeplugIndex == getIndexMessage.AccessedCodeplugNumber);
        }

        /// <summary>
        /// Turns the reply codes that need a specific error into exceptions. All other results,
        /// including other failures, are left for the caller to check.
        /// </summary>
        private static void ValidateResponseStatus(RcmpReplyResult result)
        {
            switch (result)
            {
                case RcmpReplyResult.SuFull:
                    throw new CommonException(CommonErrorCode.SuFull);

                case RcmpReplyResult.ProxyRejectInvalidSecuritykeyLength:
                case RcmpReplyResult.ProxyRejectMissingCmpPbaData:
                    throw new CommonException(CommonErrorCode.MultiCodeplugChecksumFailed);

                default:
                    break;
            }
        }

        /// <summary>
        /// Reports only whether the reset request was acknowledged with NoError.
        /// </summary>
        private bool ResetRadio()
        {
            RcmpRadioReset resetRadioMessage = new RcmpRadioReset();
            _rcmpWrapper.SendAndReceiveMessage(resetRadioMessage);

            return (resetRadioMessage.ReplyResult == RcmpReplyResult.NoError);
        }

        #endregion
    }
}
