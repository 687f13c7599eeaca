namespace Pritatro.Common.Communication.SequenceManager
{
    using System.Collections.Generic;
    using Communication.Pba;

    /// <summary>
    /// Equality comparer for PcrLanguagePackInfo
    /// </summary>
    internal class PcrLanguangPackWriteComparer : IEqualityComparer<PcrLanguagePackInfo>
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

            // The opposite of the delete comparer: x matches y when x's version (major first, then
            // minor) is not lower than y's. For example, x 2.3 and y 1.9 match.
            return x.Name == y.Name && x.PackID == y.PackID
                && (x.MajorVersion > y.MajorVersion || (x.MajorVersion == y.MajorVersion && x.MinorVersion >= y.MinorVersion));
        }

        /// <summary>
        /// Hash code for PcrLanguagePackInfo
        /// </summary>
        /// <param name="obj">For calculating hashcode</param>
        /// <returns>Hash code for PcrLanguagePackInfo</returns>
        public int GetHashCode(PcrLanguagePackInfo obj)
        {
            // The version is left out of the hash so that packs Equals treats as matching always
            // share a hash code.
            return string.Format("{0}_{1}", obj.Name, obj.PackID).GetHashCode();
        }
    }
}
