using System.Collections.Generic;
using System.IO;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.IshHandler;
using Pritatro.Common.Communication.Pba;

namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// Works in the reverse direction: Write reads a sensor file from the radio into filesInRadio,
    /// and Delete does nothing.
    /// </summary>
    internal class TedsSensorFileReadHelper : IContentHelper<FileItem>
    {
        private readonly List<FileItem> filesInServer;
        private readonly List<FileItem> filesInRadio;
        private readonly ICpsFileSequenceManager fileSequenceManager;
        private readonly IEqualityComparer<FileItem> comparer;
        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="sequenceManager">the cps file sequence manager</param>
        /// <param name="filesInServer">The sensor file list read from the CPS, must not be null when called</param>
        /// <param name="filesInRadio">The sensor file list read from the radio, must not be null when called</param>
        public TedsSensorFileReadHelper(ICpsFileSequenceManager sequenceManager, List<FileItem> filesInServer, List<FileItem> filesInRadio)
        {
            this.filesInServer = filesInServer;
            this.filesInRadio = filesInRadio;
            fileSequenceManager = sequenceManager;
            comparer = new TedsSensorFileReadHelperComparer();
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
        /// To get the list of file in the radio, only the names and PID should be filled.
        /// When call this method, the filesInServer and filesInRadio must has value
        /// </summary>
        public IList<FileItem> ListCurrent()
        {
            // Returns the PC-side list, while filesInRadio is filled only by Write.
            return filesInServer;
        }

        /// <summary>
        /// To do some pre-sync things
        /// Do Nothing   
        /// </summary>
        public void PreSync()
        {
            //Do nothing
        }

        /// <summary>
        /// Delete File
        /// Do Nothing
        /// </summary>
        /// <param name="content">The file to delete</param>
        public void Delete(FileItem content)
        {
            //Do nothing
        }

        /// <summary>
        /// To write the sensor file from the Radio to the CPS
        /// </summary>
        /// <param name="content">SensorFile sensor file to write to the radio, with FilePath(File name), PID and File size filled</param>
        /// <param name="progressIndicator">the progress Indicator interface</param>
        public void Write(FileItem content, IProgressIndicator progressIndicator)
        {
            if (progressIndicator != null)
            {
                progressIndicator.UpdateProgress(0);
            }
            try
            {
                // Reads the content from the radio before the local list is touched, so a failed
                // read leaves filesInRadio unchanged.
                FileItem file = fileSequenceManager.ReadFile(content);
                foreach (FileItem f in filesInRadio)
                {
                    // Matched on bare file name and partition only; the directory is ignored.
                    if (Path.GetFileName(f.FilePath) == Path.GetFileName(file.FilePath) && f.PartionID == file.PartionID)
                    {
                        f.FileSize = file.FileSize;
                        f.FileContent = file.FileContent;
                        // The existing entry is updated in place, and the return still runs the
                        // finally block.
                        return;
                    }
                }
                // New entries are stored without their directory, matching the name-only
                // comparison.
                file.FilePath = Path.GetFileName(file.FilePath);
                filesInRadio.Add(file);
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

    internal class TedsSensorFileReadHelperComparer : IEqualityComparer<FileItem>
    {
        #region IEqualityComparer<FileItem> Members

        /// <summary>
        /// two sensor file are the same if the Paritiotion ID and the file name are the same
        /// do not care about the directory name because it may be different in CPS and Radio
        /// </summary>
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
            // A zero-size entry never equals another instance, only itself by reference, so a
            // listed file without a size is always read.
            return x.PartionID == y.PartionID && Path.GetFileName(x.FilePath) == Path.GetFileName(y.FilePath) && x.FileSize != 0 && y.FileSize != 0;
        }

        public int GetHashCode(FileItem obj)
        {
            // The hash leaves out size and directory, so items that Equals treats as equal always
            // hash alike.
            return string.Format("{0}_{1}", Path.GetFileName(obj.FilePath), obj.PartionID).GetHashCode();
        }
        #endregion
    }
}
