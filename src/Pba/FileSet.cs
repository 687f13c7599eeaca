using System;
using System.Collections.Generic;

namespace Pritatro.Common.Communication.Pba
{
    /// <summary>
    /// A named group of files carried by a PBA, for example "WelcomeBitmap" or "VoiceAnnouncement".
    /// </summary>
    [Serializable]
    public class FileSet
    {
        public string Name { get; set; }

        public List<FileItem> FileItemsList { get; set; } = new List<FileItem>();
    }
}
