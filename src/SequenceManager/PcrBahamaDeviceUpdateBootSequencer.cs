/*
 * Adds radio update-control actions around image writing to the file-system boot sequencer it
 * inherits from. PreWriteImages sends StartImageTransferOperation and AfterWriteImages sends
 * AckRemoteUpdate, both through IOController. The class keeps no state of its own.
 */
using CommonCommunicationError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.IshHandler;
using Pritatro.Common.Communication.Pba;
using static Pritatro.Common.Communication.Pba.RadioImage;

namespace Pritatro.Common.Communication.SequenceManager
{
    public class PcrBahamaDeviceUpdateBootSequencer : PcrFileSystemDeviceUpdateBootSequencer, IFlashSequenceManager, IUpdatesDeviceForFlash
    {
        /// <summary>
        /// Passes all four dependencies unchanged to the base constructor.
        /// </summary>
        public PcrBahamaDeviceUpdateBootSequencer(IMessageExecutor rcmpWrapper, int maxDataPayload, IRadioCommand ioController, IIshHandler ishHandler)
            : base(rcmpWrapper, maxDataPayload, ioController, ishHandler)
        {
        }

        public override void PreWriteImages()
        {
            // Overrides the base hook instead of extending it, so the only thing done here is this
            // single control call.
            IOController.RadioUpdateControl(UpdateControlAction.StartImageTransferOperation, -1);
        }

        public override void AfterWriteImages()
        {
            //After the remote update is initiated, push the Apply Update Command to the Deferred Apply Watchdog.
            IOController.RadioUpdateControl(UpdateControlAction.AckRemoteUpdate, -1);
        }
    }
}
