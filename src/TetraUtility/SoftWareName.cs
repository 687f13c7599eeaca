/*
 * Parses a software image file name into release type, platform, type digits and version. The
 * constructor normalizes the name, matches it against an anchored pattern and stores the
 * normalized name plus each captured group. Every failure surfaces as a CCustomException carrying
 * SOFTWARE_NAME_INVALID. ValidateSoftWareName turns failures into null, and IsEqual compares the
 * normalized names of two such results.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// Encapsulation for software version name Parsing, verify
    /// </summary>
    public class SoftWareName
    {
        #region Constant Variable

        /// <summary>
        /// Used only for names without dots: the first 3 characters and the next 3 become the first
        /// two dot-separated parts, and the rest becomes the third.
        /// </summary>
        private const int PRODUCT_LINE_NAME_LENGTH = 3;

        private const int SOFTWARE_E2E_TYPE_LENGTH = 3;

        private const int SOFTWARE_VERSION_LENGTH = 4;

        /// <summary>
        /// Matches one letter, two digits, an optional dot, two captured digits and one uncaptured
        /// digit, another optional dot, then four digits with an optional trailing letter.
        /// </summary>
        private const string SOFTWARE_VERSION_PATTERN = 
            "(?<release_type>[a-zA-Z]{1})(?<platform_id>\\d{2})\\.?(?<e2e_type>\\d{1})(?<tea_type>\\d{1})\\d{1}\\.?(?<sw_version>\\d{4}[a-zA-Z]?)";

        private const string SOFTWARE_VERSION_RELEASE_TYPE_GROUP = "release_type";

        private const string SOFTWARE_VERSION_PLATFORM_ID_GROUP = "platform_id";

        private const string SOFTWARE_VERSION_E2E_TYPE_GROUP = "e2e_type";

        private const string SOFTWARE_VERSION_TEA_TYPE_GROUP = "tea_type";

        private const string SOFTWARE_VERSION_VERSION_GROUP = "sw_version";

        #endregion Constant Variable

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fullname"></param>
        public SoftWareName(string fullname)
        {
            try
            {

                // Null, empty or too-short input makes these string calls throw, and the last
                // catch turns that into the "invalid,4" exception.
                fullname = Path.GetFileName(fullname).Trim();
                fullname = string.Format("{0}{1}",
                         fullname.Substring(0, 1).ToUpperInvariant(),
                         fullname.Substring(1, fullname.Length - 1));

                // The name is upper-cased for the comparison, so .s19 and .z19 also match; the cut
                // removes the last four characters, dot included.
                if (fullname.ToUpperInvariant().EndsWith(".Z19", StringComparison.Ordinal)
                    || fullname.ToUpperInvariant().EndsWith(".S19", StringComparison.Ordinal))
                {
                    fullname = fullname.Substring(0, (fullname.Length - 4));
                }

                // For example, R010010241A becomes R01.001.0241A; a name with any dot is left as
                // it is, and the pattern accepts either form.
                if (!fullname.Contains("."))
                {

                    fullname = string.Format("{0}.{1}.{2}",
                             fullname.Substring(0, PRODUCT_LINE_NAME_LENGTH),
                             fullname.Substring(PRODUCT_LINE_NAME_LENGTH, SOFTWARE_E2E_TYPE_LENGTH),
                             fullname.Substring(PRODUCT_LINE_NAME_LENGTH + SOFTWARE_E2E_TYPE_LENGTH));
                }

                fullname = Regex.Replace(fullname, "[^\\u0000-\\u007F]", string.Empty).Trim();

                // The anchors require the whole name to match, so any text before or after the
                // version fails.
                System.Text.RegularExpressions.Regex sw_pattern = new Regex("^" + SOFTWARE_VERSION_PATTERN + "$");


                Match matcher = sw_pattern.Match(fullname);

                if (!matcher.Success)
                {
                    throw new CCustomException(CommRC.SOFTWARE_NAME_INVALID.ToString(), "software name is invalid,3!");
                }

                // Stores the normalized form, so r010010241A.s19 yields R01.001.0241A.
                SWVersion = fullname;

                ReleaseType = matcher.Groups[SOFTWARE_VERSION_RELEASE_TYPE_GROUP].Value;

                PlatformID = matcher.Groups[SOFTWARE_VERSION_PLATFORM_ID_GROUP].Value;

                E2EType = matcher.Groups[SOFTWARE_VERSION_E2E_TYPE_GROUP].Value;

                TEAType = matcher.Groups[SOFTWARE_VERSION_TEA_TYPE_GROUP].Value;

                VersionStr = matcher.Groups[SOFTWARE_VERSION_VERSION_GROUP].Value;
            }
            catch (CCustomException )
            {
                // Rethrown unchanged so a pattern mismatch is not wrapped again by the general
                // catch below.
                throw;
            }
            catch (Exception ex)
            {
                throw new CCustomException(CommRC.SOFTWARE_NAME_INVALID.ToString(), "software name is invalid,4!", ex);
            }
        }

        /// <summary>
        /// check the image name is equal or not
        /// </summary>
        /// <param name="appImageX"></param>
        /// <param name="appImageY"></param>
        /// <returns></returns>
        public static bool IsEqual(string appImageX,string appImageY)
        {
            SoftWareName name2E_x = ValidateSoftWareName(appImageX);
            SoftWareName name2E_y = ValidateSoftWareName(appImageY);

            if ( name2E_x==null || name2E_y == null  )
                return false;

            // Compares normalized text: R010010241A and r01.001.0241A both become R01.001.0241A
            // and match, but R01.0010241A keeps its single dot and does not.
            return name2E_x.SWVersion == name2E_y.SWVersion;
        }

        /// <summary>
        /// return null if fullname invalid
        /// </summary>
        /// <param name="fullname"></param>
        /// <returns></returns>
        public static SoftWareName ValidateSoftWareName(string fullname)
        {
            try
            {
                // Null, empty or unparsable names all give null instead of an exception.
                if (String.IsNullOrEmpty(fullname))
                {
                    return null;
                }
                return new SoftWareName(fullname);
            }
            catch 
            {
                return null;
            }
        }

        /// <summary>
        /// such as: R01.001.0241A
        /// </summary>
        public string SWVersion { get; private set; }

        /// <summary>
        /// such as: R.
        /// </summary>
        public string ReleaseType { get; private set; }

        /// <summary>
        /// such as: 01.
        /// </summary>
        public string PlatformID { get; private set; }

        /// <summary>
        /// such as: 0.
        /// </summary>
        public string E2EType { get; private set; }

        /// <summary>
        /// such as: 0.
        /// </summary>
        public string TEAType { get; private set; }

        /// <summary>
        /// such as: 0241A.
        /// </summary>
        public string VersionStr { get; private set; }

        /// <summary>
        /// return uint value for VersionStr,such as : 241 for 0241A.
        /// </summary>
        public uint PureVersion { get { return uint.Parse(PureVersionStr); } }

        /// <summary>
        /// such as: 0241.
        /// </summary>
        public string PureVersionStr { get { return VersionStr.Substring(0, 4); } }

        /// <summary>
        /// such as: R010010241A
        /// </summary>
        public string SWVersionNoDot
        {
            // For example, R01.001.0241A gives R010010241A.
            get { return SWVersion.Replace(".", ""); }
        }
    }
}
