/*
 * Declares file operations on a device: list a directory, read, write with optional progress,
 * delete, and size a file or directory.
 */
using System.Collections.Generic;
using Pritatro.Common.Communication.Pba;

namespace Pritatro.Common.Communication
{
    public interface ICpsFileSequenceManager
    {
        List<FileItem> ReadFilesListInDir(FileItem dir);

        void DeleteFile(FileItem file);

        FileItem ReadFile(FileItem file);

        void WriteFile(FileItem file, IProgressIndicator progressIndicator = null);

        long GetFileOrDirSize(FileItem fileOrDir);
    }
}
