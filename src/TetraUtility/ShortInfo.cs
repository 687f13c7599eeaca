/*
 * Reads a line-based manifest and answers, per radio hardware configuration, which boot loader,
 * upstart kernel, flash pack and hardware component files apply. The constructor sorts each line
 * into one of three cases: a CODEPLUG line sets CpVersion, lines containing HWCOMPATIBLE: are
 * skipped, and every other non-blank line must have the form TAG[pairs] -> path or reading stops
 * with an exception. Entries are kept in one list per tag, in file order. The hardware-aware
 * getters keep only entries whose pairs all occur in the radio's comma-separated configuration.
 * They sort those entries by how many pairs each has, so the last one is the most specific match.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Pritatro.Common.Communication.TetraUtility
{
    internal class ShortInfo
    {

        /// <summary>
        /// Holds the text after "CODEPLUG =" with every dot removed, so "1.2.3" becomes "123".
        /// Trailing spaces stay, because the greedy capture takes them. It stays null when no such
        /// line appears.
        /// </summary>
        public string CpVersion { get; private set; }

        /// <summary>
        /// Each list stays null until the first line with its tag is parsed, which is why every
        /// accessor checks for null as well as for a zero count.
        /// </summary>
        private  List<HWConfigurationInfoSection> _bl2Infos;
        private  List<HWConfigurationInfoSection> _bl3Infos;
        private  List<HWConfigurationInfoSection> _ukInfos;
        /// <summary>
        /// Holds the DRM_PATH entries, which GetFlashPack reads.
        /// </summary>
        private  List<HWConfigurationInfoSection> _fpInfos;
        private List<HWConfigurationInfoSection> _fukInfos;
        /// <summary>
        /// Holds the HW_COMPONENTS entries, whose paths have their backslashes removed while
        /// parsing.
        /// </summary>
        private  List<HWConfigurationInfoSection> _hwComponentInfos;

        public ShortInfo(Stream stream)
        {
            // Disposing the reader also closes the stream that was passed in.
            using (StreamReader sr = new StreamReader(stream))
            {
                string readLine;
                while ((readLine = sr.ReadLine()) != null)
                {
                    // The CODEPLUG test runs first, so a CODEPLUG line that also contains
                    // HWCOMPATIBLE: still sets the version.
                    Regex regexCP = new Regex(@"^\s*CODEPLUG\s*=\s*(.*)\s*$");
                    Match mCP = regexCP.Match(readLine);
                    Regex regexHwComponent = new Regex(@"^.*HWCOMPATIBLE:.*$");
                    Match mHwComponent = regexHwComponent.Match(readLine);
                    if (mCP != null && mCP.Success)
                    {
                        if (mCP.Groups.Count == 2)
                        {
                            CpVersion = mCP.Groups[1].Value.Replace(".", "");
                        }
                        else
                        {
                            throw new CCustomException("not formal z19 files");
                        }
                    }
                    else if (mHwComponent == null || !mHwComponent.Success)
                    {
                        if (!string.IsNullOrWhiteSpace(readLine))
                        {
                            // Trimming lets the anchored tag-line pattern accept indented lines.
                            ParseHWCompoentInfo(readLine.Trim());
                        }
                    }
                }
            }
        }

        private const string TAG_DRM_PATH = "DRM_PATH";
        private const string TAG_BL2 = "BL2";
        private const string TAG_BL3 = "BL3";
        private const string TAG_UK = "UK";
        private const string TAG_FUK = "FUK";
        private const string TAG_HWCOMPONENTS = "HW_COMPONENTS";

        /// <summary>
        /// Only BL2 entries count here, so a manifest with only BL3 or UK lines reports false.
        /// </summary>
        public bool ContainsBootLoader => _bl2Infos != null && _bl2Infos.Count > 0;


        /// <summary>
        /// Returns null only when there are no BL2 lines. Otherwise it returns the last, most
        /// specific match. When no entry fits the configuration, that match is the empty default
        /// entry, so the result is "".
        /// </summary>
        public string GetBootLoader2(string radioHWConfig)
        {
            if (_bl2Infos != null && _bl2Infos.Count > 0)
            {
                List<HWConfigurationInfoSection> matchedBl2Infos = FilterPairedHWComponent(radioHWConfig, _bl2Infos);
                if (matchedBl2Infos.Count >= 0)
                {
                    return matchedBl2Infos.Last().Path;
                }
            }
            return null;
        }

        /// <summary>
        /// Works like GetBootLoader2, but over the BL3 entries.
        /// </summary>
        public string GetBootLoader3(string radioHWConfig)
        {
            if (_bl3Infos != null && _bl3Infos.Count > 0)
            {
                List<HWConfigurationInfoSection> matchedBl3Infos = FilterPairedHWComponent(radioHWConfig, _bl3Infos);
                if (matchedBl3Infos.Count >= 0)
                {
                    return matchedBl3Infos.Last().Path;
                }
            }
            return null;
        }

        /// <summary>
        /// Works like GetBootLoader2, but over the UK entries.
        /// </summary>
        public string GetUpstartKernel(string radioHWConfig)
        {
            if (_ukInfos != null && _ukInfos.Count > 0)
            {
                List<HWConfigurationInfoSection> matchedUKInfos = FilterPairedHWComponent(radioHWConfig, _ukInfos);
                if (matchedUKInfos.Count >= 0)
                {
                    return matchedUKInfos.Last().Path;
                }
            }
            return null;
        }

        /// <summary>
        /// Takes the first FUK entry without any hardware filtering.
        /// </summary>
        public string GetFactoryUpstartKernelName()
        {
            if (_fukInfos != null && _fukInfos.Count > 0)
            {
                return _fukInfos[0].Path;
            }
            return null;
        }

        /// <summary>
        /// Reads the version from the first BL2 entry in file order, whatever the radio
        /// configuration.
        /// </summary>
        public string BootLoader2Ver
        {
            get
            {
                if (_bl2Infos != null && _bl2Infos.Count > 0)
                {
                    return GetPlatFileVersion(_bl2Infos[0].Path);
                }
                return null;
            }
        }

        public string BootLoader3Ver
        {
            get
            {
                if (_bl3Infos != null && _bl3Infos.Count > 0)
                {
                    return GetPlatFileVersion(_bl3Infos[0].Path);
                }
                return null;
            }
        }

        public string UpstartKernelVer
        {
            get
            {
                if (_ukInfos != null && _ukInfos.Count > 0)
                {
                    return GetPlatFileVersion(_ukInfos[0].Path);
                }
                return null;
            }
        }

        public bool ContainsFuk => _fukInfos != null && _fukInfos.Count > 0;

        public bool ContainsHwComponents => _hwComponentInfos != null && _hwComponentInfos.Count > 0;

        /// <summary>
        /// Returns the path of the first HW_COMPONENTS entry, already stripped of backslashes.
        /// </summary>
        public string HwComponentFolderName
        {
            get
            {
                if (_hwComponentInfos != null && _hwComponentInfos.Count > 0)
                {
                    return _hwComponentInfos[0].Path;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the paths of all matching DRM_PATH entries, ordered by pair count. The first
        /// element is always "", from the default entry that FilterPairedHWComponent inserts.
        /// </summary>
        public string[] GetFlashPack(string radioHWConfig)
        {
            if (_fpInfos == null || _fpInfos.Count == 0)
            {
                return null;
            }
            List<HWConfigurationInfoSection> matchedFPInfos = FilterPairedHWComponent(radioHWConfig, _fpInfos);
            string[] paths = new string[matchedFPInfos.Count];
            for (int i = 0; i < paths.Length; i++)
            {
                paths[i] = matchedFPInfos[i].Path;
            }
            return paths;
        }


        #region  解析 shortInfo
        /// <summary>
        /// Takes the second dash-separated part of the bare file name, so "dir\bl2-R0100.s19" gives
        /// "R0100". A name without a dash throws IndexOutOfRangeException.
        /// </summary>
        private static string GetPlatFileVersion(string fileName)
        {
            return Path.GetFileNameWithoutExtension(fileName).Split('-')[1];
        }

        /// <summary>
        /// Because this is a struct, a section read from or added to a list is a copy, and editing
        /// it afterwards leaves the stored one unchanged.
        /// </summary>
        private struct HWConfigurationInfoSection
        {
            public string[] HWConfigurationInfo { get; set; }
            public string Path { get; set; }

            public HWConfigurationInfoSection(string[] hwConfigurationInfo, string path)
            {
                // Assigning a fresh value clears every field first, so the auto-property setters
                // can run on a fully assigned struct.
                this = new HWConfigurationInfoSection();
                HWConfigurationInfo = hwConfigurationInfo;
                Path = path;
            }
        }

        /// <summary>
        /// A line that fails the syntax check throws. A line with valid syntax but an unknown tag
        /// is accepted and dropped by the default case.
        /// </summary>
        private void ParseHWCompoentInfo(string readLine)
        {
            if (VerifyHWCompoentInfo(readLine, out string tag, out string[] hw_configuration_info, out string path))
            {
                HWConfigurationInfoSection section = new HWConfigurationInfoSection(hw_configuration_info, path);
                switch (tag)
                {
                    case TAG_FUK:
                        if (_fukInfos == null)
                        {
                            _fukInfos = new List<HWConfigurationInfoSection>();
                        }
                        _fukInfos.Add(section);
                        break;
                    case TAG_BL2:
                        if (_bl2Infos == null)
                        {
                            _bl2Infos = new List<HWConfigurationInfoSection>();
                        }
                        _bl2Infos.Add(section);
                        break;
                    case TAG_UK:
                        if (_ukInfos == null)
                        {
                            _ukInfos = new List<HWConfigurationInfoSection>();
                        }
                        _ukInfos.Add(section);
                        break;
                    case TAG_BL3:
                        if (_bl3Infos == null)
                        {
                            _bl3Infos = new List<HWConfigurationInfoSection>();
                        }
                        _bl3Infos.Add(section);
                        break;
                    case TAG_DRM_PATH:
                        if (_fpInfos == null)
                        {
                            _fpInfos = new List<HWConfigurationInfoSection>();
                        }
                        _fpInfos.Add(section);
                        break;
                    case TAG_HWCOMPONENTS:
                        if (_hwComponentInfos == null)
                        {
                            _hwComponentInfos = new List<HWConfigurationInfoSection>();
                        }
                        // The path is set on the local copy before Add, because Add stores a copy.
                        // Removing the backslashes turns a wrapped path such as \sta dir\ into
                        // "sta dir".
                        section.Path = path.Replace("\\", "");
                        _hwComponentInfos.Add(section);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                throw new CCustomException("not formal z19 files:" + readLine);
            }
        }

        private bool VerifyHWCompoentInfo(string readLine, out string tag, out string[] hw_configuration_info, out string path)
        {
            // Group 1 is the tag, an identifier. Group 3 is the optional bracketed list of
            // digit:digit pairs. Group 5 is the path after "->", either wrapped in backslashes
            // (spaces allowed) or a run of non-space characters. For example, "UK[1:2, 3:4] ->
            // uk-R2.s19" gives tag "UK", pairs "1:2" and " 3:4", and path "uk-R2.s19".
            Match m = Regex.Match(readLine, @"^([a-zA-Z_][a-zA-Z0-9_]*)(\[(\s*[0-9]+:[0-9]+(\s*,\s*[0-9]+:[0-9]+)*\s*)\])?\s*->\s*((\\.*\\)|(\S*))$");
            if (m == null || !m.Success)
            {
                tag = null;
                hw_configuration_info = null;
                path = null;
                return false;
            }
            tag = m.Groups[1].Value;
            string hw_configuration_info_string = m.Groups[3].Value;
            path = m.Groups[5].Value;
            // Without brackets, group 3 is empty and the split yields an empty array. Such an
            // entry matches every radio configuration. Spaces left around pairs are trimmed later,
            // when they are compared.
            hw_configuration_info = hw_configuration_info_string.Trim().Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            return true;
        }


        /// <summary>
        /// Keeps the entries whose every pair occurs in radioHWConfig, then adds an empty default
        /// entry and orders the result by pair count. The result is never empty, so Last() in the
        /// getters cannot throw.
        /// </summary>
        private static List<HWConfigurationInfoSection> FilterPairedHWComponent(string radioHWConfig, List<HWConfigurationInfoSection> hwComponentInfos)
        {
            List<HWConfigurationInfoSection> matchedHWComponentInfos = new List<HWConfigurationInfoSection>();
            // A null configuration throws here, while an empty string becomes one empty item that
            // matches no pair.
            string[] radioHWConfigs = radioHWConfig.Split(',');
            for (int i = 0; i < hwComponentInfos.Count; i++)
            {
                if (CompareHWConfiguration(radioHWConfigs, hwComponentInfos[i].HWConfigurationInfo))
                {
                    matchedHWComponentInfos.Add(hwComponentInfos[i]);
                }
            }
            HWConfigurationInfoSection defaultone = new HWConfigurationInfoSection(new string[0], "");
            // Inserted at index 0 with zero pairs, the default stays ahead of any other zero-pair
            // entries after the stable sort.
            matchedHWComponentInfos.Insert(0, defaultone);
            SortHWComponentInfos(ref matchedHWComponentInfos);

            return matchedHWComponentInfos;
        }

        /// <summary>
        /// Returns true when each manifest pair equals some trimmed radio value. For radio
        /// "1:2,3:4", the entry ["3:4"] matches, while ["3:4","5:6"] fails on "5:6".
        /// </summary>
        private static bool CompareHWConfiguration(string[] radioHWConfig, string[] shortinfoHWConfig)
        {
            for (int i = 0; i < shortinfoHWConfig.Count(); i++)
            {
                for (int j = 0; j < radioHWConfig.Count(); j++)
                {
                    if (shortinfoHWConfig[i].Trim() == radioHWConfig[j].Trim())
                    {
                        break;
                    }
                    // This is reached only after the final radio value was compared without a
                    // match.
                    if (j == radioHWConfig.Count() - 1)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// A bubble sort by ascending pair count. It swaps only when a count is strictly greater,
        /// so entries with equal counts keep file order, and among equally specific matches the
        /// later line in the manifest wins.
        /// </summary>
        private static void SortHWComponentInfos(ref List<HWConfigurationInfoSection> matchedHWComponentInfos)
        {
            for (int i = 0; i < matchedHWComponentInfos.Count - 1; i++)
            {
                for (int j = 0; j < matchedHWComponentInfos.Count - i - 1; j++)
                {
                    if (matchedHWComponentInfos[j].HWConfigurationInfo.Count() > matchedHWComponentInfos[j + 1].HWConfigurationInfo.Count())
                    {
                        HWConfigurationInfoSection temp = new HWConfigurationInfoSection();
                        temp = matchedHWComponentInfos[j];
                        matchedHWComponentInfos[j] = matchedHWComponentInfos[j + 1];
                        matchedHWComponentInfos[j + 1] = temp;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Compares the exact, case-sensitive name against every BL2 entry, ignoring hardware
        /// pairs.
        /// </summary>
        internal bool IsBootLoader2S19(string fileName)
        {
            if (_bl2Infos == null)
            {
                return false;
            }
            return _bl2Infos.FindIndex(x => x.Path == fileName) >= 0;
        }
        internal bool IsBootLoader3S19(string fileName)
        {
            if (_bl3Infos == null)
            {
                return false;
            }
            return _bl3Infos.FindIndex(x => x.Path == fileName) >= 0;
        }
        internal bool IsUpstartKernelS19(string fileName)
        {
            if (_ukInfos == null)
            {
                return false;
            }
            return _ukInfos.FindIndex(x => x.Path == fileName) >= 0;
        }
    }
}
