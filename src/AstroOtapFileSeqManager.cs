using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.Pba;

namespace Pritatro.Common.Communication
{
    /// <summary>
    ///	OTAP implementation for Radio specific FileSeqManager
    ///	Implements operations that are common to few Radio products
    /// </summary>
    public class AstroOtapFileSeqManager : AstroFileSeqManager
    {
        #region ---Private Fields COnstants---

        private int _OtapInactivityTimer = 180;
        #endregion

        #region  ---Constructor---
        /// <summary>
        /// The inactivity timer replaces the default of 180 and is sent to the radio when entering
        /// either program mode.
        /// </summary>
        public AstroOtapFileSeqManager(AstroOtapRcmpMessageExecutor rcmpWrapper, int inactivityTimer, SessionParameter sessionParameter)
            : base(rcmpWrapper, sessionParameter)
        {
            _OtapInactivityTimer = inactivityTimer;
        }
        #endregion

        /// <summary>
        /// OpenSession
        /// </summary>
        public override void OpenSession(ushort sessionID, RadioOperation operation)
        {
            // Deploy needs no program mode or component session, so nothing is sent.
            if (operation == RadioOperation.Deploy)
            {
                return;
            }

            // Only Read and Write enter program mode; any other operation goes straight to session
            // selection.
            if (operation == RadioOperation.Read)
            {
                EnterReadProgramMode();
            }
            else if (operation == RadioOperation.Write)
            {
                EnterWriteProgramMode();
            }

            TraceLogger.Instance.WriteVerbose("Otap Open Session: " + SessionParam.ArchiveSession.ToString());
           
            TraceLogger.Instance.WriteVerbose("DifferentialWriteCapableRadio=" + DifferentialWriteCapableRadio);
            
            // Non-archive sessions always use session type 3. Archive sessions on radios with
            // differential writes open no component session here.
            if (SessionParam.ArchiveSession)
            {
                //If we are here and DifferentialWriteCapableRadio is not true, then we are
                //  double-setting the session, and this is a legacy radio.  So we will check
                //  to see if the second session attempt fails due to not supporting it and
                //  just use  "session 3" instead.
                if (!DifferentialWriteCapableRadio)
                {
                    ushort dataLength;
                    ushort dataAddress;

                    // Set session as old type (session 7)
                    IOController.ComponentSession(7, sessionID, out dataLength, out dataAddress);

                    //If the second session attempt fails, the RadioNotSupportMessage will
                    //  be returned, we need to parse it to determine that its the second attempt.
                    if (IOController.SessionCommandReply.ReplyResult == RcmpReplyResult.NotSupported
                        && IOController.RetryDifferentialWriteNotSupported)
                    {
                        // Set session as old type plan B (session 3)
                        IOController.ComponentSession(3, sessionID, out dataLength, out dataAddress);

                        return;
                    }
                }
            }
            else
            {
                ushort dataLength;
                ushort dataAddress;

                // Set session as old type plan B (session 3)
                IOController.ComponentSession(3, sessionID, out dataLength, out dataAddress);

                return;
            }
        }

        protected override void EnterReadProgramMode()
        {
            byte[] inputData = new byte[2];
            // The timeout goes out big-endian in two bytes, e.g. 180 gives 0x00 0xB4 and 300 gives
            // 0x01 0x2C; values above 65535 or below zero do not fit.
            inputData[0] = (byte)(_OtapInactivityTimer / 256);
            inputData[1] = (byte)(_OtapInactivityTimer % 256);
            // The checksum is reset after entering program mode so that it covers only the data
            // sent in this session.
            IOController.EnterProgramMode(5, inputData);
            ((AstroOtapRcmpMessageExecutor)this.RcmpWrapper).ResetChecksum();  
        }

        // Revert back the Radio to Normal Mode
        protected override void ExitReadProgramMode()
        {
            byte[] inputData = new byte[2];
            // Leaving read mode sends two zero bytes, since no checksum applies to a read.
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
            // Only the low 16 bits of the checksum reach the radio, high byte first; a negative
            // checksum would produce wrong bytes.
            int otapChecksum = ((AstroOtapRcmpMessageExecutor)this.RcmpWrapper).Checksum;
            byte[] inputData = new byte[2];
            inputData[0] = (byte)(otapChecksum / 256);
            inputData[1] = (byte)(otapChecksum % 256);

            IOController.ExitProgramMode(6, inputData);
        }
    }
}
