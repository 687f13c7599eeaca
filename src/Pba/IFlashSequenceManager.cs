/*
 * Extends IUpdatesDeviceForFlash with loading a RAM downloader from a file path, reading images,
 * and a step before UpdateDevice.
 */
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.Pba
{
    public interface IFlashSequenceManager : IUpdatesDeviceForFlash
    {
        bool WriteRamdownloader(string filepath);

        UpdateDeviceData ReadImage(UpdateDeviceData images);

        void PreUpdateDevice(PbaObject pbaObject, ushort sessionID, bool hostedDepotOperation);
    }
}
