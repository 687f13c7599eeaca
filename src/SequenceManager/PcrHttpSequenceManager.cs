/*
 * Runs read, write and update operations on a PCR device as request messages sent through
 * IMessageExecutor. Each operation first reads a "JobDescriptor" JSON item from the PBA and posts
 * it. It then uses the file list the device returns to find the URLs for "configPackage.zip" and
 * "firmwarePackage.zip". Reading downloads the config package into a new PBA, writing uploads the
 * ConfigPackage bytes, and updating uploads the config package and then the firmware package.
 * Failures reach callers as CommonCommunicationException. Progress goes to an optional
 * ProgressIndicator. The session methods do nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CommonCommunicationError;
using CommonCommunicationUtility;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.IshHandler;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.PCR.Models;
using Pritatro.Common.Communication.PCR.Requests;
using Pritatro.Common.Communication.SequenceManager.Helpers;

namespace Pritatro.Common.Communication.SequenceManager
{
    public class PcrHttpSequenceManager : ISequenceManager, IUpdatesDeviceForFlash
    {
        /// <summary>
        /// Milliseconds, because it is passed to Thread.Sleep once before the first config package
        /// request.
        /// </summary>
        private const int DelayBeforeConfigPackageDownload = 1200;
        /// <summary>
        /// Passed as the timeout only for the firmware package upload in UpdateDevice. All other
        /// requests use the executor's default.
        /// </summary>
        private const int PostFirmwareRequestTimeout = 10800000;
        /// <summary>
        /// Caps the total number of GET attempts, including the first. Three requests at most are
        /// sent.
        /// </summary>
        private const int MaxRetriesOnServiceUnavailable = 3;

        private readonly IMessageExecutor _messageExecutor;

        public PcrHttpSequenceManager(IMessageExecutor messageExecutor)
        {
            _messageExecutor = messageExecutor;
        }

        /// <summary>
        /// May be left null. Every progress call uses ?., so no progress is reported in that case.
        /// </summary>
        public IProgressIndicator ProgressIndicator { get; set; }
        public ExtendedDeviceInfo ExtendedDeviceInfo { get; set; }

        /// <summary>
        /// Read device information (serial number, model number, etc)
        /// </summary>
        /// <returns>DeviceInfo object</returns>
        public DeviceInfo ReadDeviceInfo()
        {
            // If the response carries no data, this object is still returned with whatever its
            // constructor set.
            var deviceInfo = new DeviceInfo();

            try
            {
                var message = new GetDeviceInventoryRequest();
                _messageExecutor.SendAndReceiveMessage(message);

                if (message.ResponseData != null)
                {
                    Helpers.DeviceInfoHelper.MapFromDeviceInventoryResponse(deviceInfo, message.ResponseData.DeviceInventory);
                }
            }
            catch (CommonCommunicationException)
            {
                // Errors already in this type pass through unchanged. Any other exception is
                // logged and wrapped as xnl_parsing_failed.
                throw;
            }
            catch (Exception ex)
            {
                TraceLogger.Instance.WriteError($"Failed to read device inventory: {ex}");
                throw new CommonCommunicationException(CommonCommunicationErrorCode.xnl_parsing_failed, ex.Message);
            }

            return deviceInfo;
        }

        public ExtendedDeviceInfo ReadExtendedDeviceInfo()
        {
            // Built as the PCR-specific subtype so that PCRDeviceInfoHelper can fill fields such
            // as Region.
            var extendeddeviceInfo = new PCRDeviceInfo();

            try
            {
                var message = new GetDeviceInventoryRequest();
                _messageExecutor.SendAndReceiveMessage(message);

                if (message.ResponseData != null)
                {
                     PCRDeviceInfoHelper.MapFromDeviceInventoryResponse(extendeddeviceInfo, message.ResponseData.DeviceInventory);
                }
                // The check runs after mapping. This exception is thrown inside the try, but the
                // first catch rethrows it, so callers see pcr_device_antarctica_region rather than
                // xnl_parsing_failed.
                if (extendeddeviceInfo.Region == CPRegion.ANTARCTICA)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.pcr_device_antarctica_region,
                        "Device has Antarctica CP");
                }
            }
            catch (CommonCommunicationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                TraceLogger.Instance.WriteError($"Failed to read device inventory: {ex}");
                throw new CommonCommunicationException(CommonCommunicationErrorCode.xnl_parsing_failed, ex.Message);
            }

            return extendeddeviceInfo;
        }

        public PbaObject ReadDevice(PbaObject referencePba, ushort sessionId, List<ushort> skippedIshTypes = null)
        {
            ProgressIndicator?.UpdateProgress(0.0);

            // A PBA without a JobDescriptor item gives null here. PostJobDescriptor then rejects
            // it with pcr_job_descriptor_empty before anything is sent.
            string jobDescriptor = GetJobDescriptor(referencePba);

            ProgressIndicator?.UpdateProgress(0.10);

            List<DeviceFileInfo> result = PostJobDescriptor(jobDescriptor);

            ProgressIndicator?.UpdateProgress(0.25);

            // GetRelativeUrl throws xnl_operation_failed if the device's list has no
            // configPackage.zip entry. Because of that, the download is never attempted with a
            // missing URL.
            Stream configPackage = GetConfigPackage(
                  GetRelativeUrl(result, "configPackage.zip"));

            ProgressIndicator?.UpdateProgress(0.75);

            // The returned PBA holds only the downloaded ConfigPackage item and none of the
            // reference PBA's other items.
            PbaObject pbaObject = ReadConfigPackage(configPackage);

            ProgressIndicator?.UpdateProgress(1.0);

            return pbaObject;
        }

        /// <summary>
        /// Returns the same PBA it was given. Nothing read back from the device is merged into it.
        /// </summary>
        public PbaObject WriteDevice(PbaObject pbaObject, ushort sessionId, string pcrNewPassword, bool hostedDepotOperation)
        {
            ProgressIndicator?.UpdateProgress(0.0);

            string jobDescriptor = GetJobDescriptor(pbaObject);

            ProgressIndicator?.UpdateProgress(0.10);

            List<DeviceFileInfo> result = PostJobDescriptor(jobDescriptor);

            ProgressIndicator?.UpdateProgress(0.25);
            string configPackageUrl = GetRelativeUrl(result, "configPackage.zip");

            ProgressIndicator?.UpdateProgress(0.40);
            // Uses an exact, case-sensitive name match. A missing item gives null, which PostFile
            // rejects as firmware_file_null.
            byte[] configPackage = GetFileContent(pbaObject, "ConfigPackage");

            ProgressIndicator?.UpdateProgress(0.50);
            PostFile(configPackageUrl, configPackage);

            ProgressIndicator?.UpdateProgress(1.0);
            return pbaObject;
        }

        /// <summary>
        /// The config package is posted before the firmware package. If the config upload throws,
        /// the firmware is never sent.
        /// </summary>
        public void UpdateDevice(PbaObject pbaObject, ushort sessionId, bool hostedDepotOperation)
        {
            ProgressIndicator?.UpdateProgress(0.0);

            string jobDescriptor = GetJobDescriptor(pbaObject);

            ProgressIndicator?.UpdateProgress(0.05);

            List<DeviceFileInfo> result = PostJobDescriptor(jobDescriptor);

            ProgressIndicator?.UpdateProgress(0.10);
            string configPackageUrl = GetRelativeUrl(result, "configPackage.zip");

            ProgressIndicator?.UpdateProgress(0.15);
            byte[] configPackage = GetFileContent(pbaObject, "ConfigPackage");

            ProgressIndicator?.UpdateProgress(0.20);
            PostFile(configPackageUrl, configPackage);

            ProgressIndicator?.UpdateProgress(0.30);
            string firmwarePackageUrl = GetRelativeUrl(result, "firmwarePackage.zip");

            ProgressIndicator?.UpdateProgress(0.35);
            // The firmware is sent by file path rather than by in-memory bytes. A missing item
            // gives a null path, which PostFile rejects as pcr_empty_file_path.
            string firmwarePackageFilePath = GetFilePath(pbaObject, "FirmwarePackage");

            ProgressIndicator?.UpdateProgress(0.40);
            // Only this upload overrides the default timeout.
            PostFile(firmwarePackageUrl, firmwarePackageFilePath, PostFirmwareRequestTimeout);

            ProgressIndicator?.UpdateProgress(1.0);
        }

        public void UpdateDigitalSignature(ExtendedDeviceInfo extendedDeviceInfo)
        {
            //  Intentionally left empty.
        }

        public bool UpdateProgrammingStatus(ProgrammingStatus status, ushort sessionID)
        {
            // Programming status is not supported over this transport. Any call throws.
            throw new NotSupportedException();
        }

        public void OpenSession(ushort sessionId, RadioOperation operation)
        {
            // Sessions need no setup here, so open and close return immediately.
            return;
        }

        public void CloseSession(ushort sessionId, RadioOperation operation, bool pendingDeploy)
        {
            return;
        }

        public void ValidateUpdate()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Posts the job descriptor to PCR Device.
        /// It returns the list of returned files from PCR Device.
        /// </summary>
        private List<DeviceFileInfo> PostJobDescriptor(string jobDescriptor)
        {
            List<DeviceFileInfo> returnedFiles;

            try
            {
                // The empty check comes first, so a null descriptor from GetJobDescriptor reports
                // pcr_job_descriptor_empty and not an invalid-JSON error.
                if (string.IsNullOrEmpty(jobDescriptor))
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.pcr_job_descriptor_empty, "jobDescriptor is null or empty");
                }

                if (!JSONHelper.IsValidJson(jobDescriptor))
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.pcr_job_descriptor_invalid, "jobDescriptor is not a valid JSON format");
                }

                PostJobDescriptorRequest message = new PostJobDescriptorRequest(jobDescriptor);
                _messageExecutor.SendAndReceiveMessage(message);
                // If ResponseData is null, the NullReferenceException is caught below and wrapped
                // as xnl_operation_failed.
                returnedFiles = message.ResponseData.Files;
            }
            catch (CommonCommunicationException ex)
            {
                // A client timeout is logged at verbose level only. Every
                // CommonCommunicationException, timeout or not, is then rethrown unchanged.
                if (ex.ErrorCode == (int)CommonCommunicationErrorCode.client_timeout)
                {
                    TraceLogger.Instance.WriteVerbose(ex.Message);
                }
                throw;
            }
            catch (Exception ex)
            {
                TraceLogger.Instance.WriteError($"Failed to post Job Descriptor: {ex}");
                throw new CommonCommunicationException(CommonCommunicationErrorCode.xnl_operation_failed, ex.Message);
            }

            return returnedFiles;
        }

        /// <summary>
        /// Get Config Package from PCR Device
        /// Uses a default delay before sending the request to avoid any internal device issues
        /// If retry header is returned, retries up to the maximum number of attempts before reporting an error.
        /// </summary>
        /// <returns>Stream containing the config package content</returns>
        private Stream GetConfigPackage(string url)
        {
            try
            {
                if (string.IsNullOrEmpty(url))
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.pcr_url_empty, "Config package url is null or empty");
                }

                // The waiting and Retry-After handling happen inside GetConfigPackageInternal.
                GetFileRequest message = GetConfigPackageInternal(url);

                // May return null if the response has no body. ReadConfigPackage then throws
                // config_package_null.
                return message.ResponseData;
            }
            catch (CommonCommunicationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                TraceLogger.Instance.WriteError($"Failed to get Config Package: {ex}");
                throw new CommonCommunicationException(CommonCommunicationErrorCode.show_file_failure, ex.Message);
            }
        }

        private GetFileRequest GetConfigPackageInternal(string url)
        {
            GetFileRequest message;

            Int32 retries = 0;
            // This sleep happens once before the first request, not between retries. Retry waits
            // use the device's Retry-After value.
            Thread.Sleep(DelayBeforeConfigPackageDownload);
            do
            {
                message = new GetFileRequest(url);
                _messageExecutor.SendAndReceiveMessage(message);
                if (message.RetryAfter != null)
                {
                    // The wait happens even after the last allowed attempt. Example: if every
                    // reply says Retry-After 2 s, the total is 1.2 s, then three requests with 2 s
                    // after each, then the throw below, about 7.2 s plus request time.
                    Thread.Sleep((int)(message.RetryAfter.Value.TotalMilliseconds));
                }
                retries++;
            } while (message.RetryAfter != null && retries < MaxRetriesOnServiceUnavailable);

            // Still set here only when all three attempts asked for a retry. A reply without
            // Retry-After ends the loop early and is returned.
            if (message.RetryAfter != null)
            {
                TraceLogger.Instance.WriteError(
                    $"Failed to get Config Package after retry, RetryAfter header: {message.RetryAfter}");
                throw new CommonCommunicationException(CommonCommunicationErrorCode.config_package_retry_timeout);
            }

            return message;
        }

        /// <summary>
        /// Post file to PCR device using byte[] as the file content.
        /// </summary>
        /// <param name="url">Url where to post the file</param>
        /// <param name="fileContent">bytes array</param>
        private void PostFile(string url, byte[] fileContent)
        {
            try
            {
                if (string.IsNullOrEmpty(url))
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.pcr_file_url_empty, "File url is null or empty");
                }

                // A zero-length array is rejected as well as null, so an empty config package is
                // never posted.
                if (fileContent == null || fileContent.Length == 0)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.firmware_file_null, "fileContent is null or empty");
                }

                PostFileRequest message = new PostFileRequest(url, fileContent);
                _messageExecutor.SendAndReceiveMessage(message);
            }
            catch (CommonCommunicationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                TraceLogger.Instance.WriteError($"Failed to post file content to device: {ex}");
                throw new CommonCommunicationException(CommonCommunicationErrorCode.show_file_failure, ex.Message);
            }
        }

        /// <summary>
        /// Post file to PCR device using string as the file path.
        /// </summary>
        /// <param name="url">Url where to post the file</param>
        /// <param name="filePath">Path of the file to post</param>
        /// <param name="timeout">Timeout to use, if it's null the default one will be used</param>
        private void PostFile(string url, string filePath, int? timeout = null)
        {
            // Declared outside the try so that the finally block can reach the request content
            // even when sending throws.
            PostFileRequest message = null;

            try
            {
                if (string.IsNullOrEmpty(url))
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.pcr_file_url_empty, "File url is null or empty");
                }

                if (string.IsNullOrEmpty(filePath))
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.pcr_empty_file_path, "filePath is null or empty");
                }

                message = new PostFileRequest(url, filePath, timeout);
                _messageExecutor.SendAndReceiveMessage(message);
            }
            catch (CommonCommunicationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                TraceLogger.Instance.WriteError($"Failed to post file content to device: {ex}");
                throw new CommonCommunicationException(CommonCommunicationErrorCode.show_file_failure, ex.Message);
            }
            finally
            {
                // Disposes the request content, which may hold the opened firmware file, on
                // success and on failure alike. If construction failed, message is still null and
                // nothing is disposed.
                message?.RequestMessage.Content?.Dispose();
            }
        }

        /// <summary>
        /// Matches file names case-insensitively, so "ConfigPackage.ZIP" would match
        /// "configPackage.zip". With duplicates, the first match wins.
        /// </summary>
        private static string GetRelativeUrl(List<DeviceFileInfo> files, string fileName)
        {
            try
            {
                //Find the file with the given filename and return the relative url
                return files.First(f => string.Equals(f.FileName, fileName, StringComparison.OrdinalIgnoreCase)).Url;
            }
            catch (Exception ex)
            {
                // Covers both "no entry with this name" from First and a null list. Each is
                // reported as xnl_operation_failed with the file name in the message.
                string exMessage = $"FileInfo with FileName={fileName} not found. Exception: {ex.Message}";
                TraceLogger.Instance.WriteError(exMessage);
                throw new CommonCommunicationException(CommonCommunicationErrorCode.xnl_operation_failed, exMessage);
            }
        }

        private string GetJobDescriptor(PbaObject pba)
        {
            //Job Descriptor is obtained from PBA
            FileItem jsonFile = pba?.FileItemsList?.FirstOrDefault(f => f.Name == "JobDescriptor");
            if (jsonFile?.FileContent == null || jsonFile.FileContent?.Length == 0)
            {
                return null;
            }

            //The file is just a string so the job desriptor is the entire file content
            string readJobDescriptor = null;

            try
            {
                // If decoding throws, the empty catch leaves readJobDescriptor null, so the result
                // is the same as when the item is missing.
                readJobDescriptor = Encoding.UTF8.GetString(jsonFile.FileContent);
            }
            catch
            {

            }
            
            return readJobDescriptor;
        }

        private static PbaObject ReadConfigPackage(Stream fileStream)
        {
            PbaObject responsePba = new PbaObject();

            try
            {
                // Reading Length on a stream that does not support it throws
                // NotSupportedException. That exception is wrapped below as show_file_failure.
                if (fileStream == null || fileStream.Length == 0)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.config_package_null, "ConfigPackage stream is null or empty");
                }

                //Sets the ConfigPackage in the PBA Solution
                FileItem configPackageItem = new FileItem
                {
                    FileContent = new byte[fileStream.Length],
                    Name = "ConfigPackage"
                };

                // Copies the stream into a buffer sized from its Length. The cast to Int32 limits
                // this to streams shorter than 2 GB.
                fileStream.Read(configPackageItem.FileContent, 0, (Int32)fileStream.Length);

                // A new list is created, so the PBA returned holds exactly one item.
                responsePba.FileItemsList = new List<FileItem>();
                responsePba.FileItemsList.Add(configPackageItem);
            }
            catch (CommonCommunicationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                TraceLogger.Instance.WriteError($"Failed to get Config Package: {ex}");
                throw new CommonCommunicationException(CommonCommunicationErrorCode.show_file_failure, ex.Message);
            }

            return responsePba;
        }

        private byte[] GetFileContent(PbaObject pba, string fileName)
        {
            // The PBA must be non-null because pba is dereferenced without ?. In WriteDevice and
            // UpdateDevice a null PBA already failed at PostJobDescriptor before this point.
            var fileItem = pba.FileItemsList?.FirstOrDefault(f => f.Name == fileName);

            return fileItem?.FileContent;
        }

        private string GetFilePath(PbaObject pba, string fileName)
        {
            // Same exact-name lookup as GetFileContent, but it returns the item's path instead of
            // its bytes.
            var fileItem = pba.FileItemsList?.FirstOrDefault(f => f.Name == fileName);

            return fileItem?.FilePath;
        }
    }
}
