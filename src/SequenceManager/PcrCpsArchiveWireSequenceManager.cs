/*
 * Extends a sequence manager for wired radio programming so that reads and writes can also create
 * an archive session, and so that a write merges the radio's current codeplug with the incoming
 * one before pushing language packs, voice announcement files, TTS packs and sensor settings
 * files. A write runs StartWrite, which for wired-upgradable families reads the radio's ISH
 * partitions and overlays the PBA's application-partition items. EndWrite then installs that
 * merged codeplug and runs each content sync in a fixed order, each in its own slice of the
 * progress scale, before the base EndWrite and the archive step. Each sync either reads the
 * device's current content back into the PBA when the PBA carries none, or hands the PBA's list to
 * a ContentSyncer with a matching helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pritatro.Common.Communication.IshHandler;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.SequenceManager
{
    public class PcrCpsArchiveWireSequenceManager : PcrCpsSequenceManager
    {
        /// <summary>
        /// ISH items in this partition are taken from the PBA and overwrite or extend the radio's
        /// copy in SyncCodeplug.
        /// </summary>
        private const int ApplicationPartitionNumber = 0x80;
        /// <summary>
        /// A communication error with this code during the sensor file sync is swallowed, so the
        /// rest of the write still completes.
        /// </summary>
        private const int IncorrectSensorTedsCfgErrorCode = 669;

        public PcrCpsArchiveWireSequenceManager(IMessageExecutor messageExecutor,
            int maxPacketSize, IRadioCommand ioController, IIshHandler ishHandler)
            : base(messageExecutor, maxPacketSize, ioController, ishHandler)
        {
        }

        /// <summary>
        /// On archive-capable devices the radio enters program mode before the base read. After the
        /// read, an archive session is created under the same session ID, and that ID is stored on
        /// the returned codeplug data.
        /// </summary>
        public override PbaObject ReadDevice(PbaObject referencePba, ushort sessionID, List<ushort> skippedIshTypes = null)
        {
            if (NeedCreateArchiveForDiff())
            {
                base.IOController.EnterProgramMode(0, null);
            }

            PbaObject pba = base.ReadDevice(referencePba, sessionID, skippedIshTypes);

            if (NeedCreateArchiveForDiff())
            {
            base.IOController.CreateArchiveSession(sessionID);
                pba.CodeplugData.ArchiveSessionID = sessionID;
            }

            return pba;
        }

        /// <summary>
        /// Returns null unless the family is wired-upgradable. Reading and merging in SyncCodeplug
        /// fills 0–40 of the progress scale, and 41–70 is left for the work that follows.
        /// </summary>
        protected override PackedRadioData StartWrite(PbaObject writePBA)
        {
            base.StartWrite(writePBA);

            PackedRadioData codeplug = null;

            if (IsWiredUpgradableFamily(ProductFamily.Family))
            {
                if (ProgressIndicator != null)
                {
                    ProgressIndicator.SetCurrentScope(0, 40);
                }
                codeplug = SyncCodeplug(writePBA);
                if (ProgressIndicator != null)
                {
                    ProgressIndicator.SetCurrentScope(41, 70);
                }
            }

            return codeplug;
        }

        protected override PbaObject EndWrite(DeviceInfo deviceInfo, PbaObject pba, ushort sessionID, PackedRadioData codeplug)
        {
            // A null codeplug means StartWrite skipped the merge, so the PBA's existing codeplug
            // data is left in place.
            if (codeplug != null)
            {
                pba.CodeplugData = codeplug;
            }

            // The scopes run 71–75 language pack, 76–80 voice announcement, 81–90 TTS, 91–95
            // sensor settings and 96–100 base EndWrite. Each sync gets a sub-indicator that wraps
            // ProgressIndicator with its own fraction.
            if (ProgressIndicator != null)
            {
                ProgressIndicator.SetCurrentScope(71, 75);
                ProgressIndicator.UpdateProgress(0.72, ProgressStatus.ProgressStatus_WriteLanguagePack);
            }

            SyncLanguangePack(pba, new IteratedProgressIndicator(ProgressIndicator, 0.1));

            if (ProgressIndicator != null)
            {
                ProgressIndicator.SetCurrentScope(76, 80);
                ProgressIndicator.UpdateProgress(0.77, ProgressStatus.ProgressStatus_WriteVoiceAnnouncementFiles);
            }

            SyncVoiceAnnouncementFiles(pba, new IteratedProgressIndicator(ProgressIndicator, 0.05));

            if (ProgressIndicator != null)
            {
                ProgressIndicator.SetCurrentScope(81, 90);
                ProgressIndicator.UpdateProgress(0.82, ProgressStatus.ProgressStatus_WriteTTSLanguangPack);
            }

            SyncTTSLanguangePack(pba, new IteratedProgressIndicator(ProgressIndicator, 0.05));

            if (ProgressIndicator != null)
            {
                ProgressIndicator.SetCurrentScope(91, 95);
                ProgressIndicator.UpdateProgress(0.92, ProgressStatus.ProgressStatus_WriteSensorSettingsFiles);
            }

            SyncSensorSettingsFiles(pba, new IteratedProgressIndicator(ProgressIndicator, 0.05));

            if (ProgressIndicator != null)
            {
                ProgressIndicator.SetCurrentScope(96, 100);
            }
            base.EndWrite(deviceInfo, pba, sessionID, codeplug);
            
            // The archive session is created only after the base EndWrite, so it follows the
            // completed write.
            if (NeedCreateArchiveForDiff())
            {
                base.IOController.CreateArchiveSession(sessionID);
                pba.CodeplugData.ArchiveSessionID = sessionID;
            }
            return pba;
        }

        /// <summary>
        /// Skips devices that do not report language pack info. With no packs in the PBA, nothing
        /// is written: the radio's current packs are read into the PBA instead. Otherwise only
        /// PcrLanguagePackInfo entries are synced, other entries are dropped silently, and the
        /// helper's available space is stored back on the PBA.
        /// </summary>
        private void SyncLanguangePack(PbaObject writePBA, IProgressIndicator subProgress)
        {
            if (!this.DeviceInfoFetcher.IsInfoSupported(DeviceInfoField.LanguagePackInfo))
            {
                return;
            }
            LanguagePackData callingPBADataSource = writePBA.LanguagePackData;
            if (callingPBADataSource == null || callingPBADataSource.LanguagePacks == null)
            {
                writePBA.LanguagePackData = ReadLanguagePacksInfo();
                return;
            }

            List<PcrLanguagePackInfo> languagePacks = new List<PcrLanguagePackInfo>();

            foreach (var language in callingPBADataSource.LanguagePacks)
            {
                PcrLanguagePackInfo pcrLanguagePackInfo = language as PcrLanguagePackInfo;
                if (pcrLanguagePackInfo != null)
                {
                    languagePacks.Add(pcrLanguagePackInfo);
                }
            }

            // Paradise and Light families pass a BLE flag to the helper.
            bool isBLEFamily = IsParadiseOrLightFamilies(ProductFamily.Family);
            PcrLanguageHelper helper = new PcrLanguageHelper(base.IOController, isBLEFamily);

            ContentSyncer<PcrLanguagePackInfo> syncer = new ContentSyncer<PcrLanguagePackInfo>(helper);
            syncer.Excute(languagePacks, subProgress);
            writePBA.LanguagePackData.AvailableSpace = helper.AvailabeSpace;
        }

        /// <summary>
        /// Runs only for Paradise or Light families. A missing set or a null item list makes the
        /// code remove any empty set and add the radio's file list, when one is read, in its place.
        /// Otherwise the PBA's items are synced through a helper built with the family's read file
        /// lists.
        /// </summary>
        private void SyncVoiceAnnouncementFiles(PbaObject writePBA, IProgressIndicator subProgress)
        {
            if (!IsParadiseOrLightFamilies(ProductFamily.Family))
            {
                return;
            }
            FileSet callingPBADataSource = writePBA.GetFileSetBySet("VoiceAnnouncement");
            if (callingPBADataSource == null || callingPBADataSource.FileItemsList == null)
            {
                if (callingPBADataSource != null)
                {
                    writePBA.FileSetList.Remove(callingPBADataSource);
                }
                var sysFiles = ReadVoiceAnnouncementFilesList(ProductFamily.VAReadFileLists);
                if (sysFiles != null)
                {
                    writePBA.FileSetList.Add(sysFiles);
                }
                return;
            }

            VoiceAnnouncementFileHelper helper = new VoiceAnnouncementFileHelper(this, ProductFamily.VAReadFileLists);

            ContentSyncer<FileItem> syncer = new ContentSyncer<FileItem>(helper);
            syncer.Excute(callingPBADataSource.FileItemsList, subProgress);
        }

        /// <summary>
        /// Follows SyncLanguangePack but uses the TTS fields, keeping only TTSLanguagePackInfo
        /// entries.
        /// </summary>
        private void SyncTTSLanguangePack(PbaObject writePBA, IProgressIndicator subProgress)
        {
            if (!this.DeviceInfoFetcher.IsInfoSupported(DeviceInfoField.TTSLanguagePackInfo))
            {
                return;
            }
            LanguagePackData callingPBADataSource = writePBA.TTSLanguagePackData;
            if (callingPBADataSource == null || callingPBADataSource.LanguagePacks == null)
            {
                writePBA.TTSLanguagePackData = ReadTTSLanguagePacksInfo();
                return;
            }

            List<TTSLanguagePackInfo> languagePacks = new List<TTSLanguagePackInfo>();

            foreach (var language in callingPBADataSource.LanguagePacks)
            {
                TTSLanguagePackInfo ttsLanguagePackInfo = language as TTSLanguagePackInfo;
                if (ttsLanguagePackInfo != null)
                {
                    languagePacks.Add(ttsLanguagePackInfo);
                }
            }

            bool isBLEFamily = IsParadiseOrLightFamilies(ProductFamily.Family);
            TTSLanguageHelper helper = new TTSLanguageHelper(base.IOController, isBLEFamily);

            ContentSyncer<TTSLanguagePackInfo> syncer = new ContentSyncer<TTSLanguagePackInfo>(helper);
            syncer.Excute(languagePacks, subProgress);
            writePBA.TTSLanguagePackData.AvailableSpace = helper.AvailabeSpace;
        }


        private void SyncSensorSettingsFiles(PbaObject writePBA, IProgressIndicator subProgress)
        {
            if (!IsParadiseOrPrimeFamilies(ProductFamily.Family))
            {
                return;
            }
            // Versions are compared ordinally as strings, so "150900" is skipped and "160000"
            // proceeds. This holds only while versions share the same digit count.
            if (string.Compare(DeviceInfoFetcher.CodeplugVersion, "160000", StringComparison.OrdinalIgnoreCase) < 0)
            {
                return;
            }
            FileSet callingPBADataSource = writePBA.GetFileSetBySet("SensorSettings");
            // As with voice announcements, an empty or missing set is replaced by the list read
            // from the radio, and nothing is written.
            if (callingPBADataSource == null || callingPBADataSource.FileItemsList == null)
            {
                if (callingPBADataSource != null)
                {
                    writePBA.FileSetList.Remove(callingPBADataSource);
                }
                var sysFiles = ReadSensorSettingsFilesList(ProductFamily.SensorReadFileLists);
                if (sysFiles != null)
                {
                    writePBA.FileSetList.Add(sysFiles);
                }
                return;
            }

            TedsSensorFileHelper helper = new TedsSensorFileHelper(this, ProductFamily.SensorReadFileLists);

            ContentSyncer<FileItem> syncer = new ContentSyncer<FileItem>(helper);
            try
            {
                syncer.Excute(callingPBADataSource.FileItemsList, subProgress);
            }
            catch (CommonCommunicationError.CommonCommunicationException ex)
            {
                // Only error 669 ends the sensor sync quietly; any other communication exception
                // is rethrown unchanged.
                if (ex.ErrorCode == IncorrectSensorTedsCfgErrorCode)
                {
                    return;
                }
                throw;
            }
        }

        /// <summary>
        /// Builds the codeplug to write from the radio's own ISH partitions, as listed for the
        /// product family. Radio headers in the application partition are passed to
        /// GetIshItemsToDelete, and the items it returns are removed. Then each PBA item in the
        /// application partition, or a CFS item when isCfsModifiedForCllDevice is set, replaces or
        /// adds to the radio copy. For example, radio A, B and PBA B', C give A, B', C, unless A
        /// was listed for deletion. The result carries the device's codeplug version.
        /// </summary>
        private PackedRadioData SyncCodeplug(PbaObject writePba)
        {
            IshItemCollection radioIshItems = new IshItemCollection();
            this.IshHandler.ReadIshPartions(radioIshItems, ProductFamily.ReadPartitions.ToArray(), this.ProgressIndicator, null, null);

            IshItemCollection pbaIshItems = writePba.GetCodeplugInIshItemCollection();

            List<IshHeader> ishTypeIDPariSetInRadio = new List<IshHeader>();
            radioIshItems.Headers.ToList().ForEach(header =>
            {
                if (header.PartitionNumber == ApplicationPartitionNumber)
                {
                    ishTypeIDPariSetInRadio.Add(header);
                }
            });

            // Deletion runs before the merge, so items re-added from the PBA are not removed
            // afterwards.
            GetIshItemsToDelete(writePba, ishTypeIDPariSetInRadio).ForEach(s => radioIshItems.Remove(s));

            foreach (IshHeader headers in pbaIshItems.Headers)
            {
                if (IsApplicationPartition(headers)
                    || (isCfsModifiedForCllDevice && IsCfsIshType(headers)))
                {
                    IshItem item = pbaIshItems[headers];
                    if (radioIshItems.ContainsHeader(headers))
                    {
                        radioIshItems.Update(headers, item);
                    }
                    else
                    {
                        radioIshItems.Add(headers, item);
                    }
                }
            }

            PackedRadioData pcrRadioData = new PackedRadioData();
            pcrRadioData.Initialize(radioIshItems);
            pcrRadioData.CPVersion = this.DeviceInfoFetcher.CodeplugVersion;

            return pcrRadioData;
        }


        /// <summary>
        /// Matches only ISH type 0x1130 in partition 0x87.
        /// </summary>
        private bool IsCfsIshType(IshHeader headers)
        {
            return headers.PartitionNumber == 0x87 && headers.IshType == 0x1130;
        }

        private static bool IsApplicationPartition(IshHeader headers)
        {
            return headers.PartitionNumber == ApplicationPartitionNumber;
        }

        /// <summary>
        /// The operation is a flag set, so the write-codeplug bit is tested with a mask. On
        /// archive-capable devices the radio is reset after a codeplug write that is not pending
        /// deployment, before the base closes the session.
        /// </summary>
        public override void CloseSession(ushort sessionId, RadioOperation operation, bool pendingDeploy)
        {
            if (!pendingDeploy && ((operation & RadioOperation.RadioOperation_WriteCodeplug) == RadioOperation.RadioOperation_WriteCodeplug)
                && NeedCreateArchiveForDiff())
            {
                base.IOController.ResetRadio();
            }

            base.CloseSession(sessionId, operation, pendingDeploy);
        }
        /// <summary>
        /// True for Paradise or Light families whose codeplug version is "030000" or higher by
        /// ordinal string comparison. Subclasses can override it to change the archive,
        /// program-mode and reset steps together.
        /// </summary>
        protected virtual bool NeedCreateArchiveForDiff()
        {
            return IsParadiseOrLightFamilies(ProductFamily.Family) && !(string.Compare(this.DeviceInfoFetcher.CodeplugVersion, "030000", StringComparison.OrdinalIgnoreCase) < 0);
        }
        /// <summary>
        /// Forwards directly to the IO controller rather than to the base implementation.
        /// </summary>
        public override bool UpdateProgrammingStatus(ProgrammingStatus status, ushort sessionID)
        {
            return base.IOController.UpdateProgrammingStatus(status, sessionID);
        }
    }
}
