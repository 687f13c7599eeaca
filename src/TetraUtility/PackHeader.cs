using System;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// What the pack selection knows of one flash pack: its header fields, the image name that
    /// identifies it, the ID it is compared by (language ID, font ID, or the base language of a
    /// local language pack), the language-font ID that ties a font to a language, and whether the
    /// user selected it and may change it.
    /// </summary>
    [Serializable]
    public class PackHeader : ICloneable
    {
        public fp_pack_type_t type;
        public uint size;
        public uint productPlatform;
        public uint releaseNumber;
        public uint revision;
        public uint subRevision;
        public string imageName = string.Empty;
        public string packid = string.Empty;
        public uint compareID;
        public uint languageFontID;
        public bool select;
        public bool enable = true;

        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// True when the two packs cannot be in the radio together: another pack of the same type
        /// with the same ID (any other pack of the same type, for the mandatory types). A null
        /// pack counts as a conflict, as in FPBase.IsConflict.
        /// </summary>
        public bool IsConflict(PackHeader other)
        {
            if (other == null)
            {
                return true;
            }
            if (other.type != type || string.Equals(other.imageName, imageName, StringComparison.Ordinal))
            {
                return false;
            }
            return !IsOptional(type) || other.compareID == compareID;
        }

        /// <summary>
        /// The Gemstone BMP rule: a Gemstone BMP radio keeps one pack per type and ID and font
        /// binding, so two packs conflict only when type, ID and language-font ID all match (for
        /// the mandatory types, the type alone).
        /// </summary>
        public bool IsGemstoneBMPFPConflict(PackHeader other)
        {
            if (other == null)
            {
                return true;
            }
            return IsConflict(other) && (!IsOptional(type) || other.languageFontID == languageFontID);
        }

        /// <summary>
        /// How other follows when this pack is selected (selected true) or deselected: a pack
        /// that conflicts with a selected pack is deselected; the fonts of a language pack follow
        /// it, selected with it and deselected with it. Any other pack is not affected.
        /// </summary>
        public FP_DEPENDENCE_E GetDependence(PackHeader other, bool selected)
        {
            if (other == null || string.Equals(other.imageName, imageName, StringComparison.Ordinal))
            {
                return FP_DEPENDENCE_E.FP_DEPENDENCE_INVALID;
            }
            if (selected && IsConflict(other))
            {
                return FP_DEPENDENCE_E.FP_DEPENDENCE_DESELECT;
            }
            if (type == fp_pack_type_t.FP_PCKT_TYPE_LANGUAGE && other.type == fp_pack_type_t.FP_PCKT_TYPE_FONT
                && other.languageFontID == languageFontID)
            {
                return selected ? FP_DEPENDENCE_E.FP_DEPENDENCE_SELECT : FP_DEPENDENCE_E.FP_DEPENDENCE_DESELECT;
            }
            return FP_DEPENDENCE_E.FP_DEPENDENCE_INVALID;
        }

        private static bool IsOptional(fp_pack_type_t packType)
        {
            return packType == fp_pack_type_t.FP_PCKT_TYPE_LANGUAGE || packType == fp_pack_type_t.FP_PCKT_TYPE_FONT
                || packType == fp_pack_type_t.FP_PCKT_TYPE_LOCAL_LANG_PACK;
        }
    }
}
