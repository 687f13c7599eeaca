using System;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.TetraUtility;

namespace Pritatro.Common.Communication.Pba
{
    /// <summary>
    /// A Tetra flash pack, as the radio or a software package lists it, or as the caller selects
    /// it for writing: its ID (the number it is compared by), type, image name (PackFilePath, the
    /// name the pack goes by in the package), version and the software package it comes from.
    /// </summary>
    [Serializable]
    public class TetraLanguagePackInfo : LanguagePackBase
    {
        public string PackID { get; set; }

        public fp_pack_type_t PackType { get; set; }

        public string PackFilePath { get; set; }

        /// <summary>
        /// The software package (.z19) the pack is written from; empty for the radio's own packs.
        /// </summary>
        public string sourceFilePath { get; set; }

        public uint Size { get; set; }

        public int ProductPlatform { get; set; }

        public int ReleaseNumber { get; set; }

        public int Revision { get; set; }

        public int SubRevision { get; set; }

        /// <summary>
        /// Whether the pack is selected to be in the radio.
        /// </summary>
        public bool Selected { get; set; }

        /// <summary>
        /// Takes over what the pack header gives.
        /// </summary>
        public void Initialize(PackHeader header)
        {
            PackID = header.compareID.ToString(System.Globalization.CultureInfo.InvariantCulture);
            PackType = header.type;
            PackFilePath = header.imageName;
            Size = header.size;
            ProductPlatform = (int)header.productPlatform;
            ReleaseNumber = (int)header.releaseNumber;
            Revision = (int)header.revision;
            SubRevision = (int)header.subRevision;
            Selected = header.select;
        }
    }
}
