/*
 * Turns a PbaObject's update data into a ManifestFile that lists the objects to send, and also
 * provides hash, encryption and zip helpers. GenerateManifestFileContent first maps each memory
 * image to one or more manifest objects through CreateObjectForImage. It then appends objects for
 * the provisioning package, voice announcement, language pack, TTS, welcome bitmap, license and
 * WoC configuration file sets, and finally lets an optional filter drop entries. Each manifest
 * object pairs local source paths with a device object ID, object path, object type and
 * compression method. Some helpers first write file content from the PBA into the shared temp
 * folder so that the manifest can point at a local file. ZipFileUtility builds archives with
 * System.IO.Compression or SharpZipLib, returns the SHA-256 of each archive it builds, and unpacks
 * archives to disk or into memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Pritatro.Common.Communication;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CompressionWrapper;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.LogUtility;
using System.Security.Cryptography;

namespace Pritatro.Common.Communication.SequenceManager.PbaFileProcessing
{
    /// <summary>
    /// Builder with no state of its own, reached only through Instance; all manifest work runs on
    /// the PbaObject and ManifestFile passed in.
    /// </summary>
    public class WiFiFileProcessor
    {
        /// <summary>
        /// Created once when the type is initialized; the private constructor keeps other code from
        /// making a second instance.
        /// </summary>
        private static readonly WiFiFileProcessor _self = new WiFiFileProcessor();

        private WiFiFileProcessor()
        {
        }

        public static WiFiFileProcessor Instance
        {
            get { return _self; }
        }

        /// <summary>
        /// Filter used by GenerateManifestFileContent: returning true removes that manifest object
        /// from the result, so a filter that returns false for everything keeps every object.
        /// </summary>
        public delegate bool WifiFileFilter(PbaObject pba, ManifestObject obj);

        /// <summary>
        /// Builds the manifest in a fixed order. Memory images go first, so that
        /// CreateObjectForWelcomeBitmap can see whether a FILESYSTEM_CA image already supplied an
        /// MMI object. With a null filter, every object created here is returned.
        /// </summary>
        public ManifestFile GenerateManifestFileContent(PbaObject pba, WifiFileFilter filter)
        {
            var header = new ManifestFileHeader{  };
            var mfile = new ManifestFile(header);

            foreach (var image in pba.UpdateData.MemoryImages)
            {
                // One image can yield several objects: a SYSTEM image gives two and a
                // FILESYSTEM_CA image gives eleven. An image type with no case in
                // CreateObjectForImage throws, which aborts the whole manifest.
                var objList = CreateObjectForImage(image as PcrFileSystemMemoryImage);
                objList.ForEach(s => mfile.AddManifestObject(s));
            }

            CreateObjectForOBPackage(pba, mfile);

            CreateObjectForVA(pba, mfile);

            CreateObjectForLP(pba, mfile);

            CreateObjectForTTS(pba, mfile);

            // Must stay after the image loop, because it adds a welcome bitmap only when no MMI
            // object is present yet.
            CreateObjectForWelcomeBitmap(pba, mfile);

            CreateObjectForLicenseFile(pba, mfile);

            CreateObjectForWoCConfigFile(pba, mfile);

            if (filter!=null)
            {
                // Matches are collected first and removed in a second pass, so nothing is removed
                // while MOList is being walked by ForEach.
                var RemoveList = new List<ManifestObject>();
                mfile.MOList.ForEach(a =>
                    {
                        if (filter(pba, a))
                        {
                            RemoveList.Add(a);
                        }
                    });
                RemoveList.ForEach(a => mfile.RemoveManifestObject(a));
            }

            return mfile;
        }

        /// <summary>
        /// Adds the welcome bitmap as a WB object only when no MMI object exists. It reuses the MMI
        /// object ID 0x340006 and the mmi data folder, and this method never adds it beside an MMI
        /// object. Only the first file of the WelcomeBitmap set is used, after its bytes are
        /// written to the temp folder.
        /// </summary>
        private void CreateObjectForWelcomeBitmap(PbaObject pba, ManifestFile manifestFile)
        {
            if (manifestFile.MOList.Find(s=>s.FileType == FileType.MMI) == null)
            {
                //check mmi is exist in pba.
                var fileset = pba.GetFileSetBySet("WelcomeBitmap");

                if (fileset != null
                    && fileset.FileItemsList.Count() > 0)
                {
                    var tempFolder = SharedUtility.GetTempFolder();
                    var fileName = Path.GetFileName(fileset.FileItemsList[0].FilePath);
                    var fullName = Path.Combine(tempFolder, fileName);
                    // WriteAllBytes replaces any file of the same name already in the temp folder,
                    // so the local path holds this PBA's content.
                    File.WriteAllBytes(fullName, fileset.FileItemsList[0].FileContent);

                    var obj = new ManifestObject
                    {
                        LocalPaths = new List<string> { fullName },
                        FileType = FileType.WB,
                        ObjectID = 0x340006,
                        ObjectType = FileObjectType.FileSystem,
                        ObjectPath = "/opt/pcr/rel/data/mmi",
                        CompressionMethod = CompressionMethod.ZIP
                    };
                    manifestFile.AddManifestObject(obj);
                }
            }
        }

        /// <summary>
        /// Adds one TTS object whose local paths are the pack file paths of all TTS language packs;
        /// this method adds no remote names. A pack list that exists but is empty still yields a
        /// TTS object with no local paths.
        /// </summary>
        private void CreateObjectForTTS(PbaObject pba, ManifestFile manifestFile)
        {
            if (pba.TTSLanguagePackData != null && pba.TTSLanguagePackData.LanguagePacks != null)
           {
               var obj = new ManifestObject
               {
                   LocalPaths = new List<string>(),
                   FileType = FileType.TTS,
                   ObjectID = 0x340005,
                   ObjectType = FileObjectType.FileSystem,
                   ObjectPath = "/opt/pcr/rel/data/tts/",
                   CompressionMethod = CompressionMethod.ZIP
               };
               manifestFile.AddManifestObject(obj);
               // Paths are appended in the order of LanguagePacks.
               pba.TTSLanguagePackData.LanguagePacks.ForEach(s => obj.LocalPaths.Add((s as TTSLanguagePackInfo).PackFilePath));
           }
           
        }

        /// <summary>
        /// Adds one LP object for all language packs. Local paths and remote names are filled in
        /// the same pack order, so the n-th local file pairs with the n-th remote name. An empty
        /// pack list still adds an LP object with no paths.
        /// </summary>
        private void CreateObjectForLP(PbaObject pba, ManifestFile manifestFile)
        {
            // LanguagePackData
            if (pba.LanguagePackData != null && pba.LanguagePackData.LanguagePacks != null)
            {
                var obj = new ManifestObject
                {
                    LocalPaths = new List<string>(),
                    FileType = FileType.LP,
                    ObjectID = 0x340003,
                    ObjectType = FileObjectType.FileSystem,
                    ObjectPath = "/opt/pcr/rel/data/lp/",
                    CompressionMethod = CompressionMethod.ZIP
                };
                manifestFile.AddManifestObject(obj);
                pba.LanguagePackData.LanguagePacks.ForEach(s => obj.LocalPaths.Add((s as PcrLanguagePackInfo).PackFilePath));
                // Remote names come from the pack ID; for PackID 12 the device name is
                // languagepack_12.pack.
                pba.LanguagePackData.LanguagePacks.ForEach(s => obj.RemotePaths.Add("languagepack_" + (s as PcrLanguagePackInfo).PackID + ".pack"));
            }
        }

        /// <summary>
        /// Voice announcement files are read from their URI and named on the device by the
        /// file-name part of FilePath, so a FilePath of a\b\hello.wav becomes hello.wav. A set with
        /// an empty item list still adds a VA object, unlike the OB set, which needs at least one
        /// item.
        /// </summary>
        private void CreateObjectForVA(PbaObject pba, ManifestFile manifestFile)
        {
            //Voice Announcement
            var VA = pba.GetFileSetBySet("VoiceAnnouncement");
            if (VA != null && VA.FileItemsList != null)
            {
                var obj = new ManifestObject
                {
                    LocalPaths = new List<string>(),
                    FileType = FileType.VA,
                    ObjectID = 0x340002,
                    ObjectType = FileObjectType.FileSystem,
                    ObjectPath = "/opt/pcr/rel/data/va/",
                    CompressionMethod = CompressionMethod.ZIP
                };
                manifestFile.AddManifestObject(obj);
                VA.FileItemsList.ForEach(s => obj.LocalPaths.Add(s.URI));
                VA.FileItemsList.ForEach(s => obj.RemotePaths.Add(Path.GetFileName(s.FilePath)));
            }
        }

        /// <summary>
        /// Adds the PBBProvisioningPackage set as one OB object only when the set has at least one
        /// item. As with voice announcement, local URIs and remote file names are filled in
        /// matching order.
        /// </summary>
        private void CreateObjectForOBPackage(PbaObject pba, ManifestFile manifestFile)
        {
            // OB package.
            var OB = pba.GetFileSetBySet("PBBProvisioningPackage");
            if (OB != null && OB.FileItemsList != null && OB.FileItemsList.Count() > 0)
            {
                var obj = new ManifestObject
                {
                    LocalPaths = new List<string>(),
                    FileType = FileType.OB,
                    ObjectID = 0x340008,
                    ObjectType = FileObjectType.FileSystem,
                    ObjectPath = "/opt/pcr/rel/data/ob/",
                    CompressionMethod = CompressionMethod.ZIP
                };
                
                manifestFile.AddManifestObject(obj);

                OB.FileItemsList.ForEach(s => obj.LocalPaths.Add(s.URI));
                OB.FileItemsList.ForEach(s => obj.RemotePaths.Add(Path.GetFileName(s.FilePath)));

            }
        }

        /// <summary>
        /// Uses only the first item of the license file set. Its bytes are written to the temp
        /// folder under the item's file name, and that same name becomes the single remote path.
        /// </summary>
        private void CreateObjectForLicenseFile(PbaObject pba, ManifestFile manifestFile)
        {
            //license file
            var licFileSet = pba.GetFileSetBySet(LicenseFileObject.FILESETNAME);
            // The null-conditional and ?? 0 turn a missing item list into a count of zero, so such
            // a set is skipped instead of throwing.
            if (licFileSet != null && (licFileSet.FileItemsList?.Count() ?? 0) > 0)
            {
                var item = licFileSet.FileItemsList.FirstOrDefault();

                var tempFolder = SharedUtility.GetTempFolder();
                var fileName = Path.GetFileName(item.FilePath);
                var fullName = Path.Combine(tempFolder, fileName);
                File.WriteAllBytes(fullName, item.FileContent);

                var obj = new ManifestObject
                {
                    LocalPaths = new List<string> { fullName },
                    FileType = FileType.CLL_LIC_FILE,
                    ObjectID = 0x34000E,
                    ObjectType = FileObjectType.FileSystem,
                    ObjectPath = "/opt/pcr/rel/data/lic/",
                    CompressionMethod = CompressionMethod.ZIP
                };
                manifestFile.AddManifestObject(obj);

                obj.RemotePaths.Add(fileName);
            }
        }

        /// <summary>
        /// Adds a WoC configuration object only when the WoC config file set exists and has items.
        /// fileType starts as the app codeplug set name and switches to the WoC set name only in
        /// that case; no other value of fileType is acted on here.
        /// </summary>
        private void CreateObjectForWoCConfigFile(PbaObject pba, ManifestFile manifestFile)
        {
            var fileType = AppCPFileObject.FILESETNAME;

            // WoCConfigFile
            if (pba.GetFileSetBySet(WoCConfigFileObject.FILESETNAME)?.FileItemsList?.Count() > 0)
            {
                fileType = WoCConfigFileObject.FILESETNAME;
            }
            
            if (fileType == WoCConfigFileObject.FILESETNAME)
            {
                var woccfgFileSet = pba.GetFileSetBySet(WoCConfigFileObject.FILESETNAME);
                // The set is looked up and checked a second time, and the object is built from
                // this second lookup.
                if (woccfgFileSet != null && (woccfgFileSet.FileItemsList?.Count() ?? 0) > 0)
                {
                    var item = woccfgFileSet.FileItemsList.FirstOrDefault();

                    // Unlike the license file, the local path here is the item's URI, so nothing
                    // is written to the temp folder; the device name is the file-name part of
                    // FilePath.
                    var obj = new ManifestObject
                    {
                        LocalPaths = new List<string> { item.URI },
                        FileType = FileType.WOC_CONFIG_FILE,
                        ObjectID = 0x34000F,
                        ObjectType = FileObjectType.FileSystem,
                        ObjectPath = "/opt/pcr/rel/data/upgrade/kodiak/",
                        CompressionMethod = CompressionMethod.ZIP,
                        RemotePaths = new List<string> { Path.GetFileName(item.FilePath) }
                    };
                    manifestFile.AddManifestObject(obj);
                }
            }
        }

        /// <summary>
        /// Maps one memory image to its manifest objects according to the image file type. Every
        /// object points at the image's FilePath and carries its OptionFlag. obj is the base
        /// object: every branch fills it in, and it is added last, after any extra objects the
        /// branch created. Raw and FTL object paths are the object ID written as eight hex digits
        /// plus .dat, so 0x210001 gives 00210001.dat.
        /// </summary>
        internal static List<ManifestObject> CreateObjectForImage(PcrFileSystemMemoryImage pcrImage)
        {
            List<ManifestObject> objList = new List<ManifestObject>();
            ManifestObject obj = new ManifestObject
                {
                    LocalPaths = new List<string>() {pcrImage.FilePath},
                    CompressionMethod = CompressionMethod.ZIP,
                    OptionFlag = pcrImage.OptionFlag,
                };
            // A SYSTEM image is sent twice from the same file: first as raw NAND object 0x110001,
            // which is marked AllowEmpty, and then as obj, raw NAND object 0x100001.
            if (pcrImage.FileType == RadioImage.UpdateFileType.SYSTEM)
            {
                var systemImage = new ManifestObject
                {
                    LocalPaths = new List<string>() { pcrImage.FilePath },
                    FileType = FileType.FW,
                    CompressionMethod = CompressionMethod.ZIP,
                    OptionFlag = pcrImage.OptionFlag
                };
                systemImage.ObjectType = FileObjectType.FileSystem;
                systemImage.ObjectID = 0x110001;
                systemImage.ObjectPath = "00110001.dat";
                systemImage.ObjectType = FileObjectType.RawNAND;
                systemImage.AllowEmpty = true;
                objList.Add(systemImage);

                obj.FileType = FileType.FW;
                obj.ObjectID = 0x100001;
                obj.ObjectPath = "00100001.dat";
                obj.ObjectType = FileObjectType.RawNAND;                
            }
            else if (pcrImage.FileType == RadioImage.UpdateFileType.FILESYSTEM_CA)
            {
                var wc = new ManifestObject
                {
                    LocalPaths = new List<string>() {pcrImage.FilePath},
                    FileType = FileType.WC,
                    OptionFlag = pcrImage.OptionFlag,
                };
                wc.ObjectType = FileObjectType.FileSystem;
                wc.ObjectID = 0x340004;
                wc.ObjectPath = "/opt/pcr/rel/data/wc/";
                wc.CompressionMethod = CompressionMethod.ZIP;
                wc.AllowEmpty = true;
                objList.Add(wc);

                // This MMI object is what CreateObjectForWelcomeBitmap looks for; its presence
                // stops a separate welcome bitmap object from being added.
                var mmi = new ManifestObject
                {
                    LocalPaths = new List<string>() {pcrImage.FilePath},
                    FileType = FileType.MMI,
                    OptionFlag = pcrImage.OptionFlag,
                };
                mmi.ObjectType = FileObjectType.FileSystem;
                mmi.ObjectID = 0x340006;
                mmi.ObjectPath = "/opt/pcr/rel/data/mmi/";
                mmi.CompressionMethod = CompressionMethod.ZIP;
                mmi.AllowEmpty = true;
                objList.Add(mmi);


                // cfg, crt, back, lib and woccfg all target the kodiak upgrade folder and differ
                // only in FileType and ObjectID: 0x34000b, 0x34000c, 0x34000d, 0x34000e and
                // 0x340013.
                var cfg = new ManifestObject
                {
                    LocalPaths = new List<string>() { pcrImage.FilePath },
                    FileType = FileType.KODIAK_CONFIG,
                    OptionFlag = pcrImage.OptionFlag,
                };
                cfg.ObjectType = FileObjectType.FileSystem;
                cfg.ObjectID = 0x34000b;
                cfg.ObjectPath = "/opt/pcr/rel/data/upgrade/kodiak/";
                cfg.CompressionMethod = CompressionMethod.ZIP;
                cfg.AllowEmpty = true;
                objList.Add(cfg);

                var crt = new ManifestObject
                {
                    LocalPaths = new List<string>() { pcrImage.FilePath },
                    FileType = FileType.KODIAK_CERT,
                    OptionFlag = pcrImage.OptionFlag,
                };
                crt.ObjectType = FileObjectType.FileSystem;
                crt.ObjectID = 0x34000c;
                crt.ObjectPath = "/opt/pcr/rel/data/upgrade/kodiak/";
                crt.CompressionMethod = CompressionMethod.ZIP;
                crt.AllowEmpty = true;
                objList.Add(crt);

                var back = new ManifestObject
                {
                    LocalPaths = new List<string>() { pcrImage.FilePath },
                    FileType = FileType.KODIAK_BACKUP,
                    OptionFlag = pcrImage.OptionFlag,
                };
                back.ObjectType = FileObjectType.FileSystem;
                back.ObjectID = 0x34000d;
                back.ObjectPath = "/opt/pcr/rel/data/upgrade/kodiak/";
                back.CompressionMethod = CompressionMethod.ZIP;
                back.AllowEmpty = true;
                objList.Add(back);

                var lib = new ManifestObject
                {
                    LocalPaths = new List<string>() { pcrImage.FilePath },
                    FileType = FileType.KODIAK_LIB,
                    OptionFlag = pcrImage.OptionFlag,
                };
                lib.ObjectType = FileObjectType.FileSystem;
                lib.ObjectID = 0x34000e;
                lib.ObjectPath = "/opt/pcr/rel/data/upgrade/kodiak/";
                lib.CompressionMethod = CompressionMethod.ZIP;
                lib.AllowEmpty = true;
                objList.Add(lib);

                var addDb = new ManifestObject
                {
                    LocalPaths = new List<string>() { pcrImage.FilePath },
                    FileType = FileType.ACCY_ADD,
                    OptionFlag = pcrImage.OptionFlag,
                };
                addDb.ObjectType = FileObjectType.FileSystem;
                addDb.ObjectID = 0x34000f;
                addDb.ObjectPath = "/opt/pcr/rel/data/add_db/";
                addDb.CompressionMethod = CompressionMethod.ZIP;
                addDb.AllowEmpty = true;
                objList.Add(addDb);

                var fluride = new ManifestObject
                {
                    LocalPaths = new List<string>() { pcrImage.FilePath },
                    FileType = FileType.BT_FLUORIDE,
                    OptionFlag = pcrImage.OptionFlag,
                };
                fluride.ObjectType = FileObjectType.FileSystem;
                fluride.ObjectID = 0x340010;
                fluride.ObjectPath = "/opt/pcr/rel/data/fluoride/";
                fluride.CompressionMethod = CompressionMethod.ZIP;
                fluride.AllowEmpty = true;
                objList.Add(fluride);

                var systemVA = new ManifestObject
                {
                    LocalPaths = new List<string>() { pcrImage.FilePath },
                    FileType = FileType.SYSTEM_VA,
                    OptionFlag = pcrImage.OptionFlag,
                };
                systemVA.ObjectType = FileObjectType.FileSystem;
                systemVA.ObjectID = 0x340011;
                systemVA.ObjectPath = "/opt/pcr/rel/data/system_va/";
                systemVA.CompressionMethod = CompressionMethod.ZIP;
                systemVA.AllowEmpty = true;
                objList.Add(systemVA);

				//Add WoC configure file to the upgrade
                var woccfg = new ManifestObject
                {
                    LocalPaths = new List<string>() { pcrImage.FilePath },                    
                    FileType = FileType.WOC_CONFIG_FILES_UPGRADE,
                    OptionFlag = pcrImage.OptionFlag,
                };
                woccfg.ObjectType = FileObjectType.FileSystem;
                woccfg.ObjectID = 0x340013;
                woccfg.ObjectPath = "/opt/pcr/rel/data/upgrade/kodiak/";
                woccfg.CompressionMethod = CompressionMethod.ZIP;
                woccfg.AllowEmpty = true;
                objList.Add(woccfg);


                // obj becomes the CH upgrade object 0x340009 and is appended after the ten objects
                // above.
                obj.ObjectType = FileObjectType.FileSystem;
                obj.ObjectID = 0x340009;
                obj.ObjectPath = "/opt/pcr/rel/data/CH_upgrade/";
                obj.CompressionMethod = CompressionMethod.ZIP;
                obj.FileType = FileType.CH;
                obj.AllowEmpty = true;
            }
            else
            {
                // Every other type starts as an FTL firmware object. The codeplug, tuning and
                // marker cases switch it to a file-system object, while the plain firmware cases
                // set only ID and path and keep ZIP compression from the initializer.
                obj.ObjectType = FileObjectType.FTL;
                obj.FileType = FileType.FW;
                switch (pcrImage.FileType)
                {
                    case RadioImage.UpdateFileType.APPCODEPLUGIN:
                        obj.ObjectType = FileObjectType.FileSystem;
                        obj.FileType = FileType.CP;
                        obj.CompressionMethod = CompressionMethod.ZIP;
                        obj.ObjectID = 0x330002;
                        obj.ObjectPath = "/opt/pcr/rel/data/codeplug/app_codeplug/";
                        break;

                    case RadioImage.UpdateFileType.APPSECURITY:
                        obj.ObjectType = FileObjectType.FileSystem;
                        obj.FileType = FileType.CP;
                        obj.CompressionMethod = CompressionMethod.ZIP;
                        obj.ObjectID = 0x330005;
                        obj.ObjectPath = "/opt/pcr/rel/data/codeplug/app_security/";
                        break;

                    case RadioImage.UpdateFileType.RTTAPPTUNING:
                        obj.ObjectType = FileObjectType.FileSystem;
                        obj.FileType = FileType.CP;
                        obj.CompressionMethod = CompressionMethod.ZIP;
                        obj.ObjectID = 0x320001;
                        obj.ObjectPath = "/opt/pcr/rel/data/tuning/app_tuning/";
                        break;

                    case RadioImage.UpdateFileType.APPFEATURES:
                        obj.ObjectType = FileObjectType.FileSystem;
                        obj.FileType = FileType.CP;
                        obj.CompressionMethod = CompressionMethod.ZIP;
                        obj.ObjectID = 0x330004;
                        obj.ObjectPath = "/opt/pcr/rel/data/codeplug/app_features/";
                        break;

                    case RadioImage.UpdateFileType.INDUS_APP:
                        // INDUS_APP yields two FTL objects from one file: 0x280001, marked
                        // AllowEmpty, is added first, and obj follows as 0x270001.
                        var indusApp = new ManifestObject
                            {
                                LocalPaths = new List<string>() { pcrImage.FilePath },
                                ObjectType = FileObjectType.FTL,
                                FileType = FileType.FW,
                                OptionFlag = pcrImage.OptionFlag,
                            };
                        indusApp.ObjectID = 0x280001;
                        indusApp.ObjectPath = "00280001.dat";
                        indusApp.CompressionMethod = CompressionMethod.ZIP;
                        indusApp.AllowEmpty = true;
                        objList.Add(indusApp);

                        obj.ObjectID = 0x270001;
                        obj.ObjectPath = "00270001.dat";
                        break;

                    case RadioImage.UpdateFileType.DSP:
                        obj.ObjectID = 0x210001;
                        obj.ObjectPath = "00210001.dat";
                        break;

                    case RadioImage.UpdateFileType.SEC:
                        obj.ObjectID = 0x220001;
                        obj.ObjectPath = "00220001.dat";
                        break;

                    case RadioImage.UpdateFileType.FM_DSP:
                        obj.ObjectID = 0x250001;
                        obj.ObjectPath = "00250001.dat";
                        break;

                    case RadioImage.UpdateFileType.VCTCXODSP:
                        obj.ObjectID = 0x260001;
                        obj.ObjectPath = "00260001.dat";
                        break;

                    case RadioImage.UpdateFileType.ANALOG_FPGA:
                        obj.ObjectID = 0x240001;
                        obj.ObjectPath = "00240001.dat";
                        break;

                    case RadioImage.UpdateFileType.WIFI_FPGA:
                        obj.ObjectID = 0x310001;
                        obj.ObjectPath = "00310001.dat";
                        break;

                    case RadioImage.UpdateFileType.PPP_FW:
                        obj.ObjectID = 0x300001;
                        obj.ObjectPath = "00300001.dat";
                        break;

                    // PSMARKER and IDENTITY_DIGEST both map to the same PSMARKER object 0x34000a
                    // in the upgrade folder.
                    case RadioImage.UpdateFileType.PSMARKER:
                    case RadioImage.UpdateFileType.IDENTITY_DIGEST:
                        obj.ObjectType = FileObjectType.FileSystem;
                        obj.FileType = FileType.PSMARKER;
                        obj.ObjectID = 0x34000a;
                        obj.ObjectPath = "/opt/pcr/rel/data/upgrade/";
                        break;

                    case RadioImage.UpdateFileType.DEFAULT_APP_CODEPLUGIN:
                        obj.ObjectType = FileObjectType.FileSystem;
                        obj.FileType = FileType.CP;
                        obj.CompressionMethod = CompressionMethod.ZIP;
                        obj.ObjectID = 0x330007;
                        obj.ObjectPath = "/opt/pcr/rel/data/codeplug/default_app_codeplug/";
                        break;
                    case RadioImage.UpdateFileType.DEFAULT_APP_CP_AND_SECURE_CP:
                        obj.ObjectType = FileObjectType.FileSystem;
                        obj.FileType = FileType.CP;
                        obj.CompressionMethod = CompressionMethod.ZIP;
                        obj.ObjectID = 0x330008;
                        obj.ObjectPath = "/opt/pcr/rel/data/codeplug/default_app_features/";
                        break;

                    // Any file type not listed here throws, so a new image type needs a case here
                    // before a PBA containing it can be turned into a manifest.
                    default:
                        throw new CommonCommunicationError.CommonCommunicationException();
                }
            }

            if (obj != null)
            {
                objList.Add(obj);
            }
            return objList;
        }
    }

    /// <summary>
    /// Holds getHashSha256, the digest that every archive-building method in ZipFileUtility
    /// returns, and an RSA encryption helper.
    /// </summary>
    internal static class WiFiUtility
    {
        /// <summary>
        /// Returns the 32-byte SHA-256 digest of the whole array; the hash object is disposed after
        /// each call.
        /// </summary>
        public static byte[] getHashSha256(byte[] bytes) 
        {
            using (var hash = new SHA256Managed())
            {
                return hash.ComputeHash(bytes);
            }
        }

        /// <summary>
        /// Reads the key file from MetaData\PCR\resource beside the running assembly on every call,
        /// then encrypts the bytes with RSA. Passing false to Encrypt selects PKCS#1 v1.5 padding
        /// rather than OAEP. Input longer than that padding allows for the key size makes Encrypt
        /// throw.
        /// </summary>
        public static byte[] Encrypt(byte[] plainBytes)
        {
            var keyfile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\MetaData\\PCR\\resource\\msi_pcr.pem";

            byte[] buffer;
            using (var rsa = new RSACryptoServiceProvider())
            {
                var mod = rsa.ExportParameters(false);
                mod.Modulus =
                    Convert.FromBase64String( File.ReadAllText(keyfile)
                    .Replace("-----BEGIN PUBLIC KEY-----","")
                    .Replace("-----END PUBLIC KEY-----", ""));

                rsa.ImportParameters(mod);

                buffer = rsa.Encrypt(plainBytes, false);
            }
            return buffer;
        }
    }

    /// <summary>
    /// Archive helpers: the building methods return the SHA-256 of the finished archive file, and
    /// the extraction methods unpack either to a folder or into memory.
    /// </summary>
    public static class ZipFileUtility
    {
        #region Zip and Unzip

        /// <summary>
        /// Builds a flat archive with System.IO.Compression, storing each file under its file name
        /// only, so files from different folders end up side by side at the archive root.
        /// </summary>
        public static byte[] CreateZipFile(string fileName, IEnumerable<string> files)
        {
            TraceLogger.Instance.WriteVerbose("Create zip file on " + fileName);
            // Opening in Create mode fails on an existing file, so a leftover archive is logged as
            // an error and deleted first.
            if (File.Exists(fileName))
            {
                TraceLogger.Instance.WriteError("Attention zip file exist!!! " + fileName);
                File.Delete(fileName);
            }

            using (System.IO.Compression.ZipArchive zfile =
                System.IO.Compression.ZipFile.Open(fileName, System.IO.Compression.ZipArchiveMode.Create))
            {
                foreach (var f in files)
                {
                    zfile.CreateEntryFromFile(f, Path.GetFileName(f), System.IO.Compression.CompressionLevel.Optimal);
                }
            }

            // The hash is taken only after the using block disposes the archive, because the
            // archive's central directory is written on dispose; hashing inside the block would
            // cover an incomplete file.
            return WiFiUtility.getHashSha256(File.ReadAllBytes(fileName));
        }

        /// <summary>
        /// Builds the archive with SharpZipLib and places every file under folder. For folder data
        /// and file C:\in\a.bin, the entry name passed is data\a.bin. folder only supplies the
        /// entry prefix, and each file is read from its own path.
        /// </summary>
        public static byte[] CreateZipFile(string fileName, IEnumerable<string> files, string folder)
        {
            TraceLogger.Instance.WriteVerbose("Create zip file on " + fileName + " in folder " + folder);
            if (File.Exists(fileName))
            {
                TraceLogger.Instance.WriteError("Attention zip file exist!!! " + fileName);
                File.Delete(fileName);
            }

            using (var fastZip = ICSharpCode.SharpZipLib.Zip.ZipFile.Create(fileName))
            {                
                fastZip.BeginUpdate();
                // Adds a directory entry for folder before the files are placed under it.
                fastZip.AddDirectory(folder);
						foreach (string varPath in files)
						{
							fastZip.Add(varPath, Path.Combine(folder, Path.GetFileName(varPath)));
						}
                // Changes queued since BeginUpdate are written to the archive here, before
                // disposal and before the hash below reads the file.
                fastZip.CommitUpdate();
            }

            return WiFiUtility.getHashSha256(File.ReadAllBytes(fileName));
        }




        /// <summary>
        /// Archives a whole directory tree with entry names relative to folder, then returns the
        /// SHA-256 of the archive. Unlike the CreateZipFile overloads, it does not log or delete an
        /// existing file first.
        /// </summary>
        public static byte[] CreateZipFolder(string fileName, string folder)
        {
            TraceLogger.Instance.WriteVerbose("Create zip folder on " + fileName);

            using (var fastZip = ICSharpCode.SharpZipLib.Zip.ZipFile.Create(fileName))
            {                
                fastZip.BeginUpdate();

                addFolderToZip(fastZip, folder, folder);
                fastZip.CommitUpdate();
            }

            return WiFiUtility.getHashSha256(File.ReadAllBytes(fileName));
        }

        /// <summary>
        /// Extracts every entry under unzipFolder; ExtractToDirectory throws if a file it would
        /// write already exists.
        /// </summary>
        public static void Unzip(string zipFile, string unzipFolder)
        {
            using (var zi = System.IO.Compression.ZipFile.Open(zipFile, System.IO.Compression.ZipArchiveMode.Read))
            {
                zi.ExtractToDirectory(unzipFolder);
            }
        }

        /// <summary>
        /// Recursively add folder to zip f.
        /// </summary>
        private static void addFolderToZip(ICSharpCode.SharpZipLib.Zip.ZipFile f, string root, String folder)
        {            
            // Entry names are the paths with root cut off by length, so folder must start with
            // root. For root C:\pkg, folder C:\pkg\sub gives the directory entry \sub, and the
            // file C:\pkg\sub\a.txt gives the entry \sub\a.txt. The root itself gives an empty
            // name and gets no directory entry.
            String baseFolder = folder.Substring(root.Length);
            if(baseFolder.Length>0)
                f.AddDirectory(baseFolder);

            foreach (var fileName in Directory.GetFiles(folder))
            {
                baseFolder = fileName.Substring(root.Length);
                    f.Add(fileName, baseFolder);
            }
            
            // Recursion goes depth first, and a folder's files are added before its subfolders.
            foreach (var subFolderName in Directory.GetDirectories(folder))
            {
                addFolderToZip(f, root, subFolderName);
            }
        }

        /// <summary>
        /// Extracts the from zip.
        /// </summary>
        /// <param name="zipfileName">Name of the zipfile.</param>
        /// <param name="folder">The folder.</param>
        public static IEnumerable<string> ExtractFilesFromZip(string zipfileName, string folder)
        {
            TraceLogger.Instance.WriteVerbose("Extract Files From Zip " + zipfileName + " to " + folder);
            if (!Directory.Exists(folder))
            {
                // The target folder is created when it is missing, along with any missing parent
                // folders.
                Directory.CreateDirectory(folder);
            }

            // Names are listed in a first pass over the archive, and then ExtractToDirectory opens
            // the archive again to write the files. It throws if any target file already exists,
            // which happens only after the list has been built.
            List<String> files = new List<String>();
            using (System.IO.Compression.ZipArchive zfile = System.IO.Compression.ZipFile.OpenRead(zipfileName))
            {
                foreach (System.IO.Compression.ZipArchiveEntry zipEntry in zfile.Entries)
                {
                    // Each path joins folder with the entry's Name, so entry a.bin and folder
                    // C:\out give C:\out\a.bin.
                    var name = Path.Combine(folder, zipEntry.Name);
                    files.Add(name);
                }
            }

            System.IO.Compression.ZipFile.ExtractToDirectory(zipfileName, folder);
            return files;
        }

        /// <summary>
        /// Reads every entry of an archive stream into memory as FileItem objects, with FileSize
        /// set to the entry's uncompressed length. The ZipArchive is created without leaveOpen, so
        /// disposing it also disposes the caller's stream.
        /// </summary>
        public static IEnumerable<FileItem> ExtractStreamFromZip(System.IO.Stream zipfile)
        {
            List<FileItem> files = new List<FileItem>();
            using (System.IO.Compression.ZipArchive zfile = new System.IO.Compression.ZipArchive(zipfile))
            {
                foreach (System.IO.Compression.ZipArchiveEntry zipEntry in zfile.Entries)
                {
                    FileItem item = new FileItem();
                    item.Name = zipEntry.Name;
                    item.FileSize = zipEntry.Length;

                    using (var stream = zipEntry.Open())
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            // Each entry is fully decompressed into memory, so memory use grows
                            // with the total uncompressed size of the archive.
                            stream.CopyTo(ms);
                            item.FileContent = ms.ToArray();
                            ms.Close();
                        }
                        stream.Close();
                    }
                    files.Add(item);
                }
            }
            return files;
        }
        #endregion

    }
}
