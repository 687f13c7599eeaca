using System.Collections.Generic;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.IshHandler;
using Pritatro.Common.Communication.Pba;

namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// To sync Voice Announcement files from CPS to the radio.
    /// </summary>
    internal class VoiceAnnouncementFileHelper : IContentHelper<FileItem>
    {
        /// <summary>
        /// Same structure as the sensor file helper, applied to the voice announcement directories.
        /// </summary>
        private readonly ICpsFileSequenceManager fileSequenceManager;
        private readonly List<FileItem> dirToSync;
        private readonly IEqualityComparer<FileItem> comparer;
        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="sequenceManager">the cps file sequence manager</param>
        /// <param name="vaDir">The voice announcement directory list to sync</param>
        public VoiceAnnouncementFileHelper(ICpsFileSequenceManager sequenceManager, List<FileItem> vaDir)
        {
            fileSequenceManager = sequenceManager;
            dirToSync = vaDir;
            // One comparer serves both delete and write, so a file counts as present only when
            // partition, full path and size all match.
            comparer = new VoiceAnnouncementFileComparer();
        }

        #region IContentHelper<FileItem> Members

        /// <summary>
        /// To get the Comparer used when deleting the file
        /// </summary>
        public IEqualityComparer<FileItem> DeleteComparer
        {
            get { return comparer; }
        }

        /// <summary>
        /// To get the Comparer used when writing the file
        /// </summary>
        public IEqualityComparer<FileItem> WriteComparer
        {
            get { return comparer; }
        }

        /// <summary>
        /// To get the list of file in the radio, only the names should be filled.
        /// </summary>
        public IList<FileItem> ListCurrent()
        {
            List<FileItem> currentFilesInRadio = new List<FileItem>();
            // A null directory list gives an empty listing instead of an error.
            if (dirToSync != null)
            {
                foreach (FileItem directory in dirToSync)
                {
                    // Listings of all directories are concatenated, so a file name repeated across
                    // directories appears once per directory.
                    currentFilesInRadio.AddRange(fileSequenceManager.ReadFilesListInDir(directory));
                }
            }
            return currentFilesInRadio;
        }

        /// <summary>
        /// To do some pre-sync tasks
        /// nothing to do here 
        /// </summary>
        public void PreSync()
        { 
        }

        public void Delete(FileItem content)
        {
            fileSequenceManager.DeleteFile(content);
        }

        /// <summary>
        /// To write the voice announcement file to the Radio 
        /// </summary>
        /// <param name="content">FileItem voice announcement file to write to the radio, with FileContent!=null</param>
        /// <param name="progressIndicator">the progress Indicator interface</param>
        public void Write(FileItem content, IProgressIndicator progressIndicator)
        {
            // Progress is set to 0 first and to 1.0 in finally, even if WriteFile throws, so the
            // indicator always ends at complete.
            if (progressIndicator != null)
            {
                progressIndicator.UpdateProgress(0);
            }
            try
            {
                fileSequenceManager.WriteFile(content, progressIndicator);
            }
            finally
            {
                if (progressIndicator != null)
                {
                    progressIndicator.UpdateProgress(1.0);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// a helper comparer of the Voice Announcement file.
    /// will compare the FilePath, PartionID and FileSize of the file
    /// </summary>
    internal class VoiceAnnouncementFileComparer : IEqualityComparer<FileItem>
    {
        #region IEqualityComparer<FileItem> Members

        public bool Equals(FileItem x, FileItem y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if ((x == null) || (y == null))
            {
                return false;
            }
            // Size is part of equality, so a file with the same name but a changed size is treated
            // as a different file and is written again.
            return x.PartionID == y.PartionID && x.FilePath == y.FilePath && x.FileSize == y.FileSize;
        }

        public int GetHashCode(FileItem obj)
        {
            // The hash is built from the same three fields Equals compares.
            return string.Format("{0}_{1}_{2}",obj.FilePath, obj.PartionID, obj.FileSize).GetHashCode();
        }
        #endregion
    }
}
