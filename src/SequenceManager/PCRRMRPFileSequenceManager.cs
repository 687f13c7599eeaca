using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.IshHandler;
using GeneralError;
using Pritatro.Common.Communication;
using Pritatro.Common.Communication.Pba;

namespace Pritatro.Common.Communication.SequenceManager
{
    public class PCRRMRPFileSequenceManager : PCRRPFileSequenceManager
    {
        public PCRRMRPFileSequenceManager(PCRRPRcmpMessageExecutor messageExecutor, int maxDataPayload,
            IRadioCommand ioController, IIshHandler ishHandler) : base(messageExecutor, maxDataPayload, ioController, ishHandler)
        {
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
            // Codeplug sync runs only for wired-upgradable families; for others the output PBA
            // keeps whatever codeplug data the base write produced.
            if (IsWiredUpgradableFamily(ProductFamily.Family))
            {
                if (ProgressIndicator != null)
                {
                    // Progress is split so the sync takes 0-40% and the base write 41-100%.
                    ProgressIndicator.SetCurrentScope(0, 40);
                }                

                radioCPData = SyncCodeplug(writePBA);

                if (ProgressIndicator != null)
                {
                    ProgressIndicator.SetCurrentScope(41, 100);
                }
            }

            // The new password is deliberately passed as null, so the base write never sets a
            // device password here.
            PbaObject outputPba = base.WriteDevice(writePBA, sessionID, null, hostedDepotOperation);

            if (radioCPData != null)
            {
                // The merged radio codeplug replaces the one produced by the base write.
                outputPba.CodeplugData = radioCPData;
            }

            return outputPba;
        }
    }
}
