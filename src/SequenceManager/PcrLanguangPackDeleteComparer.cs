namespace Pritatro.Common.Communication.SequenceManager
{
    using System.Collections.Generic;
    using Communication.Pba;

    /// <summary>
    /// Equality comparer for PcrLanguagePackInfo
    /// </summary>
    internal class PcrLanguangPackDeleteComparer : IEqualityComparer<PcrLanguagePackInfo>
    {
        /// <summary>
        /// Returns true, if the content of x and y is euqals.
        /// </summary>
        /// <param name="x">For comparing PcrLanguagePackInfo</param>
        /// <param name="y">For comparing PcrLanguagePackInfo</param>
        /// <returns>Returns true, if the content of x and y is equals.</returns>
        public bool Equals(PcrLanguagePackInfo x, PcrLanguagePackInfo y)
        {
            if (x == y)
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            // The match is one-sided and the order matters: x matches y when the name and ID are
            // equal and x's version (major first, then minor) is not higher than y's. For example, x 1.5 and y 2.3
            // match, but not the other way round.
            return x.Name == y.Name && x.PackID == y.PackID
                && (x.MajorVersion < y.MajorVersion || (x.MajorVersion == y.MajorVersion && x.MinorVersion <= y.MinorVersion));
        }

        /// <summary>
        /// Hash code for PcrLanguagePackInfo
        /// </summary>
        /// <param name="obj">For calculating hashcode</param>
        /// <returns>Hash code for PcrLanguagePackInfo</returns>
        public int GetHashCode(PcrLanguagePackInfo obj)
        {
            // The hash uses only the name and ID, so packs that differ only in version land in the
            // same bucket, which Equals needs.
            return string.Format("{0}_{1}", obj.Name, obj.PackID).GetHashCode();
        }
    }
}
