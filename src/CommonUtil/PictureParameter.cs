using System;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The input of GetPictures and PushPictures on a mass-storage radio: the picture folder on
    /// the radio's drive, the zip archive on the PC, and the flag (delete the pictures after
    /// collecting them; replace the radio's pictures when pushing).
    /// </summary>
    [Serializable]
    public class PictureParameter
    {
        public string FolderPath { get; set; }

        public string ArchiveFile { get; set; }

        public bool bFlag { get; set; }
    }
}
