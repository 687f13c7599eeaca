using System;
using System.Collections;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Version comparator class, which helps comparing versions of the format 02.35.00.
    /// Each part of the version is comparable between 2 versions and return immediately
    /// once it finds a part, that is different in one version compared to the other.
    /// </summary>
    internal class VersionComparator : IComparer
    {
        /// <summary>
        /// Compares two versions of the type "02.35.39".
        /// First response is determined by the leftmost part of both versions
        /// only if that is equal, then the next part is compared and so on.
        /// </summary>
        /// <param name="version1">The first version.</param>
        /// <param name="version2">The second version.</param>
        /// <returns>Returns a value indicating the relation of both versions:
        /// -1: If the first version is less than the second version.
        /// 0: If the first version is equal to the second version.
        /// 1: If the first version is greater than the second version.
        /// </returns>
        internal static int CompareVersions(string version1, string version2)
        {
            // Stays 0 when the strings match after lowercasing and removing periods.
            int comp = 0;

            // if both versions are null, they are equal
            if ((version1 == null) && (version2 == null))
                return comp;

            // if the first version is either null or empty while the second is not, the 
            // first version is to be considered as being 'less' than the second
            if ((version1 == null) || (version1 == string.Empty))
                return -1;

            // if the second version is either null or empty while the first is not, the 
            // first version is to be considered as being 'greater' than the second
            if ((version2 == null) || (version2 == string.Empty))
                return 1;

            // if the size of either version is less than what one would
            // be expecting in the format 02.35.00
            if ((version1.Length < 6) || (version2.Length < 6))
            {
                // The length check counts the periods, so "1.2.3" (5 characters) throws while
                // "123456" passes.
                throw new CommonCommunicationError.CommonCommunicationException
                    (CommonCommunicationError.CommonCommunicationErrorCode.EC000680_COMM_INVALID_VERSION_STRING);
            }

            // create local strings so as to not disturb the passing-in ones
            string ver1 = version1;
            string ver2 = version2;

            // convert to lowercase if not already
            ver1 = ver1.ToLowerInvariant();
            // Lowercasing makes prefix letters compare case-insensitively.
            ver2 = ver2.ToLowerInvariant();

            // remove periods from the string, since a string comparison function will be used
            // to achieve comparison
            ver1 = ver1.Replace(".", "");
            // "02.35.00" becomes "023500". Ordinal comparison then only follows numeric order when
            // parts share a width. "2.35.00" against "10.00.00" compares "23500" with "100000" and
            // returns 1, so parts must be zero-padded.
            ver2 = ver2.Replace(".", "");

            // Only this branch passes the result through Math.Sign, which limits it to -1, 0 or 1.
            if ((ver1 != ver2) && char.IsDigit(ver1[0]) && char.IsDigit(ver2[0]))
            {
                // both versions start with digits, so the whole string is compared from the left
                comp = Math.Sign(string.Compare(ver1, ver2, StringComparison.Ordinal));
            }
            else if (ver1 != ver2)
            {
                // get the first character of both versions
                // that is the alphabet at the begining of version
                char ver1Ch = (ver1[0]);
                // Also reached when only one side starts with a digit. That digit is then dropped
                // and treated as the prefix character.
                char ver2Ch = (ver2[0]);

                // remove the first one character from both strings
                ver1 = ver1.Remove(0, 1);
                ver2 = ver2.Remove(0, 1);

                // compare the remaining parts of the versions by using a string comparison
                // Negative value will be returned, that indicates the first version is less 
                comp = string.Compare(ver1, ver2, StringComparison.Ordinal);
                // The prefix only breaks ties. "b01.00.00" against "a02.00.00" gives a negative
                // result because "010000" < "020000". This result is not passed through Math.Sign,
                // so callers should test only its sign.
                if (comp == 0)
                {
                    // Compares ASCII value of first character of both versions
                    // If first character of first version is less than first character of second version
                    // Then indicate that the first version is less
                    if (ver1Ch < ver2Ch)
                    {
                        comp = -1;
                    }

                    // If first character of first version is greater than first character of second version
                    // Then indicate that the first version is greater
                    if (ver1Ch > ver2Ch)
                    {
                        comp = 1;
                    }
                }
            }

            return comp;
        }

        /// <summary>
        /// Compares this instance with a specified Object.
        /// </summary>
        /// <param name="x">The first version.</param>
        /// <param name="y">The second version.</param>
        /// <returns>
        /// Returns a value indicating the relation of both versions:
        /// -1: If the first version is less than the second version.
        /// 0: If the first version is equal to the second version.
        /// 1: If the first version is greater than the second version.
        /// </returns>
        public int Compare(object x, object y)
        {
            // Non-string arguments throw InvalidCastException. Null passes through to the null
            // handling.
            return CompareVersions((string)x, (string)y);
        }
    }
}
