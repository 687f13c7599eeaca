/*
 * Static file-system helpers built on System.IO. Search collects matching file paths recursively
 * into a StringCollection and ignores folders it cannot read. Delete and copy work bottom-up,
 * handling files before subfolders and the folder itself last, because Directory.Delete is called
 * without its recursive flag and needs an empty folder. DeleteFile and DeleteDirectory log and
 * swallow errors, while the Safe variants report success as a bool. BinDir resolves the program
 * folder once and caches it in a static field.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Pritatro.Common.LogUtility;

namespace Pritatro.Common.Communication.TetraUtility
{
    public static class FileSystem
    {
        #region Members
        /// <summary>
        /// Stays empty until BinDir finds a folder; while empty, every read of BinDir searches
        /// again.
        /// </summary>
        static string _binDir = string.Empty;
        #endregion

        public static StringCollection SearchDirectory(string directory, string filemask)
        {
            return SearchDirectory(directory, filemask, true);
        }

        public static StringCollection SearchDirectory(string directory, string filemask, bool searchSubdirectories)
        {
            StringCollection collection = new StringCollection();

            SearchDirectory(directory, filemask, collection, searchSubdirectories);

            return collection;
        }

        public static string GetDirectoryNameWithSeparator(string directoryName)
        {
            string s = directoryName;
            // e.g. on Windows C:\data becomes C:\data\ and C:\data\ is returned as is; a null
            // argument throws NullReferenceException.
            if (s.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                return directoryName;
            }
            else
            {
                return directoryName + Path.DirectorySeparatorChar;
            }
        }

        public static string BinDir
        {
            get
            {
                if (!String.IsNullOrEmpty(_binDir))
                {
                    return _binDir;
                }

                // Tfs unit test
                if (Process.GetCurrentProcess().MainModule.FileName.ToLowerInvariant().Contains("vstesthost.exe"))
                {
                    // Under the test host, the assembly path is searched for a folder named
                    // tetra_newcps, tetra_packet or tetra_pandacps, and everything before it is
                    // the root. D:\src\tetra_packet\bin\x.dll gives
                    // D:\src\tetra_pandacps\solution\pandacps\release\bin. With no match the
                    // cached value stays empty.
                    Match match = Regex.Match(Assembly.GetCallingAssembly().Location, "(?<root>.+\\\\)((tetra_newcps)|(tetra_packet)|(tetra_pandacps))(\\\\)");
                    if (match.Success)
                    {
                        _binDir = Path.Combine(match.Groups["root"].Value, "tetra_pandacps\\solution\\pandacps\\release\\bin");
                    }
                }
                else
                {
                    // The entry assembly can be null, e.g. when managed code is loaded by an
                    // unmanaged host, hence the fallbacks to the calling and executing assemblies.
                    Assembly asm = Assembly.GetEntryAssembly();
                    if (asm == null)
                    {
                        asm = Assembly.GetCallingAssembly();
                    }
                    if (asm == null)
                    {
                        asm = Assembly.GetExecutingAssembly();
                    }

                    if (asm != null)
                    {
                        _binDir = Path.GetDirectoryName(asm.Location);
                    }
                    else
                    {
                        _binDir = Process.GetCurrentProcess().StartInfo.WorkingDirectory;
                    }
                }

                return _binDir;
            }
        }

        public static void DeleteFile(string filePath, bool forece)
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    return;
                }
                if (forece)
                {
                    // Clears read-only and other attributes that would make File.Delete fail.
                    File.SetAttributes(filePath, FileAttributes.Normal);
                }
                File.Delete(filePath);
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(LogManager.DefaultLoggerName).Error(ex, "DeleteFile() error.");
            }
        }

        public static void DeleteDirectory(string dirPath, bool force)
        {
            try
            {
                if (!Directory.Exists(dirPath))
                {
                    return;
                }

                // no throw
                foreach (string file in Directory.GetFiles(dirPath))
                {
                    DeleteFile(file, force);
                }

                // then the dirs maybe throw exception
                foreach (string dir in Directory.GetDirectories(dirPath))
                {
                    DeleteDirectory(dir, force);
                }

                if (force)
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
                    dirInfo.Attributes = FileAttributes.Normal;
                }

                // Non-recursive delete; it works only because files and subfolders were removed
                // above.
                Directory.Delete(dirPath);

                int count = 0;
                // Polls every 50 ms until the folder is gone. The post-increment logs counts 0 to
                // 100 and breaks after 101 waits, about 5 seconds, without throwing.
                while (Directory.Exists(dirPath))
                {
                    Thread.Sleep(50);
                    LogManager.GetLogger(LogManager.DefaultLoggerName).Error("Directory.Delete({0}) waiting[{1}] ...", dirPath, count++);
                    if (count > 100)
                    {
                        LogManager.GetLogger(LogManager.DefaultLoggerName).Error("Directory.Delete({0}) failed.", dirPath);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(LogManager.DefaultLoggerName).Error(ex, "DeleteDirectory() error.");
            }
        }

        public static void CopyDirectory(string sourceDirectory, string destDirectory, bool overwrite)
        {
            if (!Directory.Exists(sourceDirectory))
            {
                throw new Exception(string.Format("source directory is not exist. [{0}]", sourceDirectory));
            }

            if (overwrite)
            {
                // Errors in this delete are logged, not thrown, so leftover files can make
                // File.Copy below throw, since it is called without overwrite.
                FileSystem.DeleteDirectory(destDirectory, true);
            }
            else if (Directory.Exists(destDirectory))
            {
                throw new Exception(string.Format("dest directory is alread exist. [{0}]", destDirectory));
            }

            Directory.CreateDirectory(destDirectory);

            foreach (string s in Directory.GetFiles(sourceDirectory))
            {
                File.Copy(s, Path.Combine(destDirectory, Path.GetFileName(s)));
            }

            foreach (string s in Directory.GetDirectories(sourceDirectory))
            {
                string newDir = Path.Combine(destDirectory, Path.GetFileName(s));
                // overwrite is passed down, so each subfolder is cleared or checked the same way.
                CopyDirectory(s, newDir, overwrite);
            }
        }

        public static void CreateDirectoryIfNotExist(string dirPath)
        {
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
        }

        static void SearchDirectory(string directory, string filemask, StringCollection collection, bool searchSubdirectories)
        {
            try
            {
                // The mask applies to this folder only; the recursion below handles subfolders. An
                // exception ends only this branch, since each recursive call has its own catch,
                // and paths already added stay in the collection.
                foreach (string file in Directory.GetFiles(directory, filemask))
                {
                    collection.Add(file);
                }

                if (searchSubdirectories)
                {
                    foreach (string dir in Directory.GetDirectories(directory))
                    {
                        SearchDirectory(dir, filemask, collection, searchSubdirectories);
                    }
                }
            }
            catch (Exception)
            {
                // Don't throw exception
            }
        }

		/// <summary>
		/// Use a numeric suffix when duplicated file name occurs.
		/// c:/f.txt --> c:/f_1.txt
		/// c:/f_1.txt --> c:/f_2.txt
		/// </summary>
		public static string GetNoneDuplicateFilePath(string filePath)
		{
			string result = filePath;

			int suffix = 1;
			string dir = Path.GetDirectoryName(result);
			string nameBase = Path.GetFileNameWithoutExtension(result);
			string ext = Path.GetExtension(result);

            // Only a one-character tail after '_' is taken as a counter, and the counter starts at
            // 1 on every call, wrapping to 1 after 10. For existing f.txt and f_1.txt the result
            // is f_2.txt; for an existing f_5.txt it is f_2.txt when that name is free.
            while (File.Exists(result))
			{
				int length = nameBase.Length;
                if (length > 2 && nameBase[length - 2] == '_')
				{
                    suffix = (suffix + 1) > 10 ? 1 : suffix + 1;
                    nameBase = nameBase.Remove(length - 2) + "_" + suffix.ToString();
				}
				else
				{
                    nameBase += "_1";
				}

				result = Path.Combine(dir, nameBase + ext);
			}

			return result;
		}

        public static bool DeleteFileSafe(string filePath, int retryCount)
        {
            if (!File.Exists(filePath))
            {
                return true;
            }

            bool result = false;
            bool exceptionFirstTime = true;
            // The do-while makes retryCount + 1 attempts: retryCount 5 means up to six, each
            // failure waiting 500 ms.
            do
            {
                try
                {
                    File.Delete(filePath);
                    result = true;
                    break;
                }
                catch (Exception ex)
                {
                    result = false;
                    Thread.Sleep(500);
                    LogManager.GetLogger(LogManager.DefaultLoggerName).Error("File.Delete() got exception in DeleteFileSafe: " + ex.Message);
                }

                // Attributes are cleared only once, after the first failure, in case a read-only
                // flag blocked the delete.
                if (!result && exceptionFirstTime)
                {
                    try
                    {
                        File.SetAttributes(filePath, FileAttributes.Normal);
                    }
                    catch (Exception ex)
                    {
                        LogManager.GetLogger(LogManager.DefaultLoggerName).Error("File.SetAttributes() got exception in DeleteFileSafe: " + ex.Message);
                    }
                    exceptionFirstTime = false;
                }
            } while (retryCount-- > 0);

            return result;
        }

        public static bool DeleteDirectorySafe(string dirPath, bool force)
        {
            try
            {
                if (!Directory.Exists(dirPath))
                {
                    return true;
                }

                // no throw
                foreach (string file in Directory.GetFiles(dirPath))
                {
                    // Each file gets up to six attempts; the first file that still fails stops the
                    // whole operation with false and leaves the rest in place.
                    if (!DeleteFileSafe(file, 5))
                    {
                        LogManager.GetLogger(LogManager.DefaultLoggerName).Error("DeleteFileSafe() error: {0}", file);
                        return false;
                    }
                }

                // then the dirs maybe throw exception
                foreach (string dir in Directory.GetDirectories(dirPath))
                {
                    if (!DeleteDirectorySafe(dir, force))
                    {
                        LogManager.GetLogger(LogManager.DefaultLoggerName).Error("DeleteDirectorySafe() error: {0}", dir);
                        return false;
                    }
                }

                if (force)
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
                    dirInfo.Attributes = FileAttributes.Normal;
                }

                // Unlike DeleteDirectory there is no wait loop; any exception, including a folder
                // that is not yet empty, returns false.
                Directory.Delete(dirPath);
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(LogManager.DefaultLoggerName).Error(ex, "DeleteDirectorySafe() error.");
                return false;
            }

            return true;
        }
    }
}
