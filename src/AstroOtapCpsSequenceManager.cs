/*
 * Runs an over-the-air programming session on a radio for the CPS sequence. OpenSession unlocks a
 * partition and then enters read or write program mode, and CloseSession leaves that mode.
 * Entering either mode sends the stored inactivity timer and resets the executor's checksum.
 * Leaving write mode sends that checksum back, so enter and exit must go through the same
 * executor.
 */
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication
{
    public class AstroOtapCpsSequenceManager : AstroCpsSequenceManager
    {
        /// <summary>
        /// Default of 180 is always replaced by the constructor's inactivityTimer before any mode
        /// is entered.
        /// </summary>
        private int _OtapInactivityTimer = 180;

        #region Constructors
        public AstroOtapCpsSequenceManager(AstroOtapRcmpMessageExecutor rcmpWrapper, int inactivityTimer, SessionParameter sessionParam)
            : base(rcmpWrapper, sessionParam)
        {
            _OtapInactivityTimer = inactivityTimer;
        }
        #endregion


        public override void CloseSession(ushort sessionID, RadioOperation operation, bool pendingDeploy)
        {
            if (operation == RadioOperation.Read)
            {
                ExitReadProgramMode();
            }
            else if (operation == RadioOperation.Write)
            {
                // A write left pending deployment stays in program mode, so the checksum is not
                // sent yet.
                if (!pendingDeploy)
                {
                    ExitWriteProgramMode();
                }

            }
        }

        public override void OpenSession(ushort sessionID, RadioOperation operation)
        {
            // The unlock happens for every operation, including ones that enter neither mode.
            UnlockRadioPartition(212);
            if (operation == RadioOperation.Read)
            {
                EnterReadProgramMode();
            }
            else if (operation == RadioOperation.Write)
            {
                EnterWriteProgramMode();
            }
        }
        protected override void EnterReadProgramMode()
        {
            byte[] inputData = new byte[2];
            // Split into high then low byte: 180 gives 0 and 180, and 300 gives 1 and 44.
            inputData[0] = (byte)(_OtapInactivityTimer / 256);
            inputData[1] = (byte)(_OtapInactivityTimer % 256);
            IOController.EnterProgramMode(5, inputData);
            ((AstroOtapRcmpMessageExecutor)this.RcmpWrapper).ResetChecksum();
        }
        protected override void ExitReadProgramMode()
        {
            byte[] inputData = new byte[2];
            // Read exit carries no data, only two zero bytes.
            IOController.ExitProgramMode(6, inputData);
        }
        protected override void EnterWriteProgramMode()
        {
            byte[] inputData = new byte[2];
            inputData[0] = (byte)(_OtapInactivityTimer / 256);
            inputData[1] = (byte)(_OtapInactivityTimer % 256);
            IOController.EnterProgramMode(4, inputData);
            ((AstroOtapRcmpMessageExecutor)this.RcmpWrapper).ResetChecksum();
        }
        protected override void ExitWriteProgramMode()
        {
            // The checksum is taken from the executor that was reset on entry, and is split high
            // byte first like the timer.
            int otapChecksum = ((AstroOtapRcmpMessageExecutor)this.RcmpWrapper).Checksum;
            byte[] inputData = new byte[2];
            inputData[0] = (byte)(otapChecksum / 256);
            inputData[1] = (byte)(otapChecksum % 256);
            IOController.ExitProgramMode(6, inputData);
        }
    }
}
