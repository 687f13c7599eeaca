using System;

namespace Pritatro.Common.Communication.Pba
{
    /// <summary>
    /// A PCR partition image: the radio address range it covers, whether it belongs to the remote
    /// board, and its bytes once read from the local file.
    /// </summary>
    [Serializable]
    public class PcrMemoryImage : RadioImage
    {
        /// <summary>
        /// True for an image of the remote (receiver) board of a dual device.
        /// </summary>
        public bool RemoteImage { get; set; }

        public int ImageSize { get; set; }

        /// <summary>
        /// The image bytes, filled from the file at FilePath.
        /// </summary>
        public byte[] fileData;
    }
}
