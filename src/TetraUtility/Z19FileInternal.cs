/*
 * Reads a .z19 zip archive opened with a fixed password and pulls S-record images out of it: the
 * firmware entry, flash packs, hardware components, boot loader and upstart kernel entries, and a
 * raw factory upstart kernel image. It can also build such an archive from a firmware file and a
 * codeplug version. A short info entry, parsed once and cached, names which entries play which
 * role per hardware configuration, so most lookups go through it first. Loaded results are cached
 * in fields, and most members take padLock, which is reentrant, so nested getters under it do not
 * block. Each load opens the archive afresh and closes it before returning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Pritatro.Common.Communication.TetraUtility
{
    internal class Z19FileInternal
    {
        #region Private const members

        /// <summary>
        /// Password set on every archive this class opens or writes; MakeZ19File and the readers
        /// must use the same one for entries to be readable.
        /// </summary>
        private const string PASSWORD = "ARCHIVE_PASSWORD_PLACEHOLDER";
        /// <summary>
        /// Root entry that ShortInfo is parsed from; MakeZ19File writes it as a single
        /// CODEPLUG=&lt;version&gt; line.
        /// </summary>
        private const string SHORT_INFO_FILE = "short_info.txt";

        #endregion
        #region Private members

        /// <summary>
        /// Cached by FirmwareRecord; it is kept only while its image has units, otherwise the next
        /// call reloads it.
        /// </summary>
        private SRecord _firmwareRecord;
        /// <summary>
        /// Boot loader and upstart kernel records keyed by entry name; guarded by its own lock
        /// rather than padLock, and entries are only added, never removed.
        /// </summary>
        private readonly Dictionary<string, SRecord> _platformRecords = new Dictionary<string, SRecord>();
        /// <summary>
        /// Caches for FlashPacks, HWComponentsNameValues and HWComponentNames: null means not
        /// loaded yet, a non-empty collection is the result, and an empty one means a load already
        /// ran and found nothing, so the getter returns null without reading the archive again.
        /// </summary>
        private Dictionary<string, SRecord> _flashPacks;
        private Dictionary<string, SRecord> _hwComponentNameValueList;
        private List<string> _hwComponentNames;
        /// <summary>
        /// Full, lower-cased path set by the constructor; every reader opens the archive from it.
        /// </summary>
        private string _archivePath;
        private ShortInfo _shortInfo;
        /// <summary>
        /// Raw factory upstart kernel bytes, cached once they have been read.
        /// </summary>
        private byte[] _fukImage;
        /// <summary>
        /// Guards every cache above except _platformRecords; as a Monitor lock it can be taken
        /// again by the thread holding it, which the getters rely on when they reach ShortInfo.
        /// </summary>
        private readonly object padLock = new object();
        #endregion

        #region Public methods
        /// <summary>
        /// Only normalizes the path; nothing is read until a member needs it, so a missing archive
        /// surfaces on that later call.
        /// </summary>
        public Z19FileInternal(string archivePath)
        {
            _archivePath = FormatArcheiveFilePath(archivePath);
        }

        /// <summary>
        /// Builds an archive that holds two entries: the firmware file, stored under the archive's
        /// name with "z19" replaced by "s19" (where FirmwareRecord looks for it), and a short info
        /// entry whose CODEPLUG line gives cpVer.
        /// </summary>
        public static void MakeZ19File(string fwS19File, string cpVer, string targetZ19File)
        {
            if (!Directory.Exists(Path.GetDirectoryName(targetZ19File)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(targetZ19File));
            }

            FileStream zipStream = null;
            FileStream fs = null;
            ZipFile zipFile = null;
            MemoryDataSource memFwS19 = null;
            MemoryDataSource memShortInfo = null;
            try
            {
                // OpenOrCreate does not truncate, but committing the update sets the stream's
                // length to the archive's end, so no old bytes of a longer target remain.
                zipStream = new FileStream(targetZ19File, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                zipFile = ZipFile.Create(zipStream);
                zipFile.Password = PASSWORD;
                zipFile.BeginUpdate();

                // Add FW record under the name FirmwareRecord reads
                fs = File.OpenRead(fwS19File);
                byte[] inputByteArray = new byte[fs.Length];
                fs.Read(inputByteArray, 0, inputByteArray.Length);
                memFwS19 = new MemoryDataSource(inputByteArray);
                // Replace swaps every occurrence, e.g. target "Radio_z19.Z19" gives entry
                // "radio_s19.s19"; FirmwareRecord does the same replacement on the same
                // lower-cased name, so the two agree.
                zipFile.Add(memFwS19, Path.GetFileName(targetZ19File).ToLowerInvariant().Replace("z19", "s19"));

                // Add cpVer as the short info entry's CODEPLUG line
                memShortInfo = new MemoryDataSource(System.Text.Encoding.ASCII.GetBytes("CODEPLUG=" + cpVer));
                zipFile.Add(memShortInfo, SHORT_INFO_FILE);

                // Both entries are compressed and written here from the MemoryDataSource streams,
                // which is why those are disposed only in the finally block.
                zipFile.CommitUpdate();
            }
            finally
            {
                // Exceptions still reach the caller; once the target stream was opened, a file
                // exists at the target path even when the build failed.
                if (zipStream != null)
                {
                    zipStream.Close();
                }

                if (fs != null)
                {
                    fs.Close();
                }

                if (zipFile != null)
                {
                    zipFile.Close();
                }

                // Free the memory stream
                if (memFwS19 != null)
                {
                    memFwS19.Dispose();
                }

                if (memShortInfo != null)
                {
                    memShortInfo.Dispose();
                }
            }
        }

        /// <summary>
        /// When ShortInfo lists no flash pack paths for the configuration, or the configuration is
        /// exactly "ForiTM" (case-sensitive), the full FlashPacks dictionary keyed by entry name
        /// comes back; otherwise only packs in a listed folder, keyed by bare file name.
        /// </summary>
        public Dictionary<string, SRecord> GetFlashPacks(string hWConfig)
        {
            lock (padLock)
            {
                string[] fpPathList = ShortInfo.GetFlashPack(hWConfig);
                if (fpPathList == null)
                {
                    return FlashPacks;
                }

                if (hWConfig == "ForiTM")
                {
                    return FlashPacks;
                }

                // This filtered dictionary is built anew on each call and is not cached.
                return GetFPByHWConfig(FlashPacks, fpPathList);
            }
        }

        /// <summary>
        /// Keys are lower-cased entry names without extension and the lookup is case-sensitive, so
        /// a caller passes "abc" for the entry "HW/Abc.s19"; a miss, or no components at all, gives
        /// null.
        /// </summary>
        public SRecord GetHwComponentByFileName(string fileName)
        {
            // The property caches after its first load, so reading it three times here reads the
            // archive at most once per instance.
            if (HWComponentsNameValues != null && HWComponentsNameValues.Count > 0
                && HWComponentsNameValues.ContainsKey(fileName))
            {
                return HWComponentsNameValues[fileName];
            }
            return null;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// This and the version and flag getters after it forward to the cached ShortInfo under
        /// padLock; the first of them to run on an instance also parses the short info entry.
        /// </summary>
        public bool ContainsBootLoader
        {
            get
            {
                lock (padLock)
                {
                    return ShortInfo.ContainsBootLoader;
                }
            }
        }

        public bool ContainsFuk
        {
            get
            {
                lock (padLock)
                {
                    return ShortInfo.ContainsFuk;
                }
            }
        }

        public string CPVer
        {
            get
            {
                lock (padLock)
                {
                    return ShortInfo.CpVersion;
                }
            }
        }

        public string BootLoader2Ver
        {
            get
            {
                lock (padLock)
                {
                    return ShortInfo.BootLoader2Ver;
                }
            }
        }

        public string BootLoader3Ver
        {
            get
            {
                lock (padLock)
                {
                    return ShortInfo.BootLoader3Ver;
                }
            }
        }

        public string UpstartKernelVer
        {
            get
            {
                lock (padLock)
                {
                    return ShortInfo.UpstartKernelVer;
                }
            }
        }

        public bool ContainsHWComponent()
        {
            lock (padLock)
            {
                return ShortInfo.ContainsHwComponents;
            }
        }

        /// <summary>
        /// Loads the root entry named after the archive with "z19" replaced by "s19", the name
        /// MakeZ19File writes, and caches it; any failure gives null.
        /// </summary>
        public SRecord FirmwareRecord
        {
            get
            {
                lock (padLock)
                {
                    // A record whose image is null or has no units counts as not loaded, so an
                    // empty or failed earlier load is retried with a fresh SRecord.
                    if (_firmwareRecord == null || _firmwareRecord.Image == null || _firmwareRecord.Image.Count == 0)
                    {
                        _firmwareRecord = new SRecord();
                    }
                    else
                    {
                        return _firmwareRecord;
                    }

                    if (_archivePath == null)
                    {
                        return null;
                    }

                    using (ZipFile zipFile = new ZipFile(_archivePath))
                    {
                        zipFile.Password = PASSWORD;
                        string fileName = Path.GetFileName(_archivePath).ToLowerInvariant();
                        // Because the path is lower-cased, "Radio.Z19" passes as "radio.z19"; a
                        // name without "z19" has no firmware entry name to derive.
                        if (string.IsNullOrEmpty(fileName) || !fileName.Contains("z19"))
                        {
                            return null;
                        }

                        fileName = fileName.Replace("z19", "s19");
                        ZipEntry zipEntry = zipFile.GetEntry(fileName);

                        // A missing entry or a directory of that name gives null while
                        // _firmwareRecord stays the empty record, so the next call tries again.
                        if (zipEntry == null || !zipEntry.IsFile)
                        {
                            return null;
                        }

                        // The record is parsed inside both using blocks, while the archive is
                        // still open.
                        using (SharpZipWrapperInputStream inputStream = new SharpZipWrapperInputStream(zipFile, zipEntry))
                        {
                            if (_firmwareRecord.LoadFromPlainContentStream(inputStream))
                            {
                                return _firmwareRecord;
                            }
                            return null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ShortInfo picks the BootLoader2 entry for this configuration; GetPlatFormSRecord then
        /// loads it or returns the cached instance.
        /// </summary>
        public SRecord GetBootLoader2(string radioHWConfig)
        {
            lock (padLock)
            {
                string platformFileName = ShortInfo.GetBootLoader2(radioHWConfig);
                return GetPlatFormSRecord(platformFileName);
            }
        }

        /// <summary>
        /// Unlike GetBootLoader2 this takes no padLock; the locks taken are the ShortInfo getter's
        /// own and _platformRecords inside GetPlatFormSRecord.
        /// </summary>
        public SRecord GetBootLoader3Record(string radioHWConfig)
        {
            string platformFileName = ShortInfo.GetBootLoader3(radioHWConfig);
            return GetPlatFormSRecord(platformFileName);
        }

        /// <summary>
        /// Same path as GetBootLoader3Record, with the entry name from ShortInfo.GetUpstartKernel.
        /// </summary>
        public SRecord GetUpstartKernelRecord(string radioHWConfig)
        {
            string platformFileName = ShortInfo.GetUpstartKernel(radioHWConfig);
            return GetPlatFormSRecord(platformFileName);
        }

        /// <summary>
        /// Returns the factory upstart kernel entry as raw bytes, not parsed as an S-record; when
        /// the entry is absent or a directory, null is returned and nothing is cached, so each
        /// later call opens the archive again.
        /// </summary>
        public byte[] GetFactoryUpstartKernelRecord()
        {
            lock (padLock)
            {
                if (_fukImage != null)
                {
                    return _fukImage;
                }

                string fuk = ShortInfo.GetFactoryUpstartKernelName();
                if (_archivePath == null)
                {
                    return null;
                }

                using (ZipFile zipFile = new ZipFile(_archivePath))
                {
                    zipFile.Password = PASSWORD;
                    ZipEntry zipEntry = zipFile.GetEntry(fuk);

                    if (zipEntry != null && zipEntry.IsFile)
                    {
                        using (Stream inputStream = zipFile.GetInputStream(zipEntry))
                        {
                            using (MemoryStream ms = new MemoryStream())
                            {
                                inputStream.CopyTo(ms);
                                _fukImage = ms.ToArray();
                            }
                        }
                    }
                }

                return _fukImage;
            }
        }

        /// <summary>
        /// Parses each entry directly inside the short info's hardware component folder as an
        /// S-record, compacts it and stores it under its lower-cased name without extension;
        /// entries that fail to parse are left out.
        /// </summary>
        public Dictionary<string, SRecord> HWComponentsNameValues
        {
            get
            {
                lock (padLock)
                {
                    if (_hwComponentNameValueList == null)
                    {
                        _hwComponentNameValueList = new Dictionary<string, SRecord>();
                    }
                    else
                    {
                        if (_hwComponentNameValueList.Count != 0)
                        {
                            return _hwComponentNameValueList;
                        }
                        return null;
                    }

                    if (_archivePath == null)
                    {
                        return null;
                    }

                    // Every early null return from here on leaves the cache empty rather than
                    // null, so later calls answer null without retrying.
                    string hwComponentFolderName = ShortInfo.HwComponentFolderName;
                    if (string.IsNullOrEmpty(hwComponentFolderName))
                    {
                        return null;
                    }

                    string fileName = Path.GetFileName(_archivePath).ToLowerInvariant();
                    // Requires ".z19" with the dot, a stricter test than FirmwareRecord's "z19".
                    if (string.IsNullOrEmpty(fileName) || !fileName.Contains(".z19"))
                    {
                        return null;
                    }

                    using (ZipFile zipFile = new ZipFile(_archivePath))
                    {
                        zipFile.Password = PASSWORD;
                        foreach (ZipEntry entry in zipFile)
                        {
                            // Only the entry's own folder is compared, lower-cased, with the
                            // folder name exactly as ShortInfo gives it, so that name has to be
                            // lower-case; e.g. "hw" matches "HW/abc.s19" but not "HW/sub/abc.s19".
                            if (Path.GetDirectoryName(entry.Name).ToLowerInvariant().Equals(hwComponentFolderName, StringComparison.Ordinal))
                            {
                                SRecord sRec = new SRecord();
                                using (SharpZipWrapperInputStream sIn = new SharpZipWrapperInputStream(zipFile, entry))
                                {
                                    if (sRec.LoadFromPlainContentStream(sIn))
                                    {
                                        sRec.Image.CompactUnits();
                                        // Two entries in the folder whose names differ only by
                                        // extension or case give the same key, and Add then throws
                                        // ArgumentException.
                                        _hwComponentNameValueList.Add(Path.GetFileNameWithoutExtension(entry.Name).ToLowerInvariant(), sRec);
                                    }
                                }
                            }
                        }

                        if (_hwComponentNameValueList.Count != 0)
                        {
                            return _hwComponentNameValueList;
                        }

                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Lists the same folder's entries as HWComponentsNameValues, but only as names without
        /// extension and without parsing them, streaming the file through ZipInputStream instead of
        /// opening it as a ZipFile.
        /// </summary>
        public List<string> HWComponentNames
        {
            get
            {
                lock (padLock)
                {
                    if (_hwComponentNames == null)
                    {
                        _hwComponentNames = new List<string>();
                    }
                    else
                    {
                        if (_hwComponentNames.Count != 0)
                        {
                            return _hwComponentNames;
                        }
                        return null;
                    }

                    if (_archivePath == null)
                    {
                        return null;
                    }

                    string hwComponentFolderName = ShortInfo.HwComponentFolderName;
                    if (string.IsNullOrEmpty(hwComponentFolderName))
                    {
                        return null;
                    }

                    // Disposed in the finally block whichever way the reading ends, including the
                    // early null return below.
                    FileStream fs = File.OpenRead(_archivePath);
                    try
                    {
                        using (ZipInputStream zis = new ZipInputStream(fs))
                        {
                            zis.Password = PASSWORD;

                            string fileName = Path.GetFileName(_archivePath).ToLowerInvariant();
                            // Here the name check runs after the stream is open; the outcome is
                            // still null with the cache left empty.
                            if (string.IsNullOrEmpty(fileName) || !fileName.Contains(".z19"))
                            {
                                return null;
                            }

                            ZipEntry entry;
                            while ((entry = zis.GetNextEntry()) != null)
                            {
                                if (Path.GetDirectoryName(entry.Name).ToLowerInvariant().Equals(hwComponentFolderName, StringComparison.Ordinal))
                                {
                                    // Unlike the dictionary keys, these names keep their stored
                                    // case, and duplicates are kept.
                                    _hwComponentNames.Add(Path.GetFileNameWithoutExtension(entry.Name));
                                }
                            }


                            if (_hwComponentNames.Count != 0)
                            {
                                return _hwComponentNames;
                            }
                            return null;
                        }
                    }
                    finally
                    {
                        fs.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Collects every entry whose name contains ".s19" (case-sensitive, so ".S19" is skipped)
        /// other than the firmware, BootLoader2, BootLoader3 and upstart kernel entries and
        /// hardware component files; each is parsed, compacted and keyed by its full entry name,
        /// folders included.
        /// </summary>
        public Dictionary<string, SRecord> FlashPacks
        {
            get
            {
                lock (padLock)
                {
                    if (_flashPacks == null)
                    {
                        _flashPacks = new Dictionary<string, SRecord>();
                    }
                    else
                    {
                        if (_flashPacks.Count != 0)
                        {
                            return _flashPacks;
                        }
                        return null;
                    }

                    if (_archivePath == null)
                    {
                        return null;
                    }

                    string firmwareRecordFileName = Path.GetFileName(_archivePath).ToLowerInvariant();
                    if (string.IsNullOrEmpty(firmwareRecordFileName) || !firmwareRecordFileName.Contains(".z19"))
                    {
                        return null;
                    }

                    using (ZipFile zipFile = new ZipFile(_archivePath))
                    {
                        zipFile.Password = PASSWORD;
                        // Derived as in FirmwareRecord, e.g. archive "radio.z19" excludes the
                        // entry "radio.s19".
                        firmwareRecordFileName = firmwareRecordFileName.Replace("z19", "s19");
                        foreach (ZipEntry entry in zipFile)
                        {
                            // The comparison with the firmware name ignores case, but the ".s19"
                            // test does not.
                            if (entry.Name.ToLowerInvariant() != firmwareRecordFileName.ToLowerInvariant() && entry.Name.Contains(".s19")
                                && !IsBootLoader2S19(entry.Name) && !IsBootLoader3S19(entry.Name) && !IsUpstartKernelS19(entry.Name)
                                && !IsHwComponentFile(entry.Name))
                            {
                                using (SharpZipWrapperInputStream sIn = new SharpZipWrapperInputStream(zipFile, entry))
                                {
                                    SRecord sRec = new SRecord();
                                    // Entries that fail to parse are left out rather than stored
                                    // empty.
                                    if (sRec.LoadFromPlainContentStream(sIn))
                                    {
                                        sRec.Image.CompactUnits();
                                        _flashPacks.Add(entry.Name, sRec);
                                    }
                                }
                            }
                        }

                        if (_flashPacks.Count != 0)
                        {
                            return _flashPacks;
                        }

                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the archive once to parse the short info entry and keeps the result for the
        /// object's lifetime; the ShortInfo constructor gets the entry stream while the archive is
        /// open, and the archive is closed as soon as it returns.
        /// </summary>
        private ShortInfo ShortInfo
        {
            get
            {
                lock (padLock)
                {
                    if (_shortInfo == null)
                    {
                        using (ZipFile zipFile = new ZipFile(_archivePath))
                        {
                            zipFile.Password = PASSWORD;
                            ZipEntry zipEntry = zipFile.GetEntry(SHORT_INFO_FILE);
                            _shortInfo = new ShortInfo(zipFile.GetInputStream(zipEntry));
                        }
                    }

                    return _shortInfo;
                }
            }
        }

        #endregion
        #region Private members

        /// <summary>
        /// Loads a named entry as a compacted S-record once and returns that same instance on later
        /// calls for the name; whatever LoadFromPlainContentStream reports, the record is compacted
        /// and cached.
        /// </summary>
        private SRecord GetPlatFormSRecord(string platformFileName)
        {
            // Locks _platformRecords, not padLock, so GetBootLoader2 holds both, in the order
            // padLock then _platformRecords.
            lock (_platformRecords)
            {
                // A null name makes ContainsKey throw ArgumentNullException.
                if (!_platformRecords.ContainsKey(platformFileName))
                {
                    using (ZipFile zipFile = new ZipFile(_archivePath))
                    {
                        zipFile.Password = PASSWORD;
                        ZipEntry zipEntry = zipFile.GetEntry(platformFileName);

                        SRecord record = new SRecord();
                        using (SharpZipWrapperInputStream inputStream = new SharpZipWrapperInputStream(zipFile, zipEntry))
                        {
                            record.LoadFromPlainContentStream(inputStream);
                        }
                        record.Image.CompactUnits();
                        _platformRecords.Add(platformFileName, record);
                    }
                }

                return _platformRecords[platformFileName];
            }
        }

        /// <summary>
        /// For each listed path, in list order, copies every pack whose folder matches it ignoring
        /// case into a new dictionary keyed by bare file name; when two listed folders hold the
        /// same file name, the later path wins.
        /// </summary>
        private static Dictionary<string, SRecord> GetFPByHWConfig(Dictionary<string, SRecord> fullFlashPacks, string[] fpPathList)
        {
            Dictionary<string, SRecord> fpList = new Dictionary<string, SRecord>();

            foreach (string fpPath in fpPathList)
            {
                foreach (KeyValuePair<string, SRecord> pair in fullFlashPacks)
                {
                    string fpPathInFullFp, fpNameInFullFp;
                    // Entry names use '/', so they become '\' first; e.g. "FP/Main/a.s19" yields
                    // folder "\FP\Main\" and name "a.s19", which matches the listed path
                    // "\fp\main\".
                    ParseFPName(pair.Key.Replace('/', '\\'), out fpPathInFullFp, out fpNameInFullFp);
                    // The listed path must already have a leading and trailing backslash, since
                    // only the pack's side is normalized.
                    if (fpPathInFullFp.ToLowerInvariant() == fpPath.ToLowerInvariant())
                    {
                        if (fpList.ContainsKey(fpNameInFullFp))
                        {
                            fpList[fpNameInFullFp] = pair.Value;
                        }
                        else
                        {
                            fpList.Add(fpNameInFullFp, pair.Value);
                        }
                    }
                }
            }

            return fpList;
        }

        /// <summary>
        /// Splits at the last backslash into a trimmed folder and file name and wraps the folder in
        /// backslashes; e.g. "fp\x.s19" gives "\fp\" and "x.s19", while a name with no backslash
        /// gives an empty folder.
        /// </summary>
        private static void ParseFPName(string fpFullName, out string fpPath, out string fpName)
        {
            int index = fpFullName.LastIndexOf('\\');
            if (index < 0)
            {
                fpPath = "";
                fpName = fpFullName.Trim();
                return;
            }
            fpPath = fpFullName.Substring(0, index).Trim();
            fpName = fpFullName.Substring(index + 1).Trim();
            if (fpPath[0] != '\\')
            {
                fpPath = @"\" + fpPath;
            }
            if (fpPath[fpPath.Length - 1] != '\\')
            {
                fpPath = fpPath + @"\";
            }
        }

        // format abc.z19 to D*\abc.z19, or ab*.z19 to D*\ab*.z19
        private string FormatArcheiveFilePath(string archeiveFile)
        {
            // Lower-casing is what lets the later "z19" and ".z19" checks accept names such as
            // "ABC.Z19".
            return Path.GetFullPath(archeiveFile).ToLowerInvariant();
        }

        /// <summary>
        /// This and the next two forward to ShortInfo so FlashPacks can leave those entries out.
        /// </summary>
        private bool IsBootLoader2S19(string fileName)
        {
            return ShortInfo.IsBootLoader2S19(fileName);
        }

        private bool IsBootLoader3S19(string fileName)
        {
            return ShortInfo.IsBootLoader3S19(fileName);
        }

        private bool IsUpstartKernelS19(string fileName)
        {
            return ShortInfo.IsUpstartKernelS19(fileName);
        }

        private bool IsHwComponentFile(string fileName)
        {
            // Both sides are lower-cased here, unlike in HWComponentsNameValues and
            // HWComponentNames, so an upper-case folder name from ShortInfo still matches.
            if ((!string.IsNullOrEmpty(ShortInfo.HwComponentFolderName)) && Path.GetDirectoryName(fileName).ToLowerInvariant().Equals(ShortInfo.HwComponentFolderName.ToLowerInvariant(), StringComparison.Ordinal))
            {
                return true;
            }
            return false;
        }


        #endregion
        #region Private static methods


        /// <summary>
        /// Returns, for the first entry in archive order whose lower-cased name without extension
        /// starts with startStr (ordinal, so startStr must be lower-case), the part before the
        /// first underscore; e.g. "BL2_v1.s19" with "bl2" gives "bl2", and no match or a null path
        /// gives an empty string.
        /// </summary>
        private static string FindFileNameStartWith(string startStr, string archivePath)
        {
            string fileName = "";
            if (archivePath != null)
            {
                using (ZipFile zipFile = new ZipFile(archivePath))
                {
                    zipFile.Password = PASSWORD;
                    for (int i = 0; i < zipFile.Count; i++)
                    {
                        string entryName = Path.GetFileNameWithoutExtension(zipFile[i].Name).ToLowerInvariant();
                        if (entryName.StartsWith(startStr, StringComparison.Ordinal))
                        {
                            fileName = entryName.Split('_')[0].Trim();
                            break;
                        }
                    }
                }
            }
            return fileName;
        }

        /// <summary>
        /// Feeds ZipFile.Add; GetSource returns the same stream each time and Dispose closes it, so
        /// disposal has to wait until CommitUpdate has read it.
        /// </summary>
        private class MemoryDataSource : IStaticDataSource, IDisposable
        {
            private Stream steam;

            /// <summary>
            /// Takes ownership of the given stream: disposing this source closes it.
            /// </summary>
            public MemoryDataSource(Stream steam)
            {
                this.steam = steam;
            }

            public MemoryDataSource(Byte[] buf)
            {
                steam = new MemoryStream(buf);
            }

            public Stream GetSource()
            {
                return steam;
            }

            /// <summary>
            /// The field is set to null after closing, so a second Dispose does nothing.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (disposing && steam != null)
                {
                    steam.Close();
                    steam = null;
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
        #endregion
    }
}
