/*
 * Adapts the radio's text-to-speech language packs to the generic content-sync helper. ListCurrent
 * fetches the packs and the free-space figure from the radio. Delete and Write send single packs
 * to the radio controller and adjust the free-space tally by each pack's size. The two comparers
 * decide which packs count as the same pack at a given version, and both hash only name and pack
 * ID so that packs differing in version still share a bucket. PreSync has no work to do here.
 */
using System.Collections.Generic;
using System.Linq;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.IshHandler;
using Pritatro.Common.Communication.Pba;

namespace Pritatro.Common.Communication.SequenceManager
{
    internal class TTSLanguageHelper : IContentHelper<TTSLanguagePackInfo>
    {
        private readonly IRadioCommand ioController;
        private readonly TTSLanguangPackDeleteComparer deleteComparer;
        private readonly TTSLanguangPackWriteComparer writeComparer;
        /// <summary>
        /// Passed unchanged to every delete and write command to choose the byte order of the pack
        /// ID.
        /// </summary>
        private readonly bool bigEndianForPackID;

        public TTSLanguageHelper(IRadioCommand controller, bool isBigEndianForPackID)
        {
            ioController = controller;
            bigEndianForPackID = isBigEndianForPackID;
            deleteComparer = new TTSLanguangPackDeleteComparer();
            writeComparer = new TTSLanguangPackWriteComparer();
        }

        #region IContentHelper<TTSLanguagePackInfo> Members

        /// <summary>
        /// A pack matches when name, pack ID and speaker agree and its version (major first, then
        /// minor) is no newer than the other pack's.
        /// </summary>
        public IEqualityComparer<TTSLanguagePackInfo> DeleteComparer
        {
            get { return deleteComparer; }
        }

        /// <summary>
        /// This is the mirror of the delete rule: the version must be no older.
        /// </summary>
        public IEqualityComparer<TTSLanguagePackInfo> WriteComparer
        {
            get { return writeComparer; }
        }

        public IList<TTSLanguagePackInfo> ListCurrent()
        {
            LanguagePackData packs = ioController.ReadTTSLanguagePackData();
            AvailabeSpace = packs.AvailableSpace;
            // OfType keeps only TTSLanguagePackInfo entries, dropping any other kind of pack and
            // any nulls.
            return packs.LanguagePacks.OfType<TTSLanguagePackInfo>().ToList();
        }

        public void PreSync( )
        {
            //do nothing
        }

        public void Delete(TTSLanguagePackInfo content)
        {
            TraceLogger.Instance.WriteVerbose("Delete TTSLanguagePackInfo [{0}] size [{1}]", content.PackID, content.Size);
            // The tally is raised before the delete command is sent, so it stays raised even if
            // the command throws.
            AvailabeSpace += content.Size;
            ioController.DeleteTTSLanguagePack(content.PackID,bigEndianForPackID);
        }

        public void Write(TTSLanguagePackInfo content, IProgressIndicator progressIndicator)
        {
            // Likewise the tally is lowered before the write is attempted.
            AvailabeSpace -= content.Size;
            TraceLogger.Instance.WriteVerbose("Write TTSLanguagePackInfo [{0}] size [{1}]", content.PackID, content.Size);
            ioController.WriteTTSLanguagePack(content, 1000, bigEndianForPackID, progressIndicator);
        }

        #endregion

        #region IContentHelper<TTSLanguagePackInfo> Members


        /// <summary>
        /// Read from the radio by ListCurrent, then kept up by Delete and Write.
        /// </summary>
        public uint AvailabeSpace
        {
            get;
            private set;
        }

        #endregion
    }

    internal class TTSLanguangPackDeleteComparer : IEqualityComparer<TTSLanguagePackInfo>
    {
        #region IEqualityComparer<TTSLanguagePackInfo> Members

        public bool Equals(TTSLanguagePackInfo x, TTSLanguagePackInfo y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if ((x == null) || (y == null))
            {
                return false;
            }

            // Not symmetric: x matches y when x's version is the same or older, e.g. x 1.2 against
            // y 1.5 is true, but x 1.5 against y 1.2 is false.
            return x.Name == y.Name && x.PackID == y.PackID &&
                   x.SpeakerName == y.SpeakerName
                   && (x.MajorVersion < y.MajorVersion || (x.MajorVersion == y.MajorVersion && x.MinorVersion <= y.MinorVersion));
        }

        public int GetHashCode(TTSLanguagePackInfo obj)
        {
            // Speaker and version are left out of the hash because Equals can hold across
            // versions; packs with the same name and pack ID therefore always hash alike.
            return string.Format("{0}_{1}", obj.Name, obj.PackID).GetHashCode();
        }

        #endregion
    }

    internal class TTSLanguangPackWriteComparer : IEqualityComparer<TTSLanguagePackInfo>
    {
        #region IEqualityComparer<TTSLanguagePackInfo> Members

        public bool Equals(TTSLanguagePackInfo x, TTSLanguagePackInfo y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if ((x == null) || (y == null))
            {
                return false;
            }

            // The opposite direction: x 1.5 against y 1.2 matches, as does 1.2 against 1.2, while
            // 1.2 against 1.5 does not.
            return x.Name == y.Name && x.PackID == y.PackID &&
                   x.SpeakerName == y.SpeakerName
                   && (x.MajorVersion > y.MajorVersion || (x.MajorVersion == y.MajorVersion && x.MinorVersion >= y.MinorVersion));
        }

        public int GetHashCode(TTSLanguagePackInfo obj)
        {
            return string.Format("{0}_{1}", obj.Name, obj.PackID).GetHashCode();
        }

        #endregion
    }
}
