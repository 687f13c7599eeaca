/*
 * Public front end for one archive file, identified by its full path in lower case. It hands each
 * request to a Z19FileInternal, which is kept in a static cache shared by every instance and
 * holding at most four archives. Version and Contains properties go through
 * CreateOrGetCacheZ19File, which reuses a cached archive but does not store a new one. Record
 * getters go through GetCacheZ19File, which stores what it builds and evicts the oldest entry. A
 * path has to be set by the constructor or LoadFile before any accessor is used.
 */
using System.Collections.Generic;
using System.IO;

namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// to handle z19 file
    /// </summary>
    public class Z19File
    {
        public Z19File()
        {
        }

        public Z19File(string archivePath)
        {
            LoadFile(archivePath);
        }

        /// <summary>
        /// The field stays null until LoadFile runs. Until then every accessor fails in the
        /// dictionary lookup with ArgumentNullException.
        /// </summary>
        private string _archivePath;

        /// <summary>
        /// create Z19 file by specified s19 files and cp version
        /// </summary>
        public static void MakeZ19File(string fwS19File, string cpVer, string targetZ19File)
        {
            // Works through Z19FileInternal directly and does not read or change the cache.
            Z19FileInternal.MakeZ19File(fwS19File, cpVer, targetZ19File);
        }

        /// <summary>
        /// to set fwPackage file
        /// </summary>
        public void LoadFile(string archivePath)
        {
            // Paths that differ only in case or relative form map to one cache key.
            _archivePath = FormatArcheiveFilePath(archivePath);
        }

        /// <summary>
        /// CpVer
        /// </summary>
        public string CPVer => CreateOrGetCacheZ19File().CPVer;

        /// <summary>
        /// BLVer
        /// </summary>
        public string BootLoader2Ver => CreateOrGetCacheZ19File().BootLoader2Ver;

        /// <summary>
        /// BL3
        /// </summary>
        public string BootLoader3Ver => CreateOrGetCacheZ19File().BootLoader3Ver;
        /// <summary>
        /// UKVer
        /// </summary>
        public string UpstartKernelVer => CreateOrGetCacheZ19File().UpstartKernelVer;

        /// <summary>
        /// contains boot loader
        /// </summary>
        public bool ContainsBootLoader => CreateOrGetCacheZ19File().ContainsBootLoader;

        /// <summary>
        /// An archive that is not yet cached is parsed again on every read through this route.
        /// </summary>
        public bool ContainsFuk => CreateOrGetCacheZ19File().ContainsFuk;

        public bool ContainsHWComponent => CreateOrGetCacheZ19File().ContainsHWComponent();

        /// <summary>
        /// Reading through GetCacheZ19File stores the parsed archive, so later property reads can
        /// reuse it.
        /// </summary>
        public SRecord FirmwareRecord => GetCacheZ19File().FirmwareRecord;

        /// <summary>
        /// to get bootloader record
        /// </summary>
        public SRecord GetBootLoader2(string radioHWConfig)
        {
            return GetCacheZ19File().GetBootLoader2(radioHWConfig);
        }

        public SRecord GetBootLoader3(string radioHWConfig)
        {
            return GetCacheZ19File().GetBootLoader3Record(radioHWConfig);
        }

        /// <summary>
        /// to get upstart kernel record
        /// </summary>
        public SRecord GetUpstartKernal(string radioHWConfig)
        {
            return GetCacheZ19File().GetUpstartKernelRecord(radioHWConfig);
        }

        /// <summary>
        /// to get flash packs
        /// </summary>
        public Dictionary<string, SRecord> FlashPacks(string hwConfig)
        {
            return GetCacheZ19File().GetFlashPacks(hwConfig);
        }

        /// <summary>
        /// to get factory upstart kernel record
        /// </summary>
        public byte[] GetFactoryUpstartKernal()
        {
            return GetCacheZ19File().GetFactoryUpstartKernelRecord();
        }

        /// <summary>
        /// to get all hw components eg 'sta.s19','ainit.s19'...
        /// </summary>
        public List<string> HWComponentNames()
        {
            return GetCacheZ19File().HWComponentNames;
        }

        /// <summary>
        /// to get hw components by file name eg 'sta.s19'
        /// </summary>
        public SRecord GetHwComponentByFileName(string fileName)
        {
            return GetCacheZ19File().GetHwComponentByFileName(fileName);
        }

        /// <summary>
        /// Shared across all instances and threads, so two objects loading the same archive share
        /// one parsed copy.
        /// </summary>
        private static Dictionary<string, Z19FileInternal> _z19Cache = new Dictionary<string, Z19FileInternal>();

        /// <summary>
        /// Records keys in insertion order, oldest at index 0. Cache hits never move a key.
        /// </summary>
        private static List<string> _keyFIFO = new List<string>();
        private const int CacheCount = 4;

        private Z19FileInternal CreateOrGetCacheZ19File()
        {
            // One lock guards both the dictionary and the key list.
            lock (_z19Cache)
            {
                if (_z19Cache.ContainsKey(_archivePath))
                {
                    return _z19Cache[_archivePath];
                }
                // The new instance is returned without being stored.
                return new Z19FileInternal(_archivePath);
            }
        }

        private Z19FileInternal GetCacheZ19File()
        {
            Z19FileInternal z19File;
            lock (_z19Cache)
            {
                if (_z19Cache.ContainsKey(_archivePath))
                {
                    z19File = _z19Cache[_archivePath];
                }
                else
                {
                    // The archive is built while the lock is held, so concurrent callers wait,
                    // even for other paths.
                    z19File = new Z19FileInternal(_archivePath);
                    CacheFile(_archivePath, z19File);
                }
            }
            return z19File;
        }

        private static string FormatArcheiveFilePath(string archeiveFile)
        {
            // For example, "Fw\A.z19" under the working directory "C:\Work" gives
            // "c:\work\fw\a.z19".
            return Path.GetFullPath(archeiveFile).ToLowerInvariant();
        }

        private void CacheFile(string archeiveFile, Z19FileInternal z19File)
        {
            // Entries are evicted first in, first out. After A, B, C and D are cached, adding E
            // removes A. This runs only inside the lock taken by GetCacheZ19File.
            while (_z19Cache.Count >= CacheCount)
            {
                _z19Cache.Remove(_keyFIFO[0]);
                _keyFIFO.RemoveAt(0);
            }

            // Add would throw on a duplicate key, but it is reached only after ContainsKey
            // returned false under the same lock.
            _z19Cache.Add(archeiveFile, z19File);
            _keyFIFO.Add(archeiveFile);
        }
    }
}
