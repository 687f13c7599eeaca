namespace Pritatro.Common.Communication.TetraUtility
{
    using Pritatro.Common.Communication.CommonUtil;
    using Pritatro.Common.LogUtility;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Management;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// Tetra common definition class.
    /// </summary>
    public static class TetraUtil
    {
        /// <summary>
        /// Caches the results of InVersionRange and InModelList, keyed by method name and
        /// arguments. The constructor argument is passed through as it stands.
        /// </summary>
        private static QueryCacher queryCacher = new QueryCacher(20);

        /// <summary>
        /// Read and written only through NeedCheckUSBAck, under _locker.
        /// </summary>
        private static bool _needCheckUsbAck = false;

        private static object _locker = new object();

        /// <summary>
        /// Serializes the WMI disk queries in IsAragornMassStorageDisk, so that concurrent callers
        /// do not enumerate disks at the same time.
        /// </summary>
        private static object _diskQueryLocker = new object();

        /// <summary>
        /// Calculate CP FDL size.
        /// </summary>
        /// <param name="blockList">CP block list.</param>
        /// <returns>CP FDL size.</returns>
        public static uint CalculateCpSize(List<KeyValuePair<ushort, byte[]>> blockList)
        {
            // Sums the payload lengths only; the ushort keys add nothing. An empty list gives 0.
            // Each length is cast to uint and the sum can wrap without an error, since the code is
            // not in a checked context.
            uint cpSize = 0;
            foreach (var itr in blockList)
            {
                cpSize += (uint)itr.Value.Length;
            }

            return cpSize;
        }

        /// <summary>
        /// Get a memory map configuration given a map ID.
        /// </summary>
        /// <param name="mapID">Map ID.</param>
        /// <returns>Memory map configuration.</returns>
        public static MemMapRecord GetMemMapConfig(string mapID)
        {
            MemMapRecord config = null;
            // Returns the first record whose MemMapID matches by ordinal string equality. Later
            // duplicates are never reached.
            foreach (MemMapRecord record in CommConfigManager.Instance.MemMapConfigTable.RecordsList)
            {
                if (record.MemMapID == mapID)
                {
                    config = record;
                    break;
                }
            }

            // An unknown map ID throws rather than returning null, so callers can dereference the
            // result directly.
            if (config == null)
            {
                throw new CCustomException(CommRC.DataInvalid.ToString(), string.Format(CultureInfo.InvariantCulture, "mapID={0}", mapID));
            }

            return config;
        }

        /// <summary>
        /// Get FDI version map configuration given model type and CP version.
        /// </summary>
        /// <param name="hexCpVer">CP version wit HEX format.</param>
        /// <param name="modelNumber">hardware model number which indicates product.</param>
        /// <returns>FDI version map configuration.</returns>
        public static FDIVersionMapRecord GetFDIVersionMapRecordByCPVer(string hexCpVer, string modelNumber)
        {
            FDIVersionMapRecord config = null;
            foreach (var record in CommConfigManager.Instance.FdiVersionMapConfigTable.RecordsList)
            {
                // When hexCpVer is null or empty, no record can match, so the method always throws
                // below.
                if (!string.IsNullOrEmpty(hexCpVer))
                {
                    string fromVer;
                    string toVer;
                    // CPRange is either a single version ("A", meaning A-A) or "from-to". A range
                    // with more than one dash throws, even if a later record would have matched.
                    string[] tokens = record.CPRange.Split('-');
                    if (tokens.Length == 1)
                    {
                        fromVer = tokens[0];
                        toVer = fromVer;
                    }
                    else if (tokens.Length == 2)
                    {
                        fromVer = tokens[0];
                        toVer = tokens[1];
                    }
                    else
                    {
                        throw new CCustomException(CommRC.DataInvalid.ToString(), string.Format("CPRange={0}", record.CPRange));
                    }

                    // Both bounds are inclusive, and the model number must match exactly
                    // (case-sensitive).
                    if ((CPVersion.Compare(hexCpVer, fromVer) >= 0) &&
                            (CPVersion.Compare(hexCpVer, toVer) <= 0) &&
                            (record.ModelNumber.Equals(modelNumber)))
                    {
                        config = record;
                        break;
                    }
                }
            }

            if (config == null)
            {
                throw new CCustomException(CommRC.DataInvalid.ToString(), string.Format("cpVer={0},extModelType={1}", hexCpVer, modelNumber));
            }

            return config;
        }

        /// <summary>
        /// Get a memory map configuration given an hardware ID.
        /// </summary>
        /// <param name="hwID">Hardware ID in EEPROM.</param>
        /// <returns>Hardware ID configuration.</returns>
        public static HwIDRecord GetHwIDConfig(uint hwID)
        {
            HwIDRecord config = null;
            foreach (HwIDRecord record in CommConfigManager.Instance.HwIDTable.RecordsList)
            {
                if (record.HwID == hwID)
                {
                    config = record;
                    break;
                }
            }

            // Returns null when the hardware ID is unknown. Callers such as GetCpuTypeConfig
            // depend on this.
            return config;
        }

        /// <summary>
        /// Get a CPU type configuration given an hardware ID.
        /// </summary>
        /// <param name="hwID">Hardware ID in EEPROM.</param>
        /// <returns>CPU type configuration.</returns>
        public static CPUTypeRecord GetCpuTypeConfig(uint hwID)
        {
            HwIDRecord hwIDRecord = GetHwIDConfig(hwID);
            if (hwIDRecord == null)
            {
                // An unknown hardware ID gives null, not an exception. A known ID whose CPU type
                // has no record also gives null.
                return null;
            }

            CPUTypeRecord cpuTypeConfig = null;
            foreach (CPUTypeRecord record in CommConfigManager.Instance.CpuTypeConfigTable.RecordsList)
            {
                if (record.CPUType == hwIDRecord.CPUType)
                {
                    cpuTypeConfig = record;
                    break;
                }
            }

            return cpuTypeConfig;
        }

        /// <summary>
        /// Get the type of Radio Flash given Vendor ID & Flash ID.
        /// </summary>
        /// <param name="vid">VendorID</param>
        /// <param name="pid">FlashID</param>
        /// <returns>Radio Flash type configuration.</returns>
        public static FlashTypeRecord GetRadioFlashTypeConfig(uint vid, uint pid)
        {
            FlashTypeRecord config = null;

            foreach (FlashTypeRecord record in CommConfigManager.Instance.FlashTypeConfigTable.RecordsList)
            {
                // The match needs both the vendor ID and the flash ID.
                if (record.FlashID == pid && record.VenderID == vid)
                {
                    config = record;
                    break;
                }
            }

            if (config == null)
            {
                throw new CCustomException(CommRC.DataInvalid.ToString(),
                    string.Format(CultureInfo.InvariantCulture, "venderID={0},flashID={1}", vid, pid));
            }

            return config;
        }

        /// <summary>
        /// Get memory address of CP releaseID.
        /// </summary>
        /// <param name="cpVer">CP version in BCD format.</param>
        /// <param name="commonModelNumber">Product model type. For example, VHF/UHF0/800MHz/900MHz.</param>
        /// <returns>Memory address of CP releaseID.</returns>
        public static uint GetReleaseIDPointer(string cpVer, string commonModelNumber)
        {
            // Validated up front because GetMemMapVersionMapRecord skips the version check on an
            // empty version and would match on model alone.
            if (string.IsNullOrEmpty(cpVer) || string.IsNullOrEmpty(commonModelNumber))
            {
                throw new CCustomException(CommRC.DataInvalid.ToString(), string.Format("cpVer={0},commonModelNumber={1}", cpVer, commonModelNumber));
            }

            string mapId = GetMemMapVersionMapRecord(cpVer, commonModelNumber).MemMapID;

            // get memory address of CP releaseID
            MemMapRecord memMapRecord = TetraUtil.GetMemMapConfig(mapId);
            // The ReleaseID section must have exactly one entry. Zero entries or several entries
            // are both treated as a malformed map.
            if (!memMapRecord.MapDefinition.ContainsKey(TetraCommConstants.MEM_MAP_RELEASEID_SECTION)
                || memMapRecord.MapDefinition[TetraCommConstants.MEM_MAP_RELEASEID_SECTION].Count != 1)
            {
                throw new CCustomException(CommRC.DataInvalid.ToString(), string.Format("memory map {0} has the wrong ReleaseID section definition", memMapRecord.MemMapID));
            }

            // Convert.ToUInt32 parses the address as decimal text. It throws on hex notation or on
            // a value above uint.MaxValue.
            return Convert.ToUInt32(memMapRecord.MapDefinition[TetraCommConstants.MEM_MAP_RELEASEID_SECTION][0].Address);
        }

        /// <summary>
        /// Init GEMSTONE CP head.
        /// </summary>
        /// <param name="cpBodyLength">CP size.</param>
        /// <param name="extType">Ext type.</param>
        /// <param name="cpVersion">CP version.</param>
        /// <returns>CP head array.</returns>
        public static byte[] InitGemstoneCPHead(uint cpBodyLength, ushort extType, uint cpVersion)
        {
            // init CP head
            byte[] gemstoneCpHead = new byte[TetraCommConstants.GEMSTONE_CP_HEAD_SIZE];

            // set Section ID
            byte[] bytes = BitConverter.GetBytes(TetraCommConstants.CP_SECTION_ID);
            // BitConverter writes in the host byte order, which is little-endian on the .NET
            // Framework platforms this targets. Each field's width comes from the type of the
            // constant or argument.
            Array.Copy(bytes, 0, gemstoneCpHead, TetraCommConstants.CP_SECTION_ID_OFFSET, bytes.Length);

            // set Image Size
            bytes = BitConverter.GetBytes(TetraCommConstants.GEMSTONE_CP_HEAD_SIZE + cpBodyLength);
            // The image size counts the header plus the body. For example, a 0x1000-byte body
            // gives a field of GEMSTONE_CP_HEAD_SIZE + 0x1000.
            Array.Copy(bytes, 0, gemstoneCpHead, TetraCommConstants.CP_IMAGE_SIZE_OFFSET, bytes.Length);

            // set Image Type & Version ID
            bytes = Encoding.ASCII.GetBytes(TetraCommConstants.CP_HEAD_SIGNATURE);
            // Copies the ASCII bytes of the signature without a terminator. Its length must fit
            // before the next field's offset.
            Array.Copy(bytes, 0, gemstoneCpHead, TetraCommConstants.CP_IMAGE_VERSION_ID_OFFSET, bytes.Length);

            // set Model Type
            bytes = BitConverter.GetBytes(extType);
            // extType is a ushort, so this field is 2 bytes.
            Array.Copy(bytes, 0, gemstoneCpHead, TetraCommConstants.CP_MODEL_TYPE_OFFSET, bytes.Length);

            // set Version
            bytes = BitConverter.GetBytes(cpVersion);
            Array.Copy(bytes, 0, gemstoneCpHead, TetraCommConstants.CP_VERSION_OFFSET, bytes.Length);

            return gemstoneCpHead;
        }

        /// <summary>
        /// convert byte array to hex format string
        /// </summary>
        /// <param name="byteArr">byte array</param>
        /// <returns>hex format string</returns>
        public static string ConvertByteArray2HexString(byte[] byteArr)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte byteItem in byteArr)
            {
                // Two uppercase hex digits per byte with no separator. For example, {0x0A, 0xFF}
                // gives "0AFF". An empty array gives "".
                sb.AppendFormat("{0:X2}", byteItem);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Convert hexadecimal string to byte array.
        /// Sample: "00010A6F" -- {0x00, 0x01, 0x0A, 0x6F}
        /// </summary>
        /// <param name="hex">Input string.</param>
        /// <returns>The byte array.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "")]
        public static byte[] ConvertHexString2ByteArray(string hex)
        {
            // Takes every even index and parses two characters as base 16. An odd-length string
            // makes Substring throw on its last character, and a null string throws.
            return Enumerable.Range(0, hex.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                .ToArray();
        }

        /// <summary>
        /// Check if Fp Update is supported for the target radio.
        /// </summary>
        /// <param name="commonModelNumber">Radio model number.</param>
        /// <param name="cpVersion">CP version in BCD format.</param>
        /// <returns>Whether Fp Update is supported.</returns>
        public static bool CheckFPExisting(string commonModelNumber, string cpVersion)
        {
            TetraRadioModelInfo tetraRadioModelInfo = CommConfigManager.Instance.GetModel(commonModelNumber);
            if (tetraRadioModelInfo != null)
            {
                // FlashPackSupport holds either "true"/"false" or a version-range list. Failing to
                // parse it as a bool deliberately throws, to route control into the catch, which
                // treats the text as ranges.
                try
                {
                    bool fpSupported;
                    if (bool.TryParse(tetraRadioModelInfo.FlashPackSupport, out fpSupported))
                    {
                        return fpSupported;
                    }
                    else
                    {
                        throw new NotImplementedException("parse model.FlashPackSupport");
                    }
                }
                catch
                {
                    // check CP Version
                    if (InVersionRange(cpVersion, tetraRadioModelInfo.FlashPackSupport.ToString()))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            // An unknown model is reported as not supported.
            return false;
        }

        /// <summary>
        /// Check if Fp Update is supported for the target radio.
        /// </summary>
        /// <param name="modelType">Radio model number.</param>
        /// <param name="cpVersion">CP version in BCD format.</param>
        /// <returns>Whether Fp Update is supported.</returns>
        public static bool CheckFPExisting(uint modelType, string cpVersion)
        {
            // Same logic as the string overload, but the model is looked up by numeric type.
            TetraRadioModelInfo tetraRadioModelInfo = CommConfigManager.Instance.GetModel((int)modelType);
            if (tetraRadioModelInfo != null)
            {
                try
                {
                    bool fpSupported;
                    if (bool.TryParse(tetraRadioModelInfo.FlashPackSupport, out fpSupported))
                    {
                        return fpSupported;
                    }
                    else
                    {
                        throw new NotImplementedException("parse model.FlashPackSupport");
                    }
                }
                catch
                {
                    // Non-boolean text is taken as a CP version range list.
                    if (InVersionRange(cpVersion, tetraRadioModelInfo.FlashPackSupport.ToString()))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return false;
        }

        #region ReleaseIDType

        /// <summary>
        /// Get the release ID type given an CP version and Common model number.
        /// </summary>
        /// <param name="cpVer">CP version in BCD format.</param>
        /// <param name="commonModelNumber">Radio model number.</param>
        /// <returns>Release ID type.</returns>
        public static ReleaseIDType GetReleaseIDType(string cpVer, string commonModelNumber)
        {
            if (string.IsNullOrEmpty(cpVer) || string.IsNullOrEmpty(commonModelNumber))
            {
                throw new CCustomException(CommRC.DataInvalid.ToString(), string.Format("cpVer={0},commonModelNumber={1}", cpVer, commonModelNumber));
            }

            TetraRadioModelInfo modelInfo = CommConfigManager.Instance.GetModel(commonModelNumber);
            // A model that GetModel does not resolve makes this line throw NullReferenceException.
            int modelType = modelInfo.ModelType;

            ReleaseIDTypeRecord config = null;
            // Non-short-circuit & means InModelList is still evaluated (and cached) even when the
            // range check fails. The first matching record in table order wins.
            config = CommConfigManager.Instance.ReleaseIDTypeTable.RecordsList.Find((it) => (TetraUtil.InVersionRange(cpVer.ToString(), it.CPRange) & TetraUtil.InModelList(modelType.ToString(), it.Model)));

            if (config != null)
            {
                return config.ReleaseIDType;
            }
            else
            {
                // No match is a normal outcome and gives ReleaseIDNone, not an exception.
                return ReleaseIDType.ReleaseIDNone;
            }
        }
        #endregion ReleaseIDType

        /// <summary>
        /// Return true if it is a GEMSTONE platform radio, otherwise return false.
        /// </summary>
        /// <param name="modelInfo">the radio model information</param>
        /// <returns>true or false</returns>
        public static bool IsGemstonePlatform(TetraRadioModelInfo modelInfo)
        {
            bool isGemstone = false;

            if (modelInfo == null)
            {
                throw new CCustomException(CommRC.DataCorrupted.ToString());
            }

            // GEMSTONE/SNOWFLAKE
            string productLine = modelInfo.ProductLine;
            for (int index = 0; index < TetraCommConstants.GEMSTONE_PLATFORM_PRODUCT_LIST.Length; index++)
            {
                // Matches the product line against the list ignoring case. A null ProductLine
                // never matches.
                if (string.Equals(productLine, TetraCommConstants.GEMSTONE_PLATFORM_PRODUCT_LIST[index], StringComparison.OrdinalIgnoreCase))
                {
                    isGemstone = true;
                    break;
                }
            }

            return isGemstone;
        }

        /// <summary>
        /// Return true if it is a Milan2 platform radio, otherwise return false.
        /// </summary>
        /// <param name="modelInfo">the radio model information</param>
        /// <returns>true or false</returns>
        public static bool IsMilan2Radio(TetraRadioModelInfo modelInfo)
        {
            bool isMilan2 = false;

            if (modelInfo == null)
            {
                throw new CCustomException(CommRC.DataCorrupted.ToString());
            }

            // MILAN2
            string productLine = modelInfo.ProductLine;
            for (int index = 0; index < TetraCommConstants.MILAN2_RADIO_PRODUCT_LIST.Length; index++)
            {
                if (string.Equals(productLine, TetraCommConstants.MILAN2_RADIO_PRODUCT_LIST[index], StringComparison.OrdinalIgnoreCase))
                {
                    isMilan2 = true;
                    break;
                }
            }

            return isMilan2;
        }

        /// <summary>
        /// Get a memory map version map configuration given a CP version and common model type.
        /// </summary>
        /// <param name="hexCpVer">CP version witch HEX format.</param>
        /// <param name="commonModelNumber">Radio CP common model number. For example, M3 M8 CA85 and so on.</param>
        /// <returns>Memory map version map configuration</returns>
        public static MemMapVersionMapRecord GetMemMapVersionMapRecord(string hexCpVer, string commonModelNumber)
        {
            MemMapVersionMapRecord config = null;
            foreach (var record in CommConfigManager.Instance.MemMapVersionMapConfigTable.RecordsList)
            {
                // When hexCpVer is empty, the version filter is skipped and the first record for
                // the model is returned.
                if (!string.IsNullOrEmpty(hexCpVer))
                {
                    string fromVer;
                    string toVer;
                    // A malformed CPRange throws, even if a later record would match.
                    string[] tokens = record.CPRange.Split('-');
                    if (tokens.Length == 1)
                    {
                        fromVer = tokens[0];
                        toVer = fromVer;
                    }
                    else if (tokens.Length == 2)
                    {
                        fromVer = tokens[0];
                        toVer = tokens[1];
                    }
                    else
                    {
                        throw new CCustomException(CommRC.DataInvalid.ToString(), string.Format("CPRange={0}", record.CPRange));
                    }

                    // The range is inclusive at both ends. Records outside it are skipped before
                    // the model is compared.
                    if (CPVersion.Compare(hexCpVer, fromVer) < 0 || CPVersion.Compare(hexCpVer, toVer) > 0)
                    {
                        continue;
                    }
                }

                if (record.ModelNumber.Equals(commonModelNumber))
                {
                    config = record;
                    break;
                }
            }

            if (config == null)
            {
                throw new CCustomException(CommRC.DataInvalid.ToString(), string.Format("cpVer={0},extModelType={1}", hexCpVer, commonModelNumber));
            }

            return config;
        }

        /// <summary>
        /// Check if a version is in the version range.
        /// </summary>
        /// <param name="version">CP version in HEX format.</param>
        /// <param name="versionRange">
        /// CP version range in HEX format.<para />
        /// For example: "0.0.0-1.1.1,2.2.2-4.4.4,5.5.5-9.9.9".<para />
        /// This means that three versions ranges : "0.0.0-1.1.1", "2.2.2-4.4.4", "5.5.5-9.9.9".
        /// </param>
        /// <returns>True if the version is in the version range, otherwise return false.</returns>
        public static bool InVersionRange(string version, string versionRange)
        {
            // The cache key joins the arguments with underscores, so version strings that contain
            // "_" could collide. Null arguments format as empty.
            object valueFromCache = queryCacher.GetCache("{0}_{1}_{2}", "InVersionRange", version, versionRange);
            if (valueFromCache != null)
            {
                // A cached bool is boxed, so a null result from the cache means a miss and never
                // means false.
                return (bool)valueFromCache;
            }

            bool ret = CheckVersionRange(version, versionRange);
            queryCacher.DoCache(ret, "{0}_{1}_{2}", "InVersionRange", version, versionRange);

            return ret;
        }

        /// <summary>
        /// Check if the model type is in the ModelList related to ProductLine given by ModelListString.
        /// </summary>
        /// <param name="modelType">Model type.</param>
        /// <param name="modelListString">Product line. For example: "ASTRO_XTL".</param>
        /// <returns>True if the model type is in the ModelList, otherwise return false.</returns>
        public static bool InModelList(string modelType, string modelListString)
        {
            bool inModelList = false;

            object valueFromCache = queryCacher.GetCache("{0}_{1}_{2}", "InModelList", modelType, modelListString);
            if (valueFromCache != null)
            {
                return (bool)valueFromCache;
            }

            // modelListString names a product line group, not a literal comma-separated list.
            // Every record for that group is searched.
            List<TetraProductGroupInfo> tetraProductInfoRecordList = CommConfigManager.Instance.GetProductLineRecordList(modelListString);
            foreach (TetraProductGroupInfo itemRecord in tetraProductInfoRecordList)
            {
                if (itemRecord != null)
                {
                    // Entries are comma-separated and trimmed, and blank entries are dropped.
                    // modelType is compared exactly, without trimming or case folding.
                    string[] tokens = itemRecord.ModelList.Split(new char[] { ',' });
                    List<string> trimmedTokens = new List<string>();
                    foreach (string token in tokens)
                    {
                        if (!string.IsNullOrWhiteSpace(token))
                        {
                            trimmedTokens.Add(token.Trim());
                        }
                    }

                    if (trimmedTokens.Contains(modelType))
                    {
                        inModelList = true;
                        break;
                    }
                }
            }

            queryCacher.DoCache(inModelList, "{0}_{1}_{2}", "InModelList", modelType, modelListString);

            return inModelList;
        }

        /// <summary>
        /// Check if a version is in the version range.
        /// </summary>
        /// <param name="version">CP version.</param>
        /// <param name="versionRange">
        /// CP version range.<para />
        /// For example: "0.0.0-1.1.1,2.2.2-4.4.4,5.5.5-9.9.9".<para />
        /// This means that three versions ranges : "0.0.0-1.1.1", "2.2.2-4.4.4", "5.5.5-9.9.9".
        /// </param>
        /// <returns>True if the version is in the version range, otherwise return false.</returns>
        public static bool CheckVersionRange(string version, string versionRange)
        {
            // A null or empty range matches nothing.
            if (string.IsNullOrEmpty(versionRange))
            {
                return false;
            }

            string testVersion = version;

            // split version range
            string[] versionRangeVec = versionRange.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string range in versionRangeVec)
            {
                string leftVersion;
                string rightVersion;

                // split version "from-to"
                string[] leftVersionAndRightVersion = range.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);

                // A single token such as "2.2.2" matches only that exact version. Pieces with more
                // than one dash are skipped silently, unlike GetMemMapVersionMapRecord, which
                // throws.
                if (leftVersionAndRightVersion.Length == 1)
                {
                    leftVersion = rightVersion = leftVersionAndRightVersion[0];
                }
                else if (leftVersionAndRightVersion.Length == 2)
                {
                    leftVersion = leftVersionAndRightVersion[0];
                    rightVersion = leftVersionAndRightVersion[1];
                }
                else
                {
                    continue;
                }

                if ((CPVersion.Compare(testVersion, leftVersion) >= 0) &&
                        (CPVersion.Compare(testVersion, rightVersion) <= 0))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Get CPU type via HardwareID.
        /// </summary>
        /// <param name="hwID">Hardware PartNumber.</param>
        /// <returns>CPU type.</returns>
        public static CPUType GetCpuTypeViaHwId(uint hwID)
        {
            foreach (HwIDRecord hwIDItemRecord in CommConfigManager.Instance.HwIDTable.RecordsList)
            {
                if (hwIDItemRecord.HwID == hwID)
                {
                    return hwIDItemRecord.CPUType;
                }
            }

            // Unknown IDs give UNKNOWN instead of throwing.
            return CPUType.UNKNOWN;
        }

        /// <summary>
        /// Get Gemstone radio type via HardwareID.
        /// </summary>
        /// <param name="hwID">Hardware PartNumber.</param>
        /// <returns>Gemstone radio type.</returns>
        public static Pritatro.Common.Communication.CommonUtil.GemstoneRadioType GetGemstoneRadioType(uint hwID)
        {
            Pritatro.Common.Communication.CommonUtil.GemstoneRadioType productType = default(Pritatro.Common.Communication.CommonUtil.GemstoneRadioType);
            foreach (HwIDRecord itemRecord in CommConfigManager.Instance.HwIDTable.RecordsList)
            {
                if (itemRecord.HwID == hwID)
                {
                    productType = itemRecord.ProductType;
                    break;
                }
            }

            // An unknown ID returns the enum's default value, which cannot be told apart from a
            // real record with that value.
            return productType;
        }

        /// <summary>
        /// Get IO Control Code.
        /// </summary>
        /// <param name="DeviceType">Device Type.</param>
        /// <param name="Function">Function</param>
        /// <param name="Method">Method</param>
        /// <param name="Access">Access</param>
        /// <returns>Control Code.</returns>
        public static uint GetIoControlCode(uint DeviceType, uint Function, uint Method, uint Access)
        {
            // Packs the fields in the Windows CTL_CODE layout: device type in bits 16-31, access
            // in bits 14-15, function in bits 2-13, method in bits 0-1. Fields are not masked, so
            // values that are too wide spill into neighbouring bits.
            return (DeviceType << 16) | (Access << 14) | (Function << 2) | Method;
        }

        /// <summary>
        /// Get drive name list by unitmask
        /// </summary>
        /// <param name="Mask">unit mask</param>
        /// <returns>drive name list</returns>
        public static List<char> GetDriveNameByUnitMask(uint Mask)
        {
            List<char> driveList = new List<char>();

            // Only bits 0-24 are checked, which gives A through Y. Bit 25 (Z) is never reported.
            for (int i = 0; i < 25; ++i)
            {
                uint drive = (uint)Math.Pow(2, (double)i);
                if ((drive & Mask) == drive)
                {
                    driveList.Add((char)('A' + i));
                }
            }

            return driveList;
        }

        /// <summary>
        /// Eject mass storage device
        /// </summary>
        /// <param name="driveLetter">driver letter</param>
        /// <param name="retryCount">retry count</param>
        /// <returns>result</returns>
        [SuppressMessage("Microsoft.Unicode", "CA1304", Justification = "")]
        public static bool EjectMassStorageDevice(string driveLetter, int retryCount)
        {
            // open drive
            IntPtr handle = IntPtr.Zero;
            WinAPIWrapper apiCall = new WinAPIWrapper();
            bool ret = false;
            // Only the first character of driveLetter is used, so "E:" and "E:\\" both work. An
            // empty string throws.
            if (!apiCall.Wrapper_OpenVolume(driveLetter.Substring(0, 1), ref handle))
            {
                return false;
            }

            // lock drive; the lock may fail; so we need to retry.
            do
            {
                // Tries the lock up to retryCount + 1 times, two seconds apart. If every attempt
                // fails, the code still goes on to dismount and eject without the lock.
                if (apiCall.Wrapper_LockVolume(handle))
                {
                    break;
                }

                Thread.Sleep(2000);
            }
            while (retryCount-- > 0);

            // unmount and unlock ; eject
            if (apiCall.Wrapper_DismountVolume(handle)
                && apiCall.Wrapper_PreventRemovalOfVolume(handle, false)
                && apiCall.Wrapper_AutoEjectVolume(handle))
            {
                ret = true;
            }

            // close drive
            if (!apiCall.WrapperCloseHandle(handle))
            {
                return false;
            }

            return ret;
        }

        /// <summary>
        /// Is the null-term USB 'Mass Storage Device'.
        /// </summary>
        /// <param name="driveLetter">driver letter</param>
        /// <returns>result</returns>
        [SuppressMessage("Microsoft.Unicode", "CA1304", Justification = "")]
        public static bool IsAragornMassStorageDisk(string driveLetter)
        {
            try
            {
                lock (TetraUtil._diskQueryLocker)
                {
                    using (ManagementClass MgmtClassObj = new ManagementClass("Win32_Diskdrive"))
                    {
                        foreach (ManagementObject itemObj in MgmtClassObj.GetInstances())
                        {
                            object pnpObj = itemObj.Properties["PNPDeviceID"].Value;
                            // Only disks whose PNP ID contains the marker string, compared in
                            // uppercase, are considered. Their partitions are then walked to their
                            // logical drive letters.
                            if (pnpObj != null && pnpObj.ToString().ToUpper(CultureInfo.InvariantCulture).Contains(TetraCommConstants.MASS_STORAGE_PNP_STRING))
                            {
                                // "Device identifier for the first disk drive on the computer recognized by the operating system is \\\.\PHYSICALDRIVE0. The next drive is \\\.\PHYSICALDRIVE1, and so on." 
                                // http://msdn.microsoft.com/en-us/library/aa393491(v=vs.85).aspx
                                foreach (ManagementObject diskObj in itemObj.GetRelated("Win32_DiskPartition"))
                                {
                                    foreach (ManagementObject logLocDiskObj in diskObj.GetRelated("Win32_LogicalDisk"))
                                    {
                                        // Compares drive letters case-sensitively on the first
                                        // character. This assumes WMI reports "X:" in uppercase.
                                        if (logLocDiskObj["Name"] != null && logLocDiskObj["Name"].ToString().Substring(0, 1) == driveLetter.Substring(0, 1))
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // something wrong...
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("Got exception in IsAragornMassStorageDisk: " + e.Message);
                // On any WMI failure, the method answers true, so a query error is treated as if
                // the drive is the radio's storage.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get or set check USB flag
        /// </summary>
        public static bool NeedCheckUSBAck
        {
            get
            {
                // The lock gives other threads a fresh read of the flag.
                lock (_locker)
                {
                    return _needCheckUsbAck;
                }
            }

            set
            {
                lock (_locker)
                {
                    _needCheckUsbAck = value;
                }
            }
        }
    }
}
