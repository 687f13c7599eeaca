/*
 * Reads from and writes to a radio over a WiFi connection, and packages and uploads its OTAP
 * update files. ReadDevice and WriteDevice hand the codeplug to the shared sequenceManagerHelper.
 * WriteDevice then calls UpdateDeviceInternal, which runs GenerateFileList to turn each manifest
 * object into one zip on disk, writes a manifest file first, uploads every file to the radio's
 * upgrade directory and commits the WiFi session. Zips are built by decoding hex payloads from
 * encrypted XML, by unpacking OB or TTS packages, or by decrypting loose files. radioCommand and
 * IOController refer to the same controller, and the ProgressIndicator scope is set around each
 * stage.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.SequenceManager.PbaFileProcessing;
using Pritatro.Common.Communication.SequenceManager.TTS_Unpack;
using Pritatro.Common.EncryptDecryptStreamHelper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// Sequence manager for the WIFI connection type, built on the OTAP CPS manager; four of its
    /// public members only throw NotSupportedException.
    /// </summary>
    public class PCRWiFiSequenceManager : PcrOtapCpsSequenceManager, IFlashSequenceManager, IUpdatesDeviceForFlash
    {
        /// <summary>
        /// Holds the same IRadioCommand as base.IOController, copied in the constructor;
        /// UpdateDeviceInternal uses it to start the session, write files and commit the WiFi
        /// session.
        /// </summary>
        private readonly Pritatro.Common.Communication.IshHandler.IRadioCommand radioCommand;

        private const int safeMaxPacketSize = 1000;
        /// <summary>
        /// Four-digit codeplug version threshold for WifiFileFilter; the comparison is by string,
        /// not by number, so it relies on both sides having four digits.
        /// </summary>
        private readonly string PSMARKER_SUPPORT_VER = "1005";


        /// <summary>
        /// Passes ioController to the base and then copies base.IOController into radioCommand, so
        /// both names reach one controller; maxPacketSize goes only to the base.
        /// </summary>
        public PCRWiFiSequenceManager(IMessageExecutor messageExecutor, int maxPacketSize, fxpcommunication.FxpCommunication featureEnable, Pritatro.Common.Communication.IshHandler.IRadioCommand ioController, Pritatro.Common.Communication.IshHandler.IIshHandler ishHandler)
            : base(messageExecutor, maxPacketSize, ioController, ishHandler)
        {
            this.featureEnable = featureEnable;
            this.radioCommand = base.IOController;
        }

        public override CommonUtil.ConnectionType ConnectionType
        {
            get
            {
                return CommonUtil.ConnectionType.WIFI;
            }
        }

        /// <summary>
        /// Builds the read result in stages. The helper reads the base PBA, the physical ISH
        /// partition is read into its codeplug, language and TTS pack info are attached, and file
        /// items are read last, starting at progress 0.05.
        /// </summary>
        public override PbaObject ReadDevice(PbaObject referencePba, ushort sessionID, List<ushort> skippedIshTypes = null)
        {
            // Runs first in both ReadDevice and WriteDevice, ahead of any helper call.
            PcrTuningPathFixUpHandler.PcrTuningPathFixUpSequencer(DeviceInfoFetcher, IOController);
            PbaObject pbaObject = this.sequenceManagerHelper.ReadDevice(referencePba, sessionID);

            // Only the physical partition is read here. The items are filled into the collection
            // taken from the helper's PBA and stored back with SetCodeplug, and the reader gets
            // 0.7 of the current progress scope.
            IshItemCollection readItemCollection = pbaObject.GetCodeplugInIshItemCollection();
            List<byte> partitionNumberList = new List<byte>() { (byte)IshPartition.PhysicalPart };
            this.IshHandler.ReadIshPartions(readItemCollection, partitionNumberList.ToArray(), new IteratedProgressIndicator(this.ProgressIndicator, 0.7));
            pbaObject.SetCodeplug(readItemCollection);

            var readLanguageData = this.ReadLanguagePacksInfo();
            LanguagePackData readTTSLanguagePackData = null;
            // A failure reading TTS pack info is swallowed and leaves readTTSLanguagePackData
            // null, so the PBA keeps whatever TTS data the helper set. A failure in the plain
            // language pack read above is not caught.
            try
            {
                readTTSLanguagePackData = this.ReadTTSLanguagePacksInfo();
            }
            catch (Exception)
            {

            }
            
            pbaObject.LanguagePackData = readLanguageData;
            if (readTTSLanguagePackData != null)
            {
                pbaObject.TTSLanguagePackData = readTTSLanguagePackData;
            }

            var startProgress = 0.05;
            this.ReadFileItems(pbaObject, referencePba, startProgress);
            return pbaObject;
        }

        /// <summary>
        /// Writes the codeplug through the helper, then uploads the OTAP WiFi files in
        /// already-opened mode so no new session is started, and finally commits the OTAP session;
        /// the helper's PBA is returned.
        /// </summary>
        public override PbaObject WriteDevice(PbaObject writePBA, ushort sessionID, string pcrNewPassword, bool hostedDepotOperation)
        {
            PcrTuningPathFixUpHandler.PcrTuningPathFixUpSequencer(DeviceInfoFetcher, IOController);
            PbaObject ret = this.sequenceManagerHelper.WriteDevice(writePBA, sessionID);
            List<FileItem> fileListBySetName = writePBA.GetFileListBySetName("WelcomeBitmap");
            if (fileListBySetName != null && fileListBySetName.Count == 0)
            {
                this.WriteWelcomeBitmap(fileListBySetName);
            }
            // UpdateDeviceInternal commits the WiFi session before it returns, so the WiFi commit
            // always comes before the OTAP commit on the next line.
            UpdateDeviceInternal(writePBA, sessionID, true);
            IOController.CommitOtapSession(sessionID);
            return ret;
        }

        /// <summary>
        /// Standalone update path: opened=false makes UpdateDeviceInternal start the OTAP session
        /// itself before uploading.
        /// </summary>
        public void UpdateDevice(PbaObject pbaObject, ushort sessionId, bool hostedDepotOperation)
        {
            UpdateDeviceInternal(pbaObject, sessionId, false);
        }

        /// <summary>
        /// Not supported by this manager; callers get NotSupportedException.
        /// </summary>
        public void PreUpdateDevice(PbaObject pbaObject, ushort sessionID, bool hostedDepotOperation)
        {
            throw new NotSupportedException();
        }

       
        /// <summary>
        /// Uploads every packaged file for the PBA. The file list is built before any radio
        /// traffic, so a packaging failure happens before a session is started. When opened is
        /// false the session is started here, with sessionID passed as both session arguments.
        /// Progress goes to 0.1 and 0.2, the uploads run in the 21 to 80 scope, and then 0.85 and 1
        /// bracket the WiFi commit.
        /// </summary>
        public void UpdateDeviceInternal(PbaObject writePBA, ushort sessionID, bool opened)
        {
            List<WifiFileItem> workList = GenerateFileList(writePBA);

            UpdateProgress(0.1, Pritatro.Common.Communication.CommonUtil.ProgressStatus.WRITING);
            if (!opened)
            {
                radioCommand.StartOtapSession(sessionID, sessionID, false);
            }
            UpdateProgress(0.2, Pritatro.Common.Communication.CommonUtil.ProgressStatus.WRITING);
            if (null != ProgressIndicator)
            {
                ProgressIndicator.SetCurrentScope(21, 80);
            }

            // The manifest sits at index 0 of the list, so it is written before any data file.
            foreach (var workItem in workList)
            {
                // Each file is copied whole into a MemoryStream before FileWrite, so memory use
                // grows with the largest file.
                using (MemoryStream stream = new MemoryStream())
                {
                    using (var sourceFileStream = new FileStream(workItem.LocalFilePath, FileMode.Open))
                    {
                        sourceFileStream.CopyTo(stream);
                        // Remote names are the bare FileName values, such as 00001A2B.dat or
                        // manifest, placed under the fixed upgrade directory.
                        var remotePath = "/opt/pcr/rel/data/otap_upgrade/" + workItem.FileName;
                        this.radioCommand.FileWrite(0, remotePath, stream, ProgressIndicator, false);
                    }
                }
            }
            UpdateProgress(0.85, Pritatro.Common.Communication.CommonUtil.ProgressStatus.FINALISING);
            this.radioCommand.CommitWiFiSession(sessionID);
            UpdateProgress(1, Pritatro.Common.Communication.CommonUtil.ProgressStatus.FINALISING);
        }

        /// <summary>
        /// Chooses by operation. RCM returns at once. PDR and CPS close the WiFi OTAP component
        /// session unless a deploy is pending. TUNER delegates to the helper. Any other operation
        /// does nothing.
        /// </summary>
        public override void CloseSession(ushort sessionId, Pritatro.Common.Communication.CommonUtil.RadioOperation operation, bool pendingDeploy)
        {
            if (RadioOperation.OP_RCM == operation)
            {
                return;
            }
            else if (RadioOperation.OP_PDR == operation || RadioOperation.OP_CPS == operation)
            {
                if (!pendingDeploy)
                {
                    ushort ota_task_active_flg;
                    ushort otap_task_active_flg;
                    this.IOController.ComponentSession((ushort)ADP_APICOMMAND_COMPONENT.ADP_APICOMMAND_COMPONENT_WIFI_OTAP, sessionId, out ota_task_active_flg, out otap_task_active_flg);
                }
            }
            else if (RadioOperation.OP_TUNER == operation)
            {
                this.sequenceManagerHelper.CloseSession(sessionId, operation, pendingDeploy);
            }
        }

        /// <summary>
        /// Filter passed to GenerateManifestFileContent. It returns true only for a PSMARKER object
        /// whose PBA codeplug version, with dots removed and cut to four characters, sorts below
        /// 1005. For example, 10.04.07 becomes 100407, then 1004, which gives true, while 10.05.00
        /// gives false. A null or empty version, or any other file type, gives false.
        /// </summary>
        public bool WifiFileFilter(PbaObject pba, ManifestObject obj)
        {
            if (obj.FileType == FileType.PSMARKER)
            {
                var cpVer = pba.CodeplugData.CPVersion;
                if (!string.IsNullOrEmpty(cpVer))
                {
                    // Substring(0, 4) needs at least four characters after the dots are removed,
                    // or it throws ArgumentOutOfRangeException.
                    cpVer = cpVer.Replace(".", "").Substring(0, 4);
                    if (cpVer.CompareTo(PSMARKER_SUPPORT_VER) < 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Turns each manifest object into one zip on disk and a matching WifiFileItem, filling the
        /// object's MessageDigest, FileNum and OptionFlag along the way. The manifest bytes are
        /// generated only after the loop, so they carry those values. Payload-based branches decode
        /// hex text from encrypted XML payload nodes into temporary files, zip them beside the
        /// object's first local path and delete the temporary files.
        /// </summary>
        private List<WifiFileItem> GenerateFileList(PbaObject testPba)
        {
            List<WifiFileItem> fileList = new List<WifiFileItem>();

            // GenerateManifestFileContent receives WifiFileFilter as a callback and supplies the
            // MOList walked below.
            ManifestFile manifestFile = WiFiFileProcessor.Instance.GenerateManifestFileContent(testPba, this.WifiFileFilter);

            // In most branches workFolder becomes the folder of the object being processed, and
            // its final value decides where the manifest file is written after the loop.
            string workFolder = string.Empty;
            foreach (ManifestObject manifestObj in manifestFile.MOList)
            {
                WifiFileItem wifiFileItem = new WifiFileItem();
                // optionFlag restarts at 0 for each object. Inside a branch, every payload's
                // OptionFlags attribute is read as hex and overwrites it, including payloads that
                // are later skipped, so the last one wins; for example, 1F gives 31.
                uint optionFlag = 0;
                // Objects whose FileType converts to 0 keep at most one payload: the first node
                // that passes the ID checks is decoded and zipped, and break ends the loop.
                // FileNum stays 0 if no node is accepted.
                if ((int)manifestObj.FileType == 0)
                {
                    manifestObj.FileNum = 0;

                    // Local paths hold encrypted files, so the XML is loaded through
                    // CreateCryptoFlStream. Every branch reads the payload nodes under
                    // root/Partition/Payload.
                    using (Stream zipfStream = EnDecryptStreamHelper.Instance.CreateCryptoFlStream(manifestObj.LocalPaths[0], FileAccess.Read))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(zipfStream);
                        XmlNodeList nodelist = doc.SelectNodes("root/Partition/Payload");
                        if (nodelist != null && nodelist.Count > 0)
                        {
                            foreach (XmlNode node in nodelist)
                            {
                                XmlAttribute xmlAttribute = node.Attributes["OptionFlags"];
                                if (xmlAttribute != null)
                                {
                                    optionFlag = Convert.ToUInt32(xmlAttribute.Value, 16);
                                }
                                XmlAttribute idAttribute = node.Attributes["ID"];

                                // The object ID is compared in uppercase hex, while the prefixes
                                // are the decimal strings 10, 11, 27 and 28. The outer test holds
                                // whenever the hex ID fails to start with at least one of those
                                // prefixes, and only then is the node screened further.
                                if (GetSplitPayloadIDPrefixes().Any(prefix => !(manifestObj.ObjectID.ToString("X").StartsWith(prefix))))
                                {
                                    // A node is kept in three cases. It is the only payload and
                                    // the hex ID starts with the decimal value of Code_Plug, or it
                                    // is the only payload and the hex ID starts with the decimal
                                    // value of Netwok_Database. Or its ID attribute, without its
                                    // first two characters and leading zeros, prefixes the hex ID;
                                    // for example, ID 0x000010A3 gives 10A3, which matches object
                                    // ID 0x10A3.
                                    if ((nodelist.Count == 1 && manifestObj.ObjectID.ToString("X").StartsWith(((int)DataPayLoadSplitIDEnum.Code_Plug).ToString())) || (nodelist.Count == 1 && manifestObj.ObjectID.ToString("X").StartsWith(((int)DataPayLoadSplitIDEnum.Netwok_Database).ToString())) ||
                                        ((idAttribute != null) && manifestObj.ObjectID.ToString("X").StartsWith(idAttribute.Value.Substring(2).TrimStart('0'))))
                                    {
                                      //proceed with payload copy
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }

                                // The zip goes to ObjectPath beside the first local file. The
                                // decoded payload is written first under the same name with .dat
                                // replaced by .img, and is deleted once zipped.
                                string dirName = Path.GetDirectoryName(manifestObj.LocalPaths[0]);
                                var path = Path.Combine(dirName, manifestObj.ObjectPath);

                                string imgPath = path.Replace(".dat", ".img");

                                using (FileStream fs = new FileStream(imgPath, FileMode.Create))
                                {
                                    byte[] arr = StringToByteArrayFastest(node.InnerText);
                                    fs.Write(arr, 0, arr.Length);
                                }

                                workFolder = dirName;

                                // The value returned by CreateZipFile becomes the object's
                                // MessageDigest, which the manifest later carries.
                                manifestObj.MessageDigest = ZipFileUtility.CreateZipFile(path, new List<string>() { imgPath });
                                File.Delete(imgPath);
                                manifestObj.FileNum = 1;

                                wifiFileItem.LocalFilePath = path;
                                wifiFileItem.FileName = manifestObj.ObjectPath;

                                break;
                            }
                        }
                    }
                }
                else if (manifestObj.FileType == FileType.CP)
                {
                    // CP objects keep every payload that has a Path attribute, decoded into the
                    // folder of the first local path, and zip them all under the object's hex ID
                    // file name. Unlike the branches below, the zip is made even when no payload
                    // had a Path.
                    using (Stream zipfStream = EnDecryptStreamHelper.Instance.CreateCryptoFlStream(manifestObj.LocalPaths[0], FileAccess.Read))
                    {                        
                        XmlDocument doc = new XmlDocument();
                        doc.Load(zipfStream);
                        var dirName = Path.GetDirectoryName(manifestObj.LocalPaths[0]);
                        workFolder = dirName;
                        XmlNodeList nodelist = doc.SelectNodes("root/Partition/Payload");
                        if (nodelist != null && nodelist.Count > 0)
                        {
                            List<string> sourcePaths = new List<string>();
                            foreach (XmlNode node in nodelist)
                            {
                                XmlAttribute xmlAttribute = node.Attributes["OptionFlags"];
                                if (xmlAttribute != null)
                                {
                                    optionFlag = Convert.ToUInt32(xmlAttribute.Value, 16);
                                }
                                XmlAttribute pathAttrib = node.Attributes["Path"];
                                if (pathAttrib != null)
                                {
                                    sourcePaths.Add(this.ReadFileFromDataImage(node, pathAttrib, dirName));
                                }
                            }

                            {
                                string s = ConvertObjectIdToFileName(manifestObj);

                                manifestObj.MessageDigest = ZipFileUtility.CreateZipFile(Path.Combine(dirName, s), sourcePaths);
                                sourcePaths.ForEach(delegate (String s2) { File.Delete(s2); });
                                // FileNum counts the extracted payloads, and the extracted files
                                // are removed once they are zipped.
                                manifestObj.FileNum = (ushort)sourcePaths.Count;

                                wifiFileItem.LocalFilePath = Path.Combine(dirName, s);
                                wifiFileItem.FileName = s;
                            }
                        }
                    }
                }
                else if (manifestObj.FileType == FileType.MMI || manifestObj.FileType == FileType.CH || manifestObj.FileType == FileType.WC || manifestObj.FileType == FileType.ACCY_ADD || manifestObj.FileType == FileType.BT_FLUORIDE || manifestObj.FileType == FileType.SYSTEM_VA)
                {
                    // These types keep only payloads whose Path starts with the object's
                    // ObjectPath, ignoring case, and zip them under the hex ID file name.
                    var fileName = this.ConvertObjectIdToFileName(manifestObj);

                    using (Stream zipfStream = EnDecryptStreamHelper.Instance.CreateCryptoFlStream(manifestObj.LocalPaths[0], FileAccess.Read))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(zipfStream);
                        var dirName = Path.GetDirectoryName(manifestObj.LocalPaths[0]);
                        workFolder = dirName;
                        XmlNodeList nodelist = doc.SelectNodes("root/Partition/Payload");
                        if (nodelist != null && nodelist.Count > 0)
                        {

                            List<string> sourcePaths = new List<string>();
                            foreach (XmlNode node in nodelist)
                            {
                                XmlAttribute xmlAttribute = node.Attributes["OptionFlags"];
                                if (xmlAttribute != null)
                                {
                                    optionFlag = Convert.ToUInt32(xmlAttribute.Value, 16);
                                }
                                XmlAttribute pathAttrib = node.Attributes["Path"];
                                if (pathAttrib != null && pathAttrib.Value.StartsWith(manifestObj.ObjectPath, StringComparison.OrdinalIgnoreCase))
                                {
                                    sourcePaths.Add(this.ReadFileFromDataImage(node, pathAttrib, dirName));
                                }
                            }

                            // MMI objects also take the first WelcomeBitmap item from the PBA. It
                            // is written from its FileContent into the same folder under its own
                            // file name, so it is zipped and deleted along with the payloads.
                            if (manifestObj.FileType == FileType.MMI)
                            {
                                var welcomeScreenFileSet = testPba.GetFileSetBySet("WelcomeBitmap");
                                if (welcomeScreenFileSet != null && welcomeScreenFileSet.FileItemsList.Count() > 0)
                                {
                                    var fname = Path.GetFileName(welcomeScreenFileSet.FileItemsList[0].FilePath);
                                    File.WriteAllBytes(Path.Combine(dirName, fname), welcomeScreenFileSet.FileItemsList[0].FileContent);
                                    sourcePaths.Add(Path.Combine(dirName, fname));
                                }
                            }

                            // With no sources the zip is not created, but LocalFilePath and
                            // FileName still name it and FileNum is 0; whether the item is listed
                            // then depends on IsEmpty.
                            if (sourcePaths.Count() > 0)
                            {
                                manifestObj.MessageDigest = ZipFileUtility.CreateZipFile(Path.Combine(dirName, fileName), sourcePaths);
                                sourcePaths.ForEach(delegate (String s2) { File.Delete(s2); });
                            }
                            manifestObj.FileNum = (ushort)sourcePaths.Count;
                            wifiFileItem.LocalFilePath = Path.Combine(dirName, fileName);
                            wifiFileItem.FileName = fileName;
                        }
                    }
                }
                else if (manifestObj.FileType == FileType.KODIAK_CONFIG || manifestObj.FileType == FileType.KODIAK_CERT || manifestObj.FileType == FileType.KODIAK_BACKUP || manifestObj.FileType == FileType.KODIAK_LIB)
                {
                    // Kodiak objects keep payloads whose Path starts with ObjectPath followed
                    // directly by a subfolder chosen by type, for example ObjectPath plus
                    // assets/config for KODIAK_CONFIG. The same subfolder is passed to
                    // CreateZipFile.
                    var fileName = this.ConvertObjectIdToFileName(manifestObj);

                    using (Stream zipfStream = EnDecryptStreamHelper.Instance.CreateCryptoFlStream(manifestObj.LocalPaths[0], FileAccess.Read))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(zipfStream);
                        var dirName = Path.GetDirectoryName(manifestObj.LocalPaths[0]);
                        workFolder = dirName;

                        string path = string.Empty;
                        switch (manifestObj.FileType)
                        {
                            case FileType.KODIAK_CONFIG:
                                path = "assets/config";
                                break;
                            case FileType.KODIAK_CERT:
                                path = "assets/Certificate";
                                break;
                            case FileType.KODIAK_BACKUP:
                                path = "backup";
                                break;
                            case FileType.KODIAK_LIB:
                                path = "lib";
                                break;
                        }

                        XmlNodeList nodelist = doc.SelectNodes("root/Partition/Payload");
                        if (nodelist != null && nodelist.Count > 0)
                        {
                            List<string> sourcePaths = new List<string>();
                            foreach (XmlNode node in nodelist)
                            {
                                XmlAttribute xmlAttribute = node.Attributes["OptionFlags"];
                                if (xmlAttribute != null)
                                {
                                    optionFlag = Convert.ToUInt32(xmlAttribute.Value, 16);
                                }
                                XmlAttribute pathAttrib = node.Attributes["Path"];
                                if (pathAttrib != null && pathAttrib.Value.StartsWith(manifestObj.ObjectPath + path, StringComparison.OrdinalIgnoreCase))
                                {
                                    sourcePaths.Add(this.ReadFileFromDataImage(node, pathAttrib, dirName));
                                }
                            }

                            if (sourcePaths.Count() > 0)
                            {
                                manifestObj.MessageDigest = ZipFileUtility.CreateZipFile(Path.Combine(dirName, fileName), sourcePaths, path);
                                sourcePaths.ForEach(delegate (String s2) { File.Delete(s2); });
                            }
                            manifestObj.FileNum = (ushort)sourcePaths.Count;

                            wifiFileItem.LocalFilePath = Path.Combine(dirName, fileName);
                            wifiFileItem.FileName = fileName;
                        }
                    }
                }
                else if (manifestObj.FileType == FileType.WOC_CONFIG_FILES_UPGRADE)
                {
                    // WoC upgrade objects combine the json payloads from the first local file with
                    // the first item of the PBA's WoCConfigFile set. This branch does not set
                    // workFolder, so the manifest's folder comes from another object.
                    var fileName = this.ConvertObjectIdToFileName(manifestObj);
                    List<string> sourcePaths = new List<string>();
                    var dirName = Path.GetDirectoryName(manifestObj.LocalPaths.FirstOrDefault());
                    string path = "json";
                    using (Stream zipfStream = EnDecryptStreamHelper.Instance.CreateCryptoFlStream(manifestObj.LocalPaths.FirstOrDefault(), FileAccess.Read))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(zipfStream);

                        XmlNodeList nodelist = doc.SelectNodes("root/Partition/Payload");
                        if (nodelist != null && nodelist.Count > 0)
                        {                           
                            foreach (XmlNode node in nodelist)
                            {
                                XmlAttribute xmlAttribute = node.Attributes["OptionFlags"];
                                if (xmlAttribute != null)
                                {
                                    optionFlag = Convert.ToUInt32(xmlAttribute.Value, 16);
                                }
                                XmlAttribute pathAttrib = node.Attributes["Path"];
                                if (pathAttrib != null && pathAttrib.Value.StartsWith(manifestObj.ObjectPath + path, StringComparison.OrdinalIgnoreCase))
                                {
                                    sourcePaths.Add(this.ReadFileFromDataImage(node, pathAttrib, dirName));
                                }
                            }
                        }
                    }

                    // The set's first item is read from its URI through the decrypting stream and
                    // written into the same folder under the file name of its FilePath, then
                    // zipped with the json payloads.
                    var welcomeScreenFileSet = testPba.GetFileSetBySet("WoCConfigFile")?.FileItemsList?.FirstOrDefault();
                    if (welcomeScreenFileSet != null)
                    {
                        var bitmapContent = welcomeScreenFileSet.URI;
                        var fileName2 = Path.Combine(dirName, Path.GetFileName(welcomeScreenFileSet.FilePath));
                        using (Stream welcomeScreenData = EnDecryptStreamHelper.Instance.CreateCryptoFlStream(bitmapContent, FileAccess.Read))
                        using (var sw = new FileStream(fileName2, FileMode.Create, FileAccess.Write))
                        {
                            welcomeScreenData.CopyTo(sw);
                        }
                        sourcePaths.Add(fileName2);
                    }

                    string myzipFile = Path.Combine(dirName, fileName);
                    if (sourcePaths.Count() > 0)
                    {
                        manifestObj.MessageDigest = ZipFileUtility.CreateZipFile(myzipFile, sourcePaths, path);
                        sourcePaths.ForEach(delegate (String s2) { File.Delete(s2); });
                    }
                    manifestObj.FileNum = (ushort)sourcePaths.Count;
                    wifiFileItem.LocalFilePath = myzipFile;
                    wifiFileItem.FileName = fileName;
                }
                else if (manifestObj.FileType == FileType.PSMARKER)
                {
                    // PSMARKER objects read every local path, not just the first, and extract the
                    // payloads under ObjectPath from each. The zip lands in workFolder, which is
                    // the folder of the last local path read.
                    var fileName = this.ConvertObjectIdToFileName(manifestObj);

                    List<string> sourcePaths = new List<string>();
                    foreach (var item in manifestObj.LocalPaths)
                    {
                        using (Stream zipfStream = EnDecryptStreamHelper.Instance.CreateCryptoFlStream(item, FileAccess.Read))
                        {
                            XmlDocument doc = new XmlDocument();
                            doc.Load(zipfStream);
                            var dirName = Path.GetDirectoryName(item);
                            workFolder = dirName;

                            XmlNodeList nodelist = doc.SelectNodes("root/Partition/Payload");
                            if (nodelist != null && nodelist.Count > 0)
                            {
                                foreach (XmlNode node in nodelist)
                                {
                                    XmlAttribute xmlAttribute = node.Attributes["OptionFlags"];
                                    if (xmlAttribute != null)
                                    {
                                        optionFlag = Convert.ToUInt32(xmlAttribute.Value, 16);
                                    }
                                    XmlAttribute pathAttrib = node.Attributes["Path"];
                                    if (pathAttrib != null && pathAttrib.Value.StartsWith(manifestObj.ObjectPath, StringComparison.OrdinalIgnoreCase))
                                    {
                                        var psFileName = Path.GetFileName(pathAttrib.Value);
                                        using (FileStream fs = new FileStream(Path.Combine(dirName, psFileName), FileMode.Create))
                                        {
                                            byte[] arr = StringToByteArrayFastest(node.InnerText);
                                            fs.Write(arr, 0, arr.Length);
                                        }

                                        sourcePaths.Add(Path.Combine(dirName, psFileName));
                                    }
                                }
                            }
                        }
                    }
                    if (sourcePaths.Count() > 0)
                    {
                        manifestObj.MessageDigest = ZipFileUtility.CreateZipFile(Path.Combine(workFolder, fileName), sourcePaths);
                        sourcePaths.ForEach(delegate (String s2) { File.Delete(s2); });
                    }
                    manifestObj.FileNum = (ushort)sourcePaths.Count;
                    wifiFileItem.LocalFilePath = Path.Combine(workFolder, fileName);
                    wifiFileItem.FileName = fileName;

                }
                else
                {
                    // The remaining types use the folder of the first local path as both work
                    // folder and zip folder, or the shared temp folder when there are no local
                    // paths.
                    string tempPath = string.Empty;
                    if (manifestObj.LocalPaths.Count() > 0)
                    {
                        tempPath = Path.GetDirectoryName(manifestObj.LocalPaths[0]);
                    }
                    else
                    {
                        tempPath = SharedUtility.GetTempFolder();
                    }
                    workFolder = tempPath;

                    List<string> sourcePaths = new List<string>();
                    // OB packages are unpacked into tempPath, and the unpacked files become the
                    // zip sources.
                    if (manifestObj.FileType == FileType.OB)
                    {
                        if (manifestObj.LocalPaths.Count() > 0)
                            sourcePaths = OBUtility.UnpackOBFiles(manifestObj.LocalPaths[0], tempPath);
                    }
                    else if (manifestObj.FileType == FileType.TTS)
                    {
                        string sourceFile = null;
                        if (manifestObj.LocalPaths.Count() > 0)
                        {
                            sourceFile = manifestObj.LocalPaths[0];
                        }
                        // TTS unpacking receives null when there is no local path. Its output is
                        // zipped below from the tts folder under tempPath rather than from
                        // sourcePaths.
                        sourcePaths = TTSUnpackUtility.UnpackSubPack(sourceFile, tempPath);
                    }
                    else if (manifestObj.FileType == FileType.WB)
                    {
                        // WB and CLL_LIC_FILE objects add their first local file only when the PBA
                        // holds a non-empty WelcomeBitmap or PCRLicenceFileSet set. That file then
                        // goes through the default zip case, which deletes its sources, so the
                        // local file itself is removed after zipping.
                        var welcomeScreenFileSet = testPba.GetFileSetBySet("WelcomeBitmap");
                        if (welcomeScreenFileSet != null && welcomeScreenFileSet.FileItemsList.Count() > 0)
                        {
                            sourcePaths.Add(manifestObj.LocalPaths[0]);
                        }
                    }
                    else if (manifestObj.FileType == FileType.CLL_LIC_FILE)
                    {
                        var licFileSet = testPba.GetFileSetBySet("PCRLicenceFileSet");
                        if (licFileSet != null && licFileSet.FileItemsList?.Count() > 0)
                        {
                            sourcePaths.Add(manifestObj.LocalPaths[0]);
                        }
                    }
                    else
                    {
                        // Other types decrypt each LocalPaths[i] into tempPath under
                        // RemotePaths[i]. The two lists are paired by index, so RemotePaths needs
                        // at least as many entries as LocalPaths.
                        for (int i = 0; i < manifestObj.LocalPaths.Count(); i++)
                        {
                            string sourceFile = manifestObj.LocalPaths[i];
                            string destPath = Path.Combine(tempPath, manifestObj.RemotePaths[i]);
                            using (Stream zipfStream = EnDecryptStreamHelper.Instance.CreateCryptoFlStream(sourceFile, FileAccess.Read))
                            using (var sw = new FileStream(destPath, FileMode.Create, FileAccess.Write))
                            {
                                zipfStream.CopyTo(sw);
                            }
                            sourcePaths.Add(destPath);
                        }
                    }

                    string fileName = this.ConvertObjectIdToFileName(manifestObj);
                    var zipFile = Path.Combine(tempPath, fileName);
                    // TTS zips a whole folder and deletes nothing. WOC_CONFIG_FILE zips
                    // sourcePaths under a json subfolder, and every other type zips sourcePaths
                    // directly; both of those cases delete sourcePaths afterwards.
                    switch (manifestObj.FileType)
                    {
                        case FileType.TTS:
                            manifestObj.MessageDigest = ZipFileUtility.CreateZipFolder(zipFile, Path.Combine(tempPath, "tts"));
                            break;
                        case FileType.WOC_CONFIG_FILE:
                            manifestObj.MessageDigest = ZipFileUtility.CreateZipFile(zipFile, sourcePaths, "json");
                            sourcePaths.ForEach(delegate (String s2) { File.Delete(s2); });
                            break;
                        default:
                            manifestObj.MessageDigest = ZipFileUtility.CreateZipFile(zipFile, sourcePaths);
                            sourcePaths.ForEach(delegate (String s2) { File.Delete(s2); });
                            break;
                    }
                    // In this branch FileNum is the number of local paths, not the number of
                    // zipped sources.
                    manifestObj.FileNum = (ushort)manifestObj.LocalPaths.Count();
                    wifiFileItem.LocalFilePath = zipFile;
                    wifiFileItem.FileName = fileName;
                }

                manifestObj.OptionFlag = optionFlag;
                // Only objects that IsEmpty does not flag are uploaded, though their manifest
                // fields were still updated above.
                if (!manifestObj.IsEmpty())
                {
                    fileList.Add(wifiFileItem);
                }

            }

            // The manifest is written to workFolder and inserted at index 0 so that it is uploaded
            // before any data file. When no item was listed, no manifest is written and the
            // returned list is empty.
            if (fileList.Count() > 0)
            {
                byte[] content = manifestFile.GenereateFileContent();
                File.WriteAllBytes(Path.Combine(workFolder, "manifest"), content);
                fileList.Insert(0, new WifiFileItem()
                {
                    FileName = "manifest",
                    LocalFilePath = Path.Combine(workFolder, "manifest")
                });
            }

            return fileList;
        }

        /// <summary>
        /// Decodes a hex string into bytes, two characters per byte; for example, 1Aff gives 26 and
        /// 255. Only CR and LF are stripped, and any other character, including spaces, goes to
        /// GetHexVal unchecked. An odd count after stripping throws ArithmeticException, and an
        /// empty string gives an empty array.
        /// </summary>
        public static byte[] StringToByteArrayFastest(string hex)
        {
            hex = hex.Replace("\r", "").Replace("\n", "");
            if (hex.Length % 2 == 1)
                throw new ArithmeticException("The binary key cannot have an odd number of digits");

            byte[] arr = new byte[hex.Length >> 1];

            int l = hex.Length >> 1;

            for (int i = 0; i < hex.Length >> 1; ++i)
            {
                arr[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
            }

            // Take(l) keeps all l bytes, so the result is a copy of arr with the same content.
            return arr.Take(l).ToArray();
        }

        /// <summary>
        /// Maps one hex character by its character code. Codes below 58 subtract 48 for digits,
        /// codes below 97 subtract 55 for uppercase, and anything else subtracts 87 for lowercase:
        /// '7' gives 7, and 'B' and 'b' both give 11. Characters outside 0-9, A-F and a-f give
        /// values outside 0 to 15 with no error.
        /// </summary>
        public static int GetHexVal(char hex)
        {
            int val = (int)hex;
            return val - (val < 58 ? 48 : (val < 97 ? 55 : 87));
        }

        /// <summary>
        /// Legacy-style write. For Paradise or Light families, the radio's codeplug is first merged
        /// with the PBA's in progress scope 0 to 40, the write then runs in scope 41 to 100, and
        /// the merged codeplug replaces the result's CodeplugData. Language packs, voice
        /// announcement files and TTS packs are then synced in that order, with 0.12, 0.08 and 0.05
        /// of the progress.
        /// </summary>
        private PbaObject WriteDeviceInternal(PbaObject writePBA, ushort sessionID)
        {
            PackedRadioData oldPluginPackedData = null;

            if (IsParadiseOrLightFamilies(ProductFamily.Family))
            {
                ////Sync Codeplug From Radio
                if (null != this.ProgressIndicator)
                {
                    this.ProgressIndicator.SetCurrentScope(0, 40);
                }
                oldPluginPackedData = this.SyncCodeplug(writePBA);
                if (null != this.ProgressIndicator)
                {
                    this.ProgressIndicator.SetCurrentScope(41, 100);
                }
            }

            var ret = this.WriteDeviceInLegacyWay(writePBA, sessionID);
            if (oldPluginPackedData != null)
            {
                ret.CodeplugData = oldPluginPackedData;
            }

            // Sync Language Files
            var firstStepPrg = this.ProgressIndicator.CurrentProgress;
            this.SyncLanguangePack(ret, new IteratedProgressIndicator(this.ProgressIndicator, 0.12));
            var secondStepPrg = firstStepPrg - 0.12;
            this.SyncVoiceAnnouncementFiles(ret, new IteratedProgressIndicator(this.ProgressIndicator, 0.08));
            var thirdStepPrg = secondStepPrg - 0.08;
            this.SyncTTSLanguangePack(ret, new IteratedProgressIndicator(this.ProgressIndicator, 0.05));
            return ret;
        }

        /// <summary>
        /// Builds the codeplug the radio will end up with. Every partition listed for the family is
        /// read from the radio, and the logical-partition items returned by GetIshItemsToDelete are
        /// dropped. Each logical-partition item in the PBA is then updated in place or added. Items
        /// in other partitions stay as read from the radio, and the result is packed with the
        /// device's current codeplug version.
        /// </summary>
        private PackedRadioData SyncCodeplug(PbaObject writePba)
        {            
            IshItemCollection radioIshItems = new IshItemCollection();
            this.IshHandler.ReadIshPartions(radioIshItems, ProductFamily.ReadPartitions.ToArray(), ProgressIndicator);

            IshItemCollection inFileCodeplugItems = writePba.GetCodeplugInIshItemCollection();

            //Remove Codeplug and code data blocks in Radio if no this items in pba, 
            List<IshHeader> ishTypeIDPariSetInRadio = new List<IshHeader>();
            radioIshItems.Headers.ToList().ForEach((header) =>
            {
                if (header.PartitionNumber == (byte)IshPartition.LogicalPart)
                {
                    ishTypeIDPariSetInRadio.Add(header);
                }
            });
            GetIshItemsToDelete(writePba, ishTypeIDPariSetInRadio).ForEach((s) => { radioIshItems.Remove(s); });


            //Copy item in pba to Radio
            foreach (IshHeader header in inFileCodeplugItems.Headers)
            {
                if (header.PartitionNumber == (byte)IshPartition.LogicalPart)
                {
                    IshItem item = inFileCodeplugItems[header];
                    if (radioIshItems.ContainsHeader(header))
                    {
                        radioIshItems.Update(header, item);
                    }
                    else
                    {
                        radioIshItems.Add(header, item);
                    }
                }
            }

            PackedRadioData packedRadioData = new PackedRadioData();
            packedRadioData.Initialize(radioIshItems);
            packedRadioData.CPVersion = this.DeviceInfoFetcher.CodeplugVersion;
            return packedRadioData;
        }

        /// <summary>
        /// Does nothing on devices without language pack info. When the PBA has no packs, it simply
        /// takes the radio's current list. Otherwise only the PcrLanguagePackInfo entries are
        /// passed to ContentSyncer, and the helper's remaining space is stored in the PBA.
        /// </summary>
        private void SyncLanguangePack(PbaObject writePBA, IProgressIndicator subProgress)
        {
            if (!this.DeviceInfoFetcher.IsInfoSupported(DeviceInfoField.LanguagePackInfo))
            {
                return;
            }

            var inFile = writePBA.LanguagePackData;
            if (null == inFile || null == inFile.LanguagePacks)
            {
                //Just read
                writePBA.LanguagePackData = this.ReadLanguagePacksInfo();
                return;
            }

            List<PcrLanguagePackInfo> languagePackInfoList = new List<PcrLanguagePackInfo>();
            foreach (var item in inFile.LanguagePacks)
            {
                PcrLanguagePackInfo languagePackInfo = item as PcrLanguagePackInfo;
                if (null != languagePackInfo)
                {
                    languagePackInfoList.Add(languagePackInfo);
                }
            }
            var isLight = IsParadiseOrLightFamilies(ProductFamily.Family);
            PcrLanguageHelper languageHelper = new PcrLanguageHelper(this.IOController, isLight);
            new Pritatro.Common.Communication.IshHandler.ContentSyncer<PcrLanguagePackInfo>(languageHelper).Excute(languagePackInfoList, subProgress);
            writePBA.LanguagePackData.AvailableSpace = languageHelper.AvailabeSpace;
        }

        /// <summary>
        /// Applies only to Paradise or Light families. A missing set or item list means any set
        /// without items is removed and the list read from the radio is added in its place.
        /// Otherwise ContentSyncer runs over the PBA's item list through
        /// VoiceAnnouncementFileHelper.
        /// </summary>
        private void SyncVoiceAnnouncementFiles(PbaObject writePBA, IProgressIndicator subProgress)
        {
            if (!IsParadiseOrLightFamilies(ProductFamily.Family))
            {
                return;
            }

            var fileSetInFile = writePBA.GetFileSetBySet("VoiceAnnouncement");
            if (null == fileSetInFile || null == fileSetInFile.FileItemsList)
            {
                if (null!=fileSetInFile)
                {
                    writePBA.FileSetList.Remove(fileSetInFile);
                }
                var fileSetInRadio = this.ReadVoiceAnnouncementFilesList(ProductFamily.VAReadFileLists);
                if (null != fileSetInRadio)
                {
                    writePBA.FileSetList.Add(fileSetInRadio);
                }
            }
            else
            {
                VoiceAnnouncementFileHelper voiceAnnouncementFileHelper = new VoiceAnnouncementFileHelper(this, ProductFamily.VAReadFileLists);
                new Pritatro.Common.Communication.IshHandler.ContentSyncer<FileItem>(voiceAnnouncementFileHelper).Excute(fileSetInFile.FileItemsList, subProgress);
            }
        }

        /// <summary>
        /// Same flow as SyncLanguangePack, but for TTS packs: it depends on TTS pack info support
        /// and passes only TTSLanguagePackInfo entries to ContentSyncer.
        /// </summary>
        private void SyncTTSLanguangePack(PbaObject writePBA, IProgressIndicator subProgress)
        {
            if (!this.DeviceInfoFetcher.IsInfoSupported(DeviceInfoField.TTSLanguagePackInfo))
            {
                return;
            }

            var inFile = writePBA.TTSLanguagePackData;
            if (null == inFile || null == inFile.LanguagePacks)
            {
                //Just read
                writePBA.TTSLanguagePackData = this.ReadTTSLanguagePacksInfo();
                return;
            }

            List<TTSLanguagePackInfo> languagePackInfoList = new List<TTSLanguagePackInfo>();
            foreach (var item in inFile.LanguagePacks)
            {
                TTSLanguagePackInfo languagePackInfo = item as TTSLanguagePackInfo;
                if (null != languagePackInfo)
                {
                    languagePackInfoList.Add(languagePackInfo);
                }
            }
            var isLight = IsParadiseOrLightFamilies(ProductFamily.Family);
            TTSLanguageHelper languageHelper = new TTSLanguageHelper(this.IOController, isLight);
            new Pritatro.Common.Communication.IshHandler.ContentSyncer<TTSLanguagePackInfo>(languageHelper).Excute(languagePackInfoList, subProgress);
            writePBA.TTSLanguagePackData.AvailableSpace = languageHelper.AvailabeSpace;
        }

        /// <summary>
        /// Names each zip after the object ID as uppercase hex padded to eight digits, for example
        /// 0x1A2B gives 00001A2B.dat; longer IDs are not cut.
        /// </summary>
        private string ConvertObjectIdToFileName(ManifestObject manifestObj)
        {
            string fileName = Convert.ToString((long)manifestObj.ObjectID, 16).PadLeft(8, '0').ToUpperInvariant() + ".dat";
            return fileName;
        }

        /// <summary>
        /// Decodes a payload's hex text into dir under the file-name part of its Path attribute,
        /// replacing any file already there, and returns the full path for zipping and later
        /// deletion.
        /// </summary>
        private string ReadFileFromDataImage(XmlNode xnode, XmlAttribute pathAttrib, string dir)
        {
            var psFileName = Path.GetFileName(pathAttrib.Value);
            var destFile = Path.Combine(dir, psFileName);
            using (FileStream fs = new FileStream(destFile, FileMode.Create))
            {
                byte[] arr = StringToByteArrayFastest(xnode.InnerText);
                fs.Write(arr, 0, arr.Length);
            }
            return destFile;
        }

        /// <summary>
        /// This member and the two after it are not supported by this manager and throw
        /// NotSupportedException.
        /// </summary>
        public void ValidateUpdate()
        {
            throw new NotSupportedException();
        }

        public bool WriteRamdownloader(string filepath)
        {
            throw new NotSupportedException();
        }

        public UpdateDeviceData ReadImage(UpdateDeviceData images)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Progress updates are dropped when no ProgressIndicator is set.
        /// </summary>
        private void UpdateProgress(double progress, Common.Communication.CommonUtil.ProgressStatus status)
        {
            if (null != this.ProgressIndicator)
            {
                ProgressIndicator.UpdateProgress(progress, status);
            }
        }

        /// <summary>
        /// Returns the decimal-string prefixes used by the split-payload test in GenerateFileList.
        /// A new list is built on each call, which happens once per payload node.
        /// </summary>
        private List<String> GetSplitPayloadIDPrefixes()
        {
            var splitDfSuffixIDPrefixes = new List<string>() { (10).ToString(), (11).ToString(), (27).ToString(), (28).ToString() };
            return splitDfSuffixIDPrefixes;
        }
    }
}
