/*
 * Declares the per-device driver that opens and closes numbered sessions, reads and writes the
 * device image as a PbaObject, reads basic and extended device information, and reports progress
 * through its indicator.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.Pba;
using System.Collections.Generic;

namespace Pritatro.Common.Communication
{
    public interface ISequenceManager
    {
        IProgressIndicator ProgressIndicator { get; set; }
        ExtendedDeviceInfo ExtendedDeviceInfo { get; set; }
        /// <summary>
        /// Reads against a reference image; omitting skippedIshTypes passes null.
        /// </summary>
        PbaObject ReadDevice(PbaObject referencePba, ushort sessionId, List<ushort> skippedIshTypes = null);
        PbaObject WriteDevice(PbaObject pbaObject, ushort sessionId, string pcrNewPassword, bool hostedDepotOperation);
        DeviceInfo ReadDeviceInfo();
        ExtendedDeviceInfo ReadExtendedDeviceInfo();
        void UpdateDigitalSignature(ExtendedDeviceInfo extendedDeviceInfo);
        bool UpdateProgrammingStatus(ProgrammingStatus status, ushort sessionID);
        void OpenSession(ushort sessionId, RadioOperation operation);
        void CloseSession(ushort sessionId, RadioOperation operation, bool pendingDeploy);
    }
}
