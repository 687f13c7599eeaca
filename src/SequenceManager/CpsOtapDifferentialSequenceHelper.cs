using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommonCommunicationError;
using Pritatro.Common.Communication.CommonFile;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.IshHandler;
using Pritatro.Common.Communication.Pba;

namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// Over-the-air (OTAP) codeplug read and write through component files. A read takes the
    /// radio's per-type change counters; with a reference read that carries counters, only the
    /// types whose counters moved are read again and the rest is taken from the reference. A write
    /// sends the items that differ from the radio's as a delta codeplug file, which the radio
    /// applies when the session is committed.
    /// </summary>
    public class CpsOtapDifferentialSequenceHelper : ICpsSequenceManagerHelper
    {
        /// <summary>
        /// Where the delta codeplug file is put on the radio (partition 0): component 2, instance 2,
        /// one file, as the radio names its own component files.
        /// </summary>
        private const string DeltaFilePath = "2_2_1.cmp";

        private readonly IRadioCommand ioController;
        private readonly ICpsOtapDifferentialSequenceHelperCallback callback;
        private readonly ushort[] readPartitions;
        private readonly ushort[] writePartitions;

        public CpsOtapDifferentialSequenceHelper(IRadioCommand ioController, ICpsOtapDifferentialSequenceHelperCallback callback, ushort[] readPartitions, ushort[] writePartitions)
        {
            this.ioController = ioController;
            this.callback = callback;
            this.readPartitions = readPartitions;
            this.writePartitions = writePartitions;
        }

        /// <summary>
        /// A write session is refused on low battery; the OTAP session is started for reads and
        /// writes.
        /// </summary>
        public void OpenSession(ushort sessionID, RadioOperation operation)
        {
            bool isRead = (operation & RadioOperation.Write) == 0;
            if (!isRead && callback.IsLowBattery())
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.LowBatteryError);
            }

            ioController.StartOtapSession(sessionID, sessionID, isRead);
        }

        public void CloseSession(ushort sessionID, RadioOperation operation, bool pendingDeploy)
        {
            ioController.CloseOtapSession(sessionID, !pendingDeploy);
        }

        public PbaObject ReadDevice(PbaObject referencePba, ushort sessionID)
        {
            IProgressIndicator progress = callback.Progress;
            string radioFilePath;
            List<TypeLevelChangeDiscovery> counters = ioController.TypeLevelChangeDiscoveryInPartitions(readPartitions, out radioFilePath, new IteratedProgressIndicator(progress, 0.1));

            List<TypeLevelChangeDiscovery> known = referencePba?.CodeplugData?.TypeCounters;
            PbaObject pba;
            if (known != null && known.Count > 0)
            {
                List<ushort> changed = counters
                    .Where(c => !known.Any(k => k.IshPartition == c.IshPartition && k.IshType == c.IshType && k.Counter == c.Counter))
                    .Select(c => c.IshType).Distinct().ToList();
                IshItemCollection items = referencePba.GetCodeplugInIshItemCollection();
                foreach (IshHeader header in items.Headers.Where(h => changed.Contains(h.IshType) || !counters.Any(c => c.IshType == h.IshType)).ToList())
                {
                    items.Remove(header);
                }

                if (changed.Count > 0)
                {
                    IshItemCollection read = ioController.ReadCodeplugItemsByTypes(changed, new IteratedProgressIndicator(progress, 0.9)).GetCodeplugInIshItemCollection();
                    foreach (KeyValuePair<IshHeader, IshItem> item in read)
                    {
                        items.Add(item.Key, item.Value);
                    }
                }

                pba = new PbaObject();
                pba.SetCodeplug(items);
            }
            else
            {
                pba = ioController.ReadCodeplugItemsInPartitions(readPartitions, new IteratedProgressIndicator(progress, 0.9));
            }

            pba.CodeplugData.SetTypeCounters(counters);
            pba.CodeplugData.CPVersion = callback.GetDeviceInfo().CodeplugVersion;
            pba.CodeplugData.ArchiveSessionID = sessionID;
            return pba;
        }

        /// <summary>
        /// Puts the items of the write partitions that are new or differ from the radio's into a
        /// delta codeplug file on the radio.
        /// </summary>
        public PbaObject WriteDevice(PbaObject pbaObject, ushort sessionID)
        {
            IProgressIndicator progress = callback.Progress;
            IshItemCollection inRadio = ioController.ReadCodeplugItemsInPartitions(writePartitions, new IteratedProgressIndicator(progress, 0.4)).GetCodeplugInIshItemCollection();
            IshItemCollection delta = new IshItemCollection();
            IshItemCollection wanted = pbaObject.GetCodeplugInIshItemCollection();
            foreach (IshHeader header in wanted.Headers.Where(h => writePartitions.Contains(h.PartitionNumber)))
            {
                IshItem item = wanted[header];
                if (!inRadio.ContainsHeader(header) || !inRadio[header].Data.SequenceEqual(item.Data))
                {
                    delta.Add(header, item);
                }
            }

            if (delta.Count > 0)
            {
                PbaObject deltaPba = new PbaObject();
                deltaPba.SetCodeplug(delta);
                byte[] file = new PartitionCommonFile(ioController.IsCommonFileCrcBigEndian).Serialize(
                    new CodeplugCommFileHeader { Level = InfoLevel.CodeplugData, FullDelta = FullDeltaCodeplug.Delta }, deltaPba);
                using (MemoryStream stream = new MemoryStream(file))
                {
                    ioController.FileWrite(0, DeltaFilePath, stream, new IteratedProgressIndicator(progress, 0.6), true);
                }
            }

            progress?.UpdateProgress(1.0);
            return pbaObject;
        }
    }
}
