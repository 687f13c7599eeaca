/*
 * Turns a RadioImage into the file path and a four-character id used for PCR transfers. The id
 * comes from a static table keyed by UpdateFileType, and any type not in the table gets "FILE".
 */
using System.Collections.Generic;
using Pritatro.Common.Communication.Pba;
using static Pritatro.Common.Communication.Pba.RadioImage;

namespace Pritatro.Common.Communication.SequenceManager
{
    class PCRImageFileInfo
    {
        //ImageFile path could be ACTUATOR_FILE,CODEPLUG_FILE,FIRMWARE_FILE(only PSD and mbn) from PBA
        public string ImageFilePath { get; }
        public string ImageFileId { get; }

        /// <summary>
        /// Only these seven types have their own id. Any other UpdateFileType takes the fallback in
        /// GetFileIdFromFileType.
        /// </summary>
        private static readonly Dictionary<UpdateFileType, string> FileType2Id = new Dictionary<UpdateFileType, string>
        {
            { UpdateFileType.PSD_IMAGE,     "PSD1" },
            { UpdateFileType.DSP_IMAGE,     "DSP1" },
            { UpdateFileType.CPG_IMAGE,     "CPG1" },
            { UpdateFileType.RAP_IMAGE,     "RAP1" },
            { UpdateFileType.SEC_IMAGE,     "SEC1" },
            { UpdateFileType.TUN_IMAGE,     "TUN1" },
            { UpdateFileType.UCL_IMAGE,     "UCL1" }
        };

        private string GetFileIdFromFileType(UpdateFileType type)
        {
            string id = string.Empty;
            // On a miss, TryGetValue sets id to null and the next line replaces it with "FILE", so
            // ImageFileId is never null. For example, CPG_IMAGE gives "CPG1".
            if (!FileType2Id.TryGetValue(type, out id))
            {
                id = "FILE";
            }
            return id;
        }

        public PCRImageFileInfo(RadioImage image)
        {
            ImageFilePath = image.FilePath;
            ImageFileId = this.GetFileIdFromFileType(image.FileType);
        }
    }
}
