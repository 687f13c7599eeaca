/*
 * Loads and caches product family metadata for a UUID from an XML resource embedded in the
 * assembly, then answers questions about device types and whether a device info field is
 * supported. GetPcrProductFamily is the entry point: under a lock it builds one instance per UUID
 * string and reuses it on later calls. The private constructor finds the ProductFamily element
 * whose UuidList contains the UUID and fills the partition lists, file lists, info dependencies
 * and model regexes. GetDeviceType and IsInfoSupported then read only that parsed state. Any
 * failure while loading is raised as PcrProductFamilyNotFound.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.Pba;
using GeneralError;
using CommonCommunicationError;

namespace Pritatro.Common.Communication.SequenceManager
{
    public class PcrProductFamily
    {
        /// <summary>
        /// Keyed by the exact UUID string with the default case-sensitive comparer, so the same
        /// UUID in different letter case builds a separate instance.
        /// </summary>
        private static readonly Dictionary<string, PcrProductFamily> PcrProductFamilies
            = new Dictionary<string, PcrProductFamily>();

        /// <summary>
        /// Construction runs inside this lock, so concurrent callers for one UUID get a single
        /// instance, but a slow XML load blocks every other lookup meanwhile.
        /// </summary>
        private static readonly object SyncRoot = new object();

        public static PcrProductFamily GetPcrProductFamily(string uuid)
        {
            // Null, empty and whitespace-only UUIDs are rejected before the cache is touched.
            if (string.IsNullOrWhiteSpace(uuid))
            {
                throw new GeneralException(GeneralErrorCode.ArgumentOutOfRange);
            }

            lock (SyncRoot)
            {
                // If the constructor throws, nothing is added, so a later call with the same UUID
                // retries the load.
                if (!PcrProductFamilies.ContainsKey(uuid))
                {
                    PcrProductFamily pcrProductFamily = new PcrProductFamily(uuid);
                    PcrProductFamilies.Add(uuid, pcrProductFamily);
                    return pcrProductFamily;
                }

                return PcrProductFamilies[uuid];
            }
        }

        // Reads Device Type from the model number
        public DeviceType GetDeviceType(string modelNumber)
        {
            DeviceType deviceType = DeviceType.Unknown;
            // Models are tested in XML order and the first match wins, so a broad pattern listed
            // earlier hides later, narrower ones.
            foreach (ModelType model in Models)
            {
                if (model.Regex.IsMatch(modelNumber))
                {
                    deviceType = model.DeviceType;
                    break;
                }
            }
            // The result is compared with the enum's zero value, so a model mapped to a zero type
            // is reported as ModelNumberInvalid rather than returned.
            if (deviceType == 0)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.ModelNumberInvalid);
            }

            return deviceType;
        }

        // Finds device dependency and matches with the current device dependency
        // returns true if a match
        public bool IsInfoSupported(DeviceInfoField infoField, DeviceType deviceType, String codeplugVersion)
        {
            // A field with no Info element in the XML counts as supported for every device type
            // and codeplug version.
            if (!DeviceInfoDependencies.ContainsKey(infoField))
            {
                // if the device info dependency is not in the xml file, then the info shall be supported
                return true;
            }

            // The caller's values are wrapped in the same shape as the XML entry so Match can
            // compare the two; how versions and type flags compare is decided inside
            // DeviceInfoDependency.
            DeviceInfoDependency currentDeviceDependency = new DeviceInfoDependency(codeplugVersion, deviceType);
            DeviceInfoDependency infoDependency = DeviceInfoDependencies[infoField];

            return currentDeviceDependency.Match(infoDependency);
        }

        public  bool IsBahamaModel(string uuid)
        {
            // Uses an ordinal, case-insensitive comparison on the argument, not on this instance's
            // UUID property.
            return string.Equals(uuid, PcrConstants.BahamaUUID, StringComparison.OrdinalIgnoreCase);
        }

        private PcrProductFamily(string uuid)
        {
            try
            {
                // A missing or renamed resource makes the load fail, which the catch turns into
                // PcrProductFamilyNotFound.
                using (Stream resourceStream =
                    Assembly.GetExecutingAssembly()
                        .GetManifestResourceStream(
                            "Pritatro.Common.Communication.SequenceManager.PcrProductFamilyMetadata.xml"))
                {
                    XmlDocument definitionDocument = new XmlDocument();
                    definitionDocument.Load(resourceStream);
                    // The UUID is placed into the XPath literal as given and compared by exact
                    // text, so it must match a Uuid element character for character.
                    string xpath = string.Format(CultureInfo.InvariantCulture, "./ProductFamily[UuidList/Uuid = '{0}']", uuid);
                    // When no element matches, productFamily is null and the next line throws,
                    // which surfaces as PcrProductFamilyNotFound.
                    XmlNode productFamily = definitionDocument.DocumentElement.SelectSingleNode(xpath);
                    // The name attribute must spell a ProductFamily member exactly; this
                    // Enum.Parse overload is case-sensitive.
                    Family = (ProductFamily) Enum.Parse(typeof (ProductFamily), productFamily.Attributes["name"].Value);

                    XmlNodeList readPartitions = productFamily.SelectNodes("./ReadPartitions/Partition");
                    ReadPartitions = new List<byte>(readPartitions.Count);
                    foreach (XmlNode readPartition in readPartitions)
                    {
                        // Partition values must be decimal text from 0 to 255; hex or larger
                        // values make byte.Parse throw and fail the whole load.
                        byte partition = byte.Parse(readPartition.Attributes["value"].Value, CultureInfo.InvariantCulture);
                        ReadPartitions.Add(partition);
                    }

                    XmlNodeList writePartitions = productFamily.SelectNodes("./WritePartitions/Partition");
                    WritePartitions = new List<byte>(writePartitions.Count);
                    foreach (XmlNode writePartition in writePartitions)
                    {
                        byte partition = byte.Parse(writePartition.Attributes["value"].Value, CultureInfo.InvariantCulture);
                        WritePartitions.Add(partition);
                    }
                    
                    

                    // Each Dir named VoiceAnnouncement becomes a FileItem with only partition and
                    // path set; the other arguments are zero and nulls.
                    XmlNodeList VAFileList = productFamily.SelectNodes("./ReadFileList/Dir[@name = 'VoiceAnnouncement']");

                    VAReadFileLists = new List<FileItem>();
                    foreach (XmlNode directory in VAFileList)
                    {
                        FileItem item = new FileItem(
                            ushort.Parse(directory.Attributes["partition"].Value, CultureInfo.InvariantCulture),
                            directory.Attributes["path"].Value,
                            0,
                            null,
                            null,
                            null);

                        VAReadFileLists.Add(item);
                    }

                    XmlNodeList SensorFileList = productFamily.SelectNodes("./ReadFileList/Dir[@name = 'SensorSettings']");

                    SensorReadFileLists = new List<FileItem>();
                    foreach (XmlNode directory in SensorFileList)
                    {
                        FileItem item = new FileItem(
                            ushort.Parse(directory.Attributes["partition"].Value, CultureInfo.InvariantCulture),
                            directory.Attributes["path"].Value,
                            0,
                            null,
                            null,
                            null);

                        SensorReadFileLists.Add(item);
                    }

                    XmlNodeList WoCConfigFileList = productFamily.SelectNodes("./ReadFileList/Dir[@name = 'WoCConfig']");

                    // Only one WoCConfig item is kept: each matching Dir overwrites the property,
                    // so the last one wins, and the property stays null when there is none.
                    foreach (XmlNode directory in WoCConfigFileList)
                    {
                        FileItem item = new FileItem(
                            ushort.Parse(directory.Attributes["partition"].Value, CultureInfo.InvariantCulture),
                            directory.Attributes["path"].Value,
                            0,
                            null,
                            null,
                            null);

                        this.WoCConfigFileList = item;
                    }
                    
                    XmlNodeList readFiles = productFamily.SelectNodes("./ReadFileList/File");

                    ReadFiles = new Dictionary<string, FileItem>();
                    foreach (XmlNode file in readFiles)
                    {
                        FileItem item = new FileItem(
                            ushort.Parse(file.Attributes["partition"].Value, CultureInfo.InvariantCulture),
                            file.Attributes["path"].Value,
                            0,
                            null,
                            null,
                            null);
                        // Entries are keyed by their name attribute; a duplicate name makes Add
                        // throw and fails the load.
                        ReadFiles.Add(file.Attributes["name"].Value, item);
                    }

                    XmlNodeList deviceInfoDependencies = productFamily.SelectNodes("./DeviceInfoDependencies/Info");

                    DeviceInfoDependencies = new Dictionary<DeviceInfoField, DeviceInfoDependency>(deviceInfoDependencies.Count);
                    foreach (XmlNode deviceInfo in deviceInfoDependencies)
                    {
                        DeviceInfoField DeviceInfoField = (DeviceInfoField) Enum.Parse(typeof (DeviceInfoField), deviceInfo.Attributes["name"].Value);
                        XmlAttribute DeviceInfoAttr = deviceInfo.Attributes["CodeplugVersion"];
                        // A missing CodeplugVersion attribute is stored as an empty string.
                        string codeplugVersion = string.Empty;
                        if (DeviceInfoAttr != null)
                        {
                            codeplugVersion = DeviceInfoAttr.Value;
                        }
                        DeviceInfoAttr = deviceInfo.Attributes["Model"];
                        // With no Model attribute the dependency applies to DeviceType.Any.
                        DeviceType deviceType = DeviceType.Any;
                        if (DeviceInfoAttr != null && !string.IsNullOrWhiteSpace(DeviceInfoAttr.Value))
                        {
                            deviceType = DeviceType.Unknown;
                            // Names split on semicolons are ORed into one flag value, so Model="X;
                            // Y" yields X | Y; empty pieces, such as from a trailing semicolon,
                            // are skipped.
                            foreach (string deviceTypeSplit in DeviceInfoAttr.Value.Split(';'))
                            {
                                string deviceTypeName = deviceTypeSplit.Trim();
                                if (!string.IsNullOrEmpty(deviceTypeName))
                                {
                                    deviceType |= (DeviceType) Enum.Parse(typeof (DeviceType), deviceTypeName);
                                }
                            }
                        }
                        DeviceInfoDependency deviceInfoDep = new DeviceInfoDependency(codeplugVersion, deviceType);
                        // A second Info with the same name makes Add throw.
                        DeviceInfoDependencies.Add(DeviceInfoField, deviceInfoDep);
                    }

                    XmlNodeList deviceModels = productFamily.SelectNodes("./DeviceTypes/Model");

                    Models = new List<ModelType>(deviceModels.Count);
                    foreach (XmlNode XmlModel in deviceModels)
                    {
                        ModelType model = new ModelType();
                        // Built with default options, so matching is case-sensitive and, unless
                        // the pattern anchors itself, IsMatch succeeds on any substring.
                        Regex regex =
                            new Regex(XmlModel.Attributes["regex"].Value);
                        model.DeviceType = (DeviceType) Enum.Parse(typeof (DeviceType), XmlModel.Attributes["type"].Value);
                        model.Regex = regex;
                        Models.Add(model);
                    }
                    // UUID is set only after every section has parsed.
                    UUID = uuid;
                }
            }
            catch (Exception e)
            {
                // Every exception raised while loading, including XML, number and enum parse
                // errors, is wrapped with the original kept as the inner exception.
                throw new CommonCommunicationException(CommonCommunicationErrorCode.PcrProductFamilyNotFound, e);
            }
        }
        
        public Dictionary<string, FileItem> ReadFiles { get; private set; }

        public List<FileItem> VAReadFileLists { get; private set; }
        public List<FileItem> SensorReadFileLists { get; private set; }
        public FileItem WoCConfigFileList { get; private set; }
        /// <summary>
        /// Partition numbers in the order the XML lists them.
        /// </summary>
        public List<byte> ReadPartitions { get; private set; }

        public List<byte> WritePartitions { get; private set; }

        public ProductFamily Family { get; private set; }

        /// <summary>
        /// Read by IsInfoSupported; a field absent here is treated as supported.
        /// </summary>
        private Dictionary<DeviceInfoField, DeviceInfoDependency> DeviceInfoDependencies { get; set; }
        /// <summary>
        /// Read by GetDeviceType in list order.
        /// </summary>
        private List<ModelType> Models { get; set; }

        public string UUID { get; private set; }
    }
}
