using System.Collections.Generic;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Parameters;
using Pritatro.Common.Communication.Pba;
using authAES;
using CommonCommunicationError;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Manage the read/write sequence of a file and download packages related to WiFi capable radios
    /// </summary>
    public class AstroWifiFileSeqManager : AstroFileSeqManager
    {
        /// <summary>
        /// Set once program mode is entered and cleared on exit, so repeated reads or writes in one
        /// session do not send a second enter request.
        /// </summary>
        private bool _isEnterProgramMode;
        private readonly int _WifiInactivityTimer = 60;

        /// <summary>
        /// Constructor of AstroWifiFileSeqManager
        /// </summary>
        /// <param name="rcmpWrapper">Message executor for writting data</param>
        /// <param name="inactivityTimer">Inactivity timer sent to the radio when entering program mode</param>
        public AstroWifiFileSeqManager(IMessageExecutor rcmpWrapper, int inactivityTimer,
            SessionParameter sessionParameter)
            : base(rcmpWrapper, sessionParameter)
        {
            // Replaces the default of 60; the value is later split into two bytes, so it must fit
            // 0 to 65535 to reach the radio unchanged.
            _WifiInactivityTimer = inactivityTimer;
        }

        /// <summary>
        /// Open session on the radio on which operation will be done.
        /// </summary>
        /// <param name="sessionID">Session ID used to process</param>
        /// <param name="operation">Radio operation</param>
        public override void OpenSession(ushort sessionID, RadioOperation operation)
        {
            // Opening a session here only unlocks partition 212; program mode is entered lazily by
            // the first read or write.
            UnlockRadioPartition(212);
        }

        /// <summary>
        /// To enter into function related mode
        /// </summary>
        /// <param name="sessionID">Session ID used to process</param>
        /// <param name="operation">Radio operation</param>
        private new void EnterProgramMode(ushort sessionID, RadioOperation operation)
        {
            // Archive operations never enter program mode, and an already entered mode is not
            // re-entered.
            if (operation != RadioOperation.Archive && !_isEnterProgramMode)
            {
                if (operation == RadioOperation.Read)
                {
                    EnterReadProgramMode();
                }
                else if (operation == RadioOperation.Write)
                {
                    EnterWriteProgramMode();
                }
                // The component session is opened only for archive sessions on radios without
                // differential write support, and only on the first entry.
                if (SessionParam.ArchiveSession && !DifferentialWriteCapableRadio)
                {
                    ushort commonSessionNumber, archiveSessionNumber;
                    IOController.ComponentSession((byte)SessionAction.OpenSession, sessionID,
                    out commonSessionNumber, out archiveSessionNumber);
                }
            }
        }

        protected override void EnterReadProgramMode()
        {
            // The inactivity timer is sent big-endian in two bytes, for example 300 becomes 0x01,
            // 0x2C.
            byte[] programModeData = new byte[] 
            {(byte)(_WifiInactivityTimer/256), (byte)(_WifiInactivityTimer%256)};

            // The checksum is reset only after the radio accepts program mode, so it covers just
            // the frames of this transfer.
            IOController.EnterProgramMode((byte)ProgramMode.ReadMode, programModeData);
            ((AstroWiFiRcmpMessageExecutor)RcmpWrapper).ResetChecksum();
            _isEnterProgramMode = true;
        }

        protected override void ExitReadProgramMode()
        {
            // A read exit carries no checksum, so two zero bytes are sent.
            IOController.ExitProgramMode((byte)FileTransferMode.ReadFileTransfer, new byte[2]);
            _isEnterProgramMode = false;
        }

        protected override void EnterWriteProgramMode()
        {
            byte[] programModeData = new byte[] 
            {(byte)(_WifiInactivityTimer/256), (byte)(_WifiInactivityTimer%256)};
            // Write mode uses the sparse variant, and the executor checksum restarts so the exit
            // can report it for this write only.
            IOController.EnterProgramMode((byte)ProgramMode.WriteSparseMode, programModeData);
            ((AstroWiFiRcmpMessageExecutor)RcmpWrapper).ResetChecksum();
            _isEnterProgramMode = true;
        }

        protected override void ExitWriteProgramMode()
        {
            // The checksum accumulated by the executor since entering write mode is sent
            // big-endian on exit so the radio can verify the transfer.
            ushort checksum = ((AstroWiFiRcmpMessageExecutor)RcmpWrapper).Checksum;
            byte[] checksumData = new byte[] 
            { (byte)(checksum / 256), (byte)(checksum % 256)};
            // The exit uses the read file transfer code for writes too; only the two data bytes
            // differ from a read exit.
            IOController.ExitProgramMode((byte)FileTransferMode.ReadFileTransfer, checksumData);
            _isEnterProgramMode = false;
        }

        /// <summary>
        /// Read a file from radio.
        /// </summary>
        /// <param name="referencePba">Reference PBA</param>
        /// <param name="sessionID">Session ID</param>
        /// <returns>Read PBA</returns>
        public override PbaObject ReadDevice(PbaObject referencePba, ushort sessionID, List<ushort> skippedIshTypes = null)
        {
            EnterProgramMode(sessionID, RadioOperation.Read);

            return ManagedReadDevice(referencePba, sessionID);
        }

        /// <summary>
        /// To write a file to radio
        /// </summary>
        /// <param name="writePBA">Write PBA</param>
        /// <param name="sessionID">Session ID</param>
        public override PbaObject WriteDevice(PbaObject writePBA, ushort sessionID, string pcrNewPassword, bool hostedDepotOperation)
        {
            EnterProgramMode(sessionID, RadioOperation.Write);
            // The password argument is always replaced with null for WiFi writes.
            return base.WriteDevice(writePBA, sessionID, null, hostedDepotOperation);
        }

        /// <summary>
        /// To write a file to radio without considering the file as sparse file
        /// </summary>
        /// <param name="writePBA">Write PBA</param>
        /// <param name="sessionID">Session ID</param>
        public override void ForceWriteDevice(PbaObject writePBA, ushort sessionID)
        {
            EnterProgramMode(sessionID, RadioOperation.Write);
            base.ForceWriteDevice(writePBA, sessionID);
        }
    }
}
