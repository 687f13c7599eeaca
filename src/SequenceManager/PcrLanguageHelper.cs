namespace Pritatro.Common.Communication.SequenceManager
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Communication.CommonUtil;
    using Communication.IshHandler;
    using Communication.Pba;

    /// <summary>
    /// Class to help sync pcr language packs
    /// </summary>
    internal class PcrLanguageHelper : IContentHelper<PcrLanguagePackInfo>
    {
        /// <summary>
        /// The radio command instance to operate pcr language pack.
        /// </summary>
        private readonly IRadioCommand ioController;

        /// <summary>
        /// Indicates whether the radio is bigEndian
        /// </summary>
        private readonly bool bigEndianForPackID;

        /// <summary>
        /// Instance of PcrLanguangPack Delete Comparer class
        /// </summary>
        private readonly PcrLanguangPackDeleteComparer deleteComparer;

        /// <summary>
        /// Instance of PcrLanguage pack write comparer class
        /// </summary>
        private readonly PcrLanguangPackWriteComparer writeComparer;

        /// <summary>
        /// always bypass them during sync. 
        /// </summary>
        private static readonly PcrLanguagePackInfo[] BypassLanguangPack = new[] { new PcrLanguagePackInfo() { PackID = "en-us", Name = "English" } };

        /// <summary>
        /// Initializes a new instance of the PcrLanguageHelper class
        /// </summary>
        /// <param name="controller">Instance of IRadioCommand</param>
        /// <param name="isBigEndianForPackID">indicates weather big endian or not</param>
        public PcrLanguageHelper(IRadioCommand controller, bool isBigEndianForPackID)
        {
            // A null controller is not checked here; it fails on first use.
            this.ioController = controller;
            this.bigEndianForPackID = isBigEndianForPackID;
            this.deleteComparer = new PcrLanguangPackDeleteComparer();
            this.writeComparer = new PcrLanguangPackWriteComparer();
        }

        /// <summary>
        /// Gets equality comparer for PcrLanguagePackInfo
        /// </summary>
        public IEqualityComparer<PcrLanguagePackInfo> DeleteComparer
        {
            get { return this.deleteComparer; }
        }

        /// <summary>
        /// Gets equality comparer for PcrLanguagePackInfo
        /// </summary>
        public IEqualityComparer<PcrLanguagePackInfo> WriteComparer
        {
            get { return this.writeComparer; }
        }

        /// <summary>
        /// Gets available space for pcr language pack.
        /// </summary>
        public uint AvailabeSpace { get; private set; }

        /// <summary>
        /// Finds the current language packs.
        /// </summary>
        /// <returns>Returns the current language packs.</returns>
        public IList<PcrLanguagePackInfo> ListCurrent()
        {
            // The space figure is reset here from the radio; Delete and Write then keep it updated
            // locally without asking the radio again.
            this.AvailabeSpace = this.ioController.GetAvailabeSpaceForLanguagePack();
            TraceLogger.Instance.WriteVerbose("Current AvailabeSpaceForLanguagePack [{0}]", this.AvailabeSpace);

            return this.ioController.ReadLanguagePackInfo();
        }

        /// <summary>
        /// pre-sync 
        /// </summary>
        public void PreSync()
        {
            // nothing to do
        }

        /// <summary>
        /// Deletes the specified language pack.
        /// </summary>
        /// <param name="content">The language pack to be deleted.</param>
        public void Delete(PcrLanguagePackInfo content)
        {
            // bypass them
            if (BypassLanguagePack(content))
            {
                return;
            }

            TraceLogger.Instance.WriteVerbose("Delete PcrLanguagePackInfo [{0}] size [{1}]", content.PackID, content.Size);
            // The freed space is added back before the radio delete runs, so it is counted even if
            // the delete then fails.
            this.AvailabeSpace += content.Size;
            this.ioController.DeleteLanguagePack(content.PackID, this.bigEndianForPackID);
        }

        /// <summary>
        /// Write the specified language pack.
        /// </summary>
        /// <param name="content">the language pack</param>
        /// <param name="progressIndicator">Progress indicator for progress update (can be null)</param>
        public void Write(PcrLanguagePackInfo content, IProgressIndicator progressIndicator)
        {
            // bypass them
            if (BypassLanguagePack(content))
            {
                if (progressIndicator != null)
                {
                    // A skipped pack is still reported as complete, so the overall progress of a
                    // sync reaches its end.
                    progressIndicator.UpdateProgress(1);
                }

                return;
            }

            // AvailabeSpace is unsigned, so writing a pack larger than the recorded space wraps
            // around to a very large value instead of going negative.
            this.AvailabeSpace -= content.Size;
            TraceLogger.Instance.WriteVerbose("Write PcrLanguagePackInfo [{0}] size [{1}]", content.PackID, content.Size);
            this.ioController.WriteLanguagePack(content, 1000, this.bigEndianForPackID, progressIndicator);
        }

        /// <summary>
        /// Determines whether [is ignore language pack] [the specified pack id].
        /// </summary>
        /// <param name="content">The pack id.</param>
        /// <returns>Returns a value indicating whether bypass the language pack</returns>
        private static bool BypassLanguagePack(PcrLanguagePackInfo content)
        {
            // A pack is skipped only when both its ID and its name match an entry, without regard
            // to case.
            return BypassLanguangPack.Where(x => string.Equals(x.PackID, content.PackID, StringComparison.OrdinalIgnoreCase) && string.Equals(x.Name, content.Name, StringComparison.OrdinalIgnoreCase)).Any();
        }
    }
}
