/*
 * Maps file operations on FileItem values onto the IRadioCommand in IOController, which a derived
 * class must set before any method is called. Every public method except DeleteFile first calls
 * UpdateMaxDataTransferSize. WriteFile sends either in-memory content or a local file named by the
 * item's URI, decrypting it to a temporary copy first when needed.
 */
using System.Collections.Generic;
using System.IO;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.CustomException;
using Pritatro.Common.EncryptDecryptStreamHelper;
using Pritatro.Common.Utility;
using GeneralError;
using System;

namespace Pritatro.Common.Communication.IshHandler
{
    public abstract class CpsFileSequenceManagerBase : ICpsFileSequenceManager
    {
        protected IRadioCommand IOController { get; set; }

        protected CpsFileSequenceManagerBase()
        {
        }

        /// <summary>
        /// Only FzoFile entries are returned. Each path is dir.FilePath with the entry name
        /// appended directly, so dir.FilePath needs its trailing separator.
        /// </summary>
        public List<FileItem> ReadFilesListInDir(FileItem dir)
        {
        
            UpdateMaxDataTransferSize();

            List<FileItem> result = new List<FileItem>();
          
            List<FileListItemStruct> filesStructList = IOController.ListDirectoryContents(dir.PartionID, dir.FilePath);

            foreach (FileListItemStruct entry in filesStructList)
            {
                if (entry.FileType == FileListItemStruct.TypeOfFile.FzoFile)
                {
                    FileItem fileItem = new FileItem(dir.PartionID, dir.FilePath + entry.FileName, (long)entry.FileSize, null);
                    result.Add(fileItem);
                }
            }

            return result;
        }

        public void DeleteFile(FileItem file)
        {
            List<String> fileNames = new List<String>();
            fileNames.Add(file.FilePath);
            IOController.DeleteFilesOrDirectory(file.PartionID, fileNames);
        }

        public FileItem ReadFile(FileItem file)
        {
            
            UpdateMaxDataTransferSize();

            // The copy starts with size 0; its size and content both come from the returned
            // stream.
            FileItem getFile = new FileItem(file.PartionID, file.FilePath, 0);
           
            using (MemoryStream stream = IOController.FileRead(file.PartionID, file.FilePath, null))
            {
                getFile.FileContent = stream.ToArray();
                getFile.FileSize = stream.Length;
            }
            return getFile;
        }

        public void WriteFile(FileItem file, IProgressIndicator progressIndicator = null)
        {
            UpdateMaxDataTransferSize();
            // In-memory content wins when it has at least one byte; otherwise the local file named
            // by URI is streamed.
            if (file.FileContent != null && file.FileContent.Length != 0)
            {
                using (MemoryStream strmFile = new MemoryStream(file.FileContent))
                {
                    IOController.FileWrite(file.PartionID, file.FilePath, strmFile, progressIndicator);
                }
            }
            else
            {
                string filePath;
                // The temporary copy is URI plus .tmp. The finally block deletes any file at that
                // name and swallows errors from that deletion.
                string tempFileName = file.URI + ".tmp";
                try
                {
                    if(EnDecryptStreamHelper.Instance.IsEncryptedByMe(file.URI))
                    {
                        EnDecryptStreamHelper.Instance.DecryptFileToFile(file.URI, tempFileName);
                        filePath = tempFileName; //decoded one
                    }
                    else
                    {
                        filePath = file.URI; //Not encoded
                    }

                    using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        IOController.FileWrite(file.PartionID, file.FilePath, fileStream, progressIndicator);
                    }
                }
                catch(CommonException)
                {throw;}
                catch (Exception ex)
                {
                    // CommonException passes through unchanged; any other failure, such as a
                    // missing source file, is wrapped as a LogicError.
                    throw new GeneralException(GeneralErrorCode.LogicError, ex);
                }
                finally
                {
                    try
                    {
                        if (File.Exists(tempFileName))
                        {
                            File.Delete(tempFileName);
                        }
                    }
                    catch { }
                }
            }
        }

        public long GetFileOrDirSize(FileItem fileOrDir)
        {
            UpdateMaxDataTransferSize();
          
            return IOController.GetFileOrDirSize(fileOrDir.PartionID, fileOrDir.FilePath);
        }

        /// <summary>
        /// Does nothing here; derived classes override it to refresh the transfer size before an
        /// operation.
        /// </summary>
        protected virtual void UpdateMaxDataTransferSize()
        {

        }
    }
}
