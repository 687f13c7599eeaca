/*
 * Keeps a cached copy of a radio's FDT table, a run of 64-byte records, and converts between those
 * raw records and FDTUnit objects. Init must come first and stores the sequence manager. ReadData
 * then fetches and parses the whole table once, and ReadUnit, ReadUnitAddress and GetState
 * afterwards work only from that cache. WriteData sends one record to the radio and, after a
 * successful write, patches the cache to match. Start addresses and sizes come from the
 * configuration tables rather than the radio: the model number and CP version pick a memory map,
 * and that map's single entry for the section's key supplies the value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.TetraUtility;
using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.LogUtility;

namespace Pritatro.Common.Communication.FDT
{
    public class FDTBase
    {
        /// <summary>
        /// In-memory form of one table entry. The fields add up to 4+4+4+2+1+1+16+32 = 64 bytes,
        /// which is the order in which ReadData parses them and WriteData packs them.
        /// </summary>
        public class FDTRecord
        {
            /// <summary>
            /// ReadData uses this to stop at a short tail. WriteData sizes its buffer with a
            /// literal 64 that must stay equal to it.
            /// </summary>
            public const int FDTRecordSize = 64;

            public FDTRecord()
            {
                sectionId = 0;
                startAddress = 0;
                size = 0;
                flags = 0;
                fdtState = 0;
                state = 0;
                // Holds the "MMMM.version" text built by UnittoRec in code page 1252, zero-padded
                // to 16 bytes.
                versionName = new byte[16];
                reserved = new byte[32];

                Array.Clear(versionName, 0, versionName.Length);
                Array.Clear(reserved, 0, reserved.Length);
            }

            public uint sectionId { get; set; }

            public uint startAddress { get; set; }

            public uint size { get; set; }

            /// <summary>
            /// UnittoRec never sets this field, so a record built from a unit keeps the 0 from the
            /// constructor.
            /// </summary>
            public ushort flags { get; set; }

            /// <summary>
            /// Kept apart from state below. ReadUnitAddress maps this byte, while RECtoUnit and
            /// GetState map state. UnittoRec sets only state.
            /// </summary>
            public byte fdtState { get; set; }

            public byte state { get; set; }

            public byte[] versionName { get; set; }

            public byte[] reserved { get; set; }
        };

        /// <summary>
        /// Four-byte section tags, stored big-endian in each record's first field.
        /// SectionIDtoUnitType and UnitTypetoSectionID translate them to and from FDTType.
        /// </summary>
        const uint FDT_ID_FDT = 0x46445452;// "FDTR" in Hex
        const uint FDT_ID_FLASHSTRAP = 0x46545250; // "FTRP" in Hex
        const uint FDT_ID_FIRMWARE = 0x464D5752; // "FMWR" in Hex
        const uint FDT_ID_CODEPLUG = 0x43504C47; // "CPLG" in Hex
        const uint FDT_ID_FLASHPACKS = 0x4653504B; // "FSPK" in Hex
        const uint FDT_ID_KEYS = 0x4B455953;

        const uint FDT_ID_LOGGING_DATA = 0x4C4F4744; //4 other identifiers were added to cater for dynamic partitioning
        const uint FDT_ID_RELEASE_INFO = 0x52454C49;

        /// <summary>
        /// The value 0 is also what UnitTypetoSectionID returns for any type it does not list. The
        /// all-ones ID reads as FDT_FWMETA, but no type writes it back.
        /// </summary>
        const uint FDT_ID_BAD_RECORD = 0x00000000;
        const uint FDT_ID_DUMMY = 0xFFFFFFFF;

        /// <summary>
        /// Codes kept in a record's state byte. StatetoUnitState reads any other code as corrupted.
        /// </summary>
        const byte AREA_READY = 0x00;
        const byte AREA_CORRUPTED = 0x01;
        const byte AREA_DELETED = 0x02;
        const byte AREA_UPDATED = 0X09;

        /// <summary>
        /// Versions that InitializefdtTable gives to the sections it creates.
        /// </summary>
        public const string DEFAULT_INIT_FDT_VERSION = "0001";
        public const string DEFAULT_FLASHPACK_VERSION = "0001";
        public const string DEFAULT_FLASHSTRAP_VERSION = "0001";

        /// <summary>
        /// Set once by Init. Every radio read or write goes through it.
        /// </summary>
        private TetraPhysicalAddressSeqMgr _seqMgr;
        /// <summary>
        /// Parsed records in table order. ReadData replaces the list and WriteData patches it.
        /// </summary>
        private List<FDTRecord> _FDTRecordList = new List<FDTRecord>();

        bool _Init = false;
        /// <summary>
        /// Marks the cache as loaded. Nothing in this class sets it back to false, so once it is
        /// loaded, ReadData returns without asking the radio again.
        /// </summary>
        bool _hasRead = false;

        /// <summary>
        /// Returns true only when the model is known, a version-map record matches its model number
        /// (ignoring case) with the version inside CPRange, and that memory map defines exactly one
        /// "FDT" entry. The first matching version-map record decides which map is used.
        /// </summary>
        public static bool IsFDTSupportedbyCPRange(ushort modeltype, string version) 
        {           
            string memMapID = string.Empty;
            TetraRadioModelInfo radioModel = CommConfigManager.Instance.GetModel(modeltype);

            if (radioModel == null)
            {
                return false;
            }
            foreach (MemMapVersionMapRecord memMapVersionMapRecord in CommConfigManager.Instance.MemMapVersionMapConfigTable.RecordsList)
            {
                if (radioModel.UniqueModelNumber.ToLowerInvariant() == memMapVersionMapRecord.ModelNumber.ToLowerInvariant() && TetraUtil.InVersionRange(version, memMapVersionMapRecord.CPRange))
                {
                    memMapID = memMapVersionMapRecord.MemMapID;
                    break;
                }
            }

            if (string.IsNullOrEmpty(memMapID))
            {
                return false;
            }

            // MapKey turns FDT_FDT into "FDT", the key looked up in each map definition.
            string section = MapKey(FDTType.FDT_FDT);

            foreach (MemMapRecord memMapRecord in CommConfigManager.Instance.MemMapConfigTable.RecordsList)
            {
                // A map that has the key with zero entries, or with several, does not count. The
                // loop goes on to other records that carry the same map ID.
                if (memMapRecord.MemMapID == memMapID && memMapRecord.MapDefinition.ContainsKey(section) && memMapRecord.MapDefinition[section].Count == 1)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The memory map key of a unit: its FDT_ name without the prefix, so FDT_FDT and Radio_FDT
        /// both key "FDT". The Radio_ spellings share the FDT_ values and ToString may give either,
        /// so the key comes from the FDT_ name of the value; a unit with no FDT_ name (App) keys by
        /// its own name.
        /// </summary>
        private static string MapKey(FDTType type)
        {
            foreach (string name in Enum.GetNames(typeof(FDTType)))
            {
                if (name.StartsWith("FDT_", StringComparison.Ordinal) && (FDTType)Enum.Parse(typeof(FDTType), name) == type)
                {
                    // Drops the four-character "FDT_" prefix, so for example "FDT_CODEPLUG" gives
                    // the key "CODEPLUG".
                    return name.Substring(4);
                }
            }
            return type.ToString();
        }

        /// <summary>
        /// Any ID not listed reads as FDT_FDT. Such a record is matched by ReadUnit(FDT_FDT) and is
        /// treated as the table's own section by GetState.
        /// </summary>
        public FDTType SectionIDtoUnitType(uint sectionId)
        {
            switch (sectionId)
            {
                case FDT_ID_FDT:
                    return FDTType.FDT_FDT;
                case FDT_ID_FLASHSTRAP:
                    return FDTType.FDT_FLASHSTRAP;
                case FDT_ID_FIRMWARE:
                    return FDTType.FDT_FIRMWARE;
                case FDT_ID_CODEPLUG:
                    return FDTType.FDT_CODEPLUG;
                case FDT_ID_FLASHPACKS:
                    return FDTType.FDT_FLASHPACKS;
                case FDT_ID_KEYS:
                    return FDTType.FDT_KEYS;
                case FDT_ID_LOGGING_DATA:
                    return FDTType.FDT_LOG;
                case FDT_ID_RELEASE_INFO:
                    return FDTType.FDT_RELEASEINFO;
                case FDT_ID_BAD_RECORD:
                    return FDTType.FDT_BADRECORD;
                case FDT_ID_DUMMY: 
                    return FDTType.FDT_FWMETA;
                default:
                    return FDTType.FDT_FDT;
            }
        }

        public FDTState StatetoUnitState(byte state)
        {
            switch (state)
            {
                case AREA_READY:
                    return FDTState.FDT_READY;
                case AREA_CORRUPTED:
                    return FDTState.FDT_CORRUPTED;
                case AREA_DELETED:
                    return FDTState.FDT_DELETED;
                case AREA_UPDATED:
                    return FDTState.FDT_UPDATED;
                default:
                    return FDTState.FDT_CORRUPTED;
            }
        }

        /// <summary>
        /// Types without a tag here, such as FDT_FWMETA, are written as 0. That 0 then reads back
        /// as FDT_BADRECORD, so those types do not round-trip.
        /// </summary>
        public uint UnitTypetoSectionID(FDTType type)
        {
            switch (type)
            {
                case FDTType.FDT_FDT:
                    return FDT_ID_FDT;
                case FDTType.FDT_FLASHSTRAP:
                    return FDT_ID_FLASHSTRAP;
                case FDTType.FDT_FIRMWARE:
                    return FDT_ID_FIRMWARE;
                case FDTType.FDT_KEYS:
                    return FDT_ID_KEYS;
                case FDTType.FDT_CODEPLUG:
                    return FDT_ID_CODEPLUG;
                case FDTType.FDT_FLASHPACKS:
                    return FDT_ID_FLASHPACKS;
                case FDTType.FDT_LOG:
                    return FDT_ID_LOGGING_DATA;
                case FDTType.FDT_RELEASEINFO:
                    return FDT_ID_RELEASE_INFO;
                default:
                    return FDT_ID_BAD_RECORD;
            }
        }

        /// <summary>
        /// Unlisted states, FDT_UNINITIAL among them, are written as AREA_READY.
        /// </summary>
        public byte UnitStatetoState(FDTState state)
        {
            switch (state)
            {
                case FDTState.FDT_READY:
                    return AREA_READY;
                case FDTState.FDT_CORRUPTED:
                    return AREA_CORRUPTED;
                case FDTState.FDT_DELETED:
                    return AREA_DELETED;
                case FDTState.FDT_UPDATED:
                    return AREA_UPDATED;
                default:
                    return AREA_READY;
            }
        }


        /// <summary>
        /// Uses the same two-step lookup as IsFDTSupportedbyCPRange and returns the Address of the
        /// single matching map entry. It returns 0 for an unknown model, an unmatched version or a
        /// missing entry, and callers cannot tell that 0 from a real address 0.
        /// </summary>
        public uint GetStartAddress(FDTType type, ushort modeltype, string version)
        {
            string memMapID = string.Empty;
            TetraRadioModelInfo radioModel = CommConfigManager.Instance.GetModel(modeltype);

            if (radioModel == null)
            {
                return 0;
            }

            foreach (MemMapVersionMapRecord memMapVersionMapRecord in CommConfigManager.Instance.MemMapVersionMapConfigTable.RecordsList)
            {
                if (radioModel.UniqueModelNumber.ToLowerInvariant() == memMapVersionMapRecord.ModelNumber.ToLowerInvariant() && TetraUtil.InVersionRange(version, memMapVersionMapRecord.CPRange))
                {
                    memMapID = memMapVersionMapRecord.MemMapID;
                    break;
                }
            }

            if (string.IsNullOrEmpty(memMapID))
            {
                return 0;
            }

            string section = MapKey(type);

            foreach (MemMapRecord memMapRecord in CommConfigManager.Instance.MemMapConfigTable.RecordsList)
            {
                if (memMapRecord.MemMapID == memMapID && memMapRecord.MapDefinition.ContainsKey(section) && memMapRecord.MapDefinition[section].Count == 1)
                {
                    return Convert.ToUInt32(memMapRecord.MapDefinition[section][0].Address);
                }
            }

            return 0;
        }

        /// <summary>
        /// Same lookup as GetStartAddress, but takes the entry's Size. It returns 0 on any miss.
        /// </summary>
        public uint GetSize(FDTType type, ushort modeltype, string version)
        {
            string memMapID = "";
            TetraRadioModelInfo radioModel = CommConfigManager.Instance.GetModel(modeltype);

            if (radioModel == null)
            {
                return 0;
            }

            foreach (MemMapVersionMapRecord memMapVersionMapRecord in CommConfigManager.Instance.MemMapVersionMapConfigTable.RecordsList)
            {
                if (radioModel.UniqueModelNumber.ToLowerInvariant() == memMapVersionMapRecord.ModelNumber.ToLowerInvariant() && TetraUtil.InVersionRange(version, memMapVersionMapRecord.CPRange))
                {
                    memMapID = memMapVersionMapRecord.MemMapID;
                    break;
                }
            }

            if (string.IsNullOrEmpty(memMapID))
            {
                return 0;
            }
            
            string section = MapKey(type);

            foreach (MemMapRecord memMapRecord in CommConfigManager.Instance.MemMapConfigTable.RecordsList)
            {
                if (memMapRecord.MemMapID == memMapID && memMapRecord.MapDefinition.ContainsKey(section) && memMapRecord.MapDefinition[section].Count == 1)
                {
                    return Convert.ToUInt32(memMapRecord.MapDefinition[section][0].Size);
                }
            }
            
            return 0;
        }

        /// <summary>
        /// Fills every record field except flags and fdtState, which keep whatever the record
        /// already held. Address and size are looked up with the unit's CPVersion, while the
        /// version text uses Version. On null input it only logs and leaves the record unchanged.
        /// </summary>
        public void UnittoRec(FDTUnit fdtUnit, FDTRecord fdtRec)
        {

            if (null == fdtUnit || null == fdtRec)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("FDTBase::UnittoRec: Input Parameters are not initialized.");
                return;
            }

            fdtRec.sectionId = UnitTypetoSectionID(fdtUnit.FdtType);
            fdtRec.state = UnitStatetoState(fdtUnit.State);

            // X4 on a ushort always yields exactly four hex digits, which RECtoUnit depends on
            // when it reads them back. For example, ModelType 0x1A2 with Version "0001" gives
            // "01A2.0001", nine bytes followed by seven zeros. Text longer than 16 bytes is cut
            // off.
            string verName = string.Format("{0:X4}.{1}", fdtUnit.ModelType, fdtUnit.Version);
            byte[] verNameBytes = CodepageUtil.GetEncoding(1252).GetBytes(verName);

            // The record may be reused, as InitializefdtTable does, so clearing it first keeps a
            // shorter name from inheriting tail bytes of the previous one.
            Array.Clear(fdtRec.versionName, 0, fdtRec.versionName.Length);
            Array.Copy(verNameBytes, fdtRec.versionName, Math.Min(fdtRec.versionName.Length, verNameBytes.Length));

            fdtRec.startAddress = GetStartAddress(fdtUnit.FdtType, fdtUnit.ModelType, fdtUnit.CPVersion);
            fdtRec.size = GetSize(fdtUnit.FdtType, fdtUnit.ModelType, fdtUnit.CPVersion);

            // Reserved returns the unit's internal array, so the bytes are cloned and then copied,
            // truncated or zero-padded to the record's 32 bytes.
            byte[] reserved = (byte[])fdtUnit.Reserved.Clone();

            Array.Clear(fdtRec.reserved, 0, fdtRec.reserved.Length);
            Array.Copy(reserved, fdtRec.reserved, Math.Min(fdtRec.reserved.Length, reserved.Length));
        }

        /// <summary>
        /// Reverses UnittoRec, but StartAddress and Size are taken from the record itself rather
        /// than from the configuration. CPVersion becomes "0000" because the record does not store
        /// it.
        /// </summary>
        public void RECtoUnit(FDTRecord fdtRec, FDTUnit fdtUnit)
        {
            if (null == fdtRec || null == fdtUnit)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("FDTBase::RECtoUnit: Input Parameters are not initialized.");
                return;
            }

            fdtUnit.FdtType = SectionIDtoUnitType(fdtRec.sectionId);
            fdtUnit.State = StatetoUnitState(fdtRec.state);

            // Code page 1252 is single-byte, so the 16 bytes decode to 16 characters, trailing
            // zero bytes becoming '\0'.
            string strName = CodepageUtil.GetEncoding(1252).GetString(fdtRec.versionName);

            // Every record was written by UnittoRec as "MMMM.version", with MMMM being the model
            // type in four hex digits; the table's own model type is not read back.
            if (fdtRec.sectionId != FDT_ID_FDT)
            {
                // If the first four characters are not hex, ModelType keeps whatever value the
                // unit already had.
                ushort modelType = 0;
                if (ushort.TryParse(strName.Substring(0, 4).Trim(), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out modelType))
                {
                    fdtUnit.ModelType = modelType;
                }
            }
            // Starts at offset 5, just past the four digits and the dot, then removes spaces and
            // the '\0' padding. For example, "01A2.0001" with seven zero bytes gives "0001".
            fdtUnit.Version = strName.Substring(0 + 4 + 1, (int)CPVersion.GetStringMaxLength()).Trim().Trim(new char[] { '\0' });

            fdtUnit.CPVersion = "0000";

            fdtUnit.StartAddress = fdtRec.startAddress;
            fdtUnit.Size = fdtRec.size;

            // Reserved returns the unit's own array, so this clears and fills the unit's storage
            // in place without going through the setter.
            Array.Clear(fdtUnit.Reserved, 0, fdtUnit.Reserved.Length);
            Array.Copy(fdtRec.reserved, 0, fdtUnit.Reserved, 0, Math.Min(fdtUnit.Reserved.Length, fdtRec.reserved.Length));
        }

        /// <summary>
        /// Returns false before Init. If the cache is already loaded it returns true with no radio
        /// traffic. Otherwise it makes one DoReadFDT call. A failed read leaves the old list and
        /// _hasRead as they were, so the next caller tries again.
        /// </summary>
        public bool ReadData()
        {
            if (false == _Init)
            {
                return false;
            }

            if (null == _seqMgr)
            {
                return false;
            }

            if (_hasRead)
            {
                return true;
            }

            byte[] dataResponse = null;
            CommRC rc = _seqMgr.DoReadFDT(out dataResponse);

            if (rc == CommRC.NO_ERROR)
            {
                _FDTRecordList.Clear();
                int index = 0;

                // An empty table comes back as no data: no records, which GetState takes as a
                // missing table.
                while (dataResponse != null && index < dataResponse.Length)
                {
                    // A trailing partial record is dropped. For example, 130 bytes yield two
                    // records (128 bytes) and the last 2 bytes are ignored.
                    if (dataResponse.Length < index + FDTRecord.FDTRecordSize)
                    {
                        break;
                    }

                    FDTRecord fdtRec = new FDTRecord();

                    // Big-endian: the bytes 00 00 10 00 give 0x1000, which is 4096.
                    fdtRec.sectionId = (uint)(dataResponse[index] << 24 | dataResponse[index + 1] << 16 | dataResponse[index + 2] << 8 | dataResponse[index + 3]);
                    index += 4;

                    fdtRec.startAddress = (uint)(dataResponse[index] << 24 | dataResponse[index + 1] << 16 | dataResponse[index + 2] << 8 | dataResponse[index + 3]);
                    index += 4;

                    fdtRec.size = (uint)(dataResponse[index] << 24 | dataResponse[index + 1] << 16 | dataResponse[index + 2] << 8 | dataResponse[index + 3]);
                    index += 4;

                    // Flags take two big-endian bytes, then fdtState and state one byte each, at
                    // offsets 12, 14 and 15.
                    fdtRec.flags = (ushort)(dataResponse[index] << 8 | dataResponse[index + 1]);
                    index += 2;

                    fdtRec.fdtState = dataResponse[index];
                    index += 1;

                    fdtRec.state = dataResponse[index];
                    index += 1;

                    Array.Copy(dataResponse, index, fdtRec.versionName, 0, fdtRec.versionName.Length);
                    index += fdtRec.versionName.Length;

                    Array.Copy(dataResponse, index, fdtRec.reserved, 0, fdtRec.reserved.Length);
                    index += fdtRec.reserved.Length;

                    _FDTRecordList.Add(fdtRec);
                }
                _hasRead = true;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Packs the record in the same layout ReadData parses, sends it with DoWriteFDT, and
        /// returns true only on NO_ERROR. It needs Init but not a loaded cache.
        /// </summary>
        public bool WriteData(FDTRecord fdtRec)
        {
            if (null == fdtRec)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("FDTBase::WriteData: Input Parameters are not initialized.");
                return false;
            }

            if (false == _Init)
            {
                return false;
            }

            if (null == _seqMgr)
            {
                return false;
            }

            byte[] dataRequest = new byte[64];
            byte[] tempArray;

            int index = 0;

            // BitConverter gives bytes in host order. Reversing them produces big-endian on a
            // little-endian host, which is the order ReadData expects.
            tempArray = BitConverter.GetBytes(fdtRec.sectionId);
            Array.Reverse(tempArray);
            Array.Copy(tempArray, 0, dataRequest, index, tempArray.Length);
            index += tempArray.Length;

            tempArray = BitConverter.GetBytes(fdtRec.startAddress);
            Array.Reverse(tempArray);
            Array.Copy(tempArray, 0, dataRequest, index, tempArray.Length);
            index += tempArray.Length;

            tempArray = BitConverter.GetBytes(fdtRec.size);
            Array.Reverse(tempArray);
            Array.Copy(tempArray, 0, dataRequest, index, tempArray.Length);
            index += tempArray.Length;

            tempArray = BitConverter.GetBytes(fdtRec.flags);
            Array.Reverse(tempArray);
            Array.Copy(tempArray, 0, dataRequest, index, tempArray.Length);
            index += tempArray.Length;

            // After the 12 bytes of IDs, address and size and the 2 bytes of flags, the two state
            // bytes sit at offsets 14 and 15. versionName then fills 16 to 31 and reserved fills
            // 32 to 63.
            dataRequest[index] = fdtRec.fdtState;
            dataRequest[index + 1] = fdtRec.state;
            index += 2;

            Array.Copy(fdtRec.versionName, 0, dataRequest, index, fdtRec.versionName.Length);
            index += fdtRec.versionName.Length;

            Array.Copy(fdtRec.reserved, 0, dataRequest, index, fdtRec.reserved.Length);

            CommRC rc = CommRC.NO_ERROR;
            // If the write fails, the cache is left untouched and still shows the section's
            // previous contents.
            rc = _seqMgr.DoWriteFDT(dataRequest);

            // The cache is patched only if it was already loaded. Every record with the same
            // section id is updated, in case there are duplicates; a section the cache lacks is
            // added first, as the radio adds it.
            if (CommRC.NO_ERROR == rc && _hasRead)
            {
                if (!_FDTRecordList.Exists(record => record.sectionId == fdtRec.sectionId))
                {
                    // Only sectionId is set here. The loop below copies in the rest of the fields.
                    _FDTRecordList.Add(new FDTRecord { sectionId = fdtRec.sectionId });
                }
                for (int i = 0; i < _FDTRecordList.Count; i++)
                {
                    if (fdtRec.sectionId == _FDTRecordList[i].sectionId)
                    {
                        _FDTRecordList[i].startAddress = fdtRec.startAddress;
                        _FDTRecordList[i].size = fdtRec.size;
                        _FDTRecordList[i].flags = fdtRec.flags;
                        _FDTRecordList[i].fdtState = fdtRec.fdtState;
                        _FDTRecordList[i].state = fdtRec.state;
                        Array.Copy(fdtRec.versionName, 0, _FDTRecordList[i].versionName, 0, fdtRec.versionName.Length);
                        Array.Copy(fdtRec.reserved, 0, _FDTRecordList[i].reserved, 0, fdtRec.reserved.Length);
                    }
                }
            }
            return (CommRC.NO_ERROR == rc);
        }

        /// <summary>
        /// A second call returns true and ignores the new sequence manager. If doRead is set and
        /// the read fails, the method returns false but _Init stays true, so later calls read
        /// lazily.
        /// </summary>
        public bool Init(TetraPhysicalAddressSeqMgr seqMgr, bool doRead)
        {
            if (true == _Init)
            {
                return true;
            }

            if (null == seqMgr)
            {
                return false;
            }

            _seqMgr = seqMgr;
            _Init = true;

            if (doRead)
            {
                if (false == ReadData())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Copies the first cached record whose ID maps to type. A missing section still returns
        /// NO_ERROR, with FDT_UNINITIAL and default versions, so callers must check State. That
        /// path leaves StartAddress, Size and Reserved untouched.
        /// </summary>
        public CommRC ReadUnit(FDTType type, FDTUnit fdtUnit)
        {
            if (null == fdtUnit)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("FDTBase::ReadUnit: Input Parameters are not initialized.");
                return CommRC.INVALID_PARAMETER;
            }

            if (false == _Init)
            {
                return CommRC.NOT_INITIALIZED;
            }

            if (false == _hasRead)
            {
                if (false == ReadData())
                {
                    return CommRC.READ_FDT_ERROR;
                }
            }

            for (int i = 0; i < _FDTRecordList.Count; i++)
            {
                if (SectionIDtoUnitType(_FDTRecordList[i].sectionId) == type)
                {
                    RECtoUnit(_FDTRecordList[i], fdtUnit);
                    return CommRC.NO_ERROR;
                }
            }
            fdtUnit.FdtType = type;
            fdtUnit.State = FDTState.FDT_UNINITIAL;
            fdtUnit.ModelType = 0;

            fdtUnit.CPVersion = "0000";
            fdtUnit.Version = "0000";

            return CommRC.NO_ERROR;
        }
        
        /// <summary>
        /// The outputs are preset so that a missing section returns NO_ERROR with FDT_UNINITIAL,
        /// address 0 and size 0. Here the state comes from the record's fdtState byte, not from
        /// state.
        /// </summary>
        public CommRC ReadUnitAddress(FDTType type, out FDTState state, out uint address, out uint size)
        {
            state = FDTState.FDT_UNINITIAL;
            address = 0;
            size = 0;

            if (false == _Init)
            {
                return CommRC.NOT_INITIALIZED;
            }

            if (false == _hasRead)
            {
                if (false == ReadData())
                {
                    return CommRC.READ_FDT_ERROR;
                }
            }

            for (int i = 0; i < _FDTRecordList.Count; i++)
            {
                if (SectionIDtoUnitType(_FDTRecordList[i].sectionId) == type)
                {
                    state = StatetoUnitState(_FDTRecordList[i].fdtState);
                    address = _FDTRecordList[i].startAddress;
                    size = _FDTRecordList[i].size;
                    return CommRC.NO_ERROR;
                }
            }

            return CommRC.NO_ERROR;
        }

        /// <summary>
        /// Writes the given unit's record, then records for firmware, codeplug, flashpacks and
        /// flashstrap with default versions. It reuses one record and stops at the first failed
        /// write.
        /// </summary>
        public bool InitializefdtTable(FDTUnit fdtUnit)
        {
            if (null == fdtUnit)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("FDTBase::InitializefdtTable: Input Parameters are not initialized.");
                return false;
            }
            bool result = true;

            FDTRecord fdtRec = new FDTRecord();
            UnittoRec(fdtUnit, fdtRec);
            if (false == WriteData(fdtRec))
            {
                result = false;
            }

            if (result)
            {
                // Changes the caller's unit in place. After full success it ends as FDT_FLASHSTRAP
                // with version "0001".
                fdtUnit.FdtType = FDTType.FDT_FIRMWARE;
                fdtUnit.Version = DEFAULT_INIT_FDT_VERSION;
                UnittoRec(fdtUnit, fdtRec);
                if (false == WriteData(fdtRec))
                {
                    result = false;
                }
            }

            if (result)
            {
                fdtUnit.FdtType = FDTType.FDT_CODEPLUG;
                fdtUnit.Version = DEFAULT_INIT_FDT_VERSION;
                UnittoRec(fdtUnit, fdtRec);
                if (false == WriteData(fdtRec))
                {
                    result = false;
                }
            }

            if (result)
            {
                fdtUnit.FdtType = FDTType.FDT_FLASHPACKS;
                fdtUnit.Version = DEFAULT_FLASHPACK_VERSION;
                UnittoRec(fdtUnit, fdtRec);
                if (false == WriteData(fdtRec))
                {
                    result = false;
                }
            }

            if (result)
            {
                fdtUnit.FdtType = FDTType.FDT_FLASHSTRAP;
                fdtUnit.Version = DEFAULT_FLASHSTRAP_VERSION;
                UnittoRec(fdtUnit, fdtRec);
                if (false == WriteData(fdtRec))
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Writes one record for any type, FDT_FDT included, without the table setup that WriteUnit
        /// performs for FDT_FDT.
        /// </summary>
        public CommRC WriteUnitForTestFdt(FDTUnit fdtUnit)
        {
            if (null == fdtUnit)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("FDTBase::WriteUnit: Input Parameters are not initialized.");
                return CommRC.INVALID_PARAMETER;
            }

            if (false == _Init)
            {
                return CommRC.NOT_INITIALIZED;
            }
            CommRC ret = CommRC.NO_ERROR;

            FDTRecord fdtRec = new FDTRecord();
            UnittoRec(fdtUnit, fdtRec);
            if (false == WriteData(fdtRec))
            {
                ret = CommRC.WRITE_FDT_ERROR;
            }

            return ret;

        }

        /// <summary>
        /// An FDT_FDT unit rebuilds the table's base sections through InitializefdtTable, and a
        /// failure there is reported as NOT_INITIALIZED. Any other type writes just its own record
        /// and reports WRITE_FDT_ERROR on failure.
        /// </summary>
        public CommRC WriteUnit(FDTUnit fdtUnit)
        {
            if (null == fdtUnit)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("FDTBase::WriteUnit: Input Parameters are not initialized.");
                return CommRC.INVALID_PARAMETER;
            }

            if (false == _Init)
            {
                return CommRC.NOT_INITIALIZED;
            }
            CommRC ret = CommRC.NO_ERROR;


            if (fdtUnit.FdtType == FDTType.FDT_FDT)
            {
                if (false == InitializefdtTable(fdtUnit))
                {
                    ret = CommRC.NOT_INITIALIZED;
                }
            }
            else
            {
                FDTRecord fdtRec = new FDTRecord();
                UnittoRec(fdtUnit, fdtRec);
                if (false == WriteData(fdtRec))
                {
                    ret = CommRC.WRITE_FDT_ERROR;
                }
            }

            return ret;
        }

        /// <summary>
        /// Before Init, and on a failed read, the state stays FDTTABLE_UNSUPPORT. An empty table
        /// counts as corrupted.
        /// </summary>
        public CommRC GetState(ref FDTTableState state)
        {
            state = FDTTableState.FDTTABLE_UNSUPPORT;
            if (false == _Init)
            {
                return CommRC.NOT_INITIALIZED;
            }

            FDTRecord fdtRec = null;

            if (false == _hasRead)
            {
                if (false == ReadData())
                {
                    state = FDTTableState.FDTTABLE_UNSUPPORT;
                    return CommRC.READ_FDT_ERROR;
                }
            }

            state = FDTTableState.FDTTABLE_INTEGRITY;
            if (_FDTRecordList.Count == 0)
            {
                state = FDTTableState.FDTTABLE_CORRUPTED;
            }
            else
            {
                // A non-ready firmware, codeplug or flashpacks section gives
                // HAS_CORRUPTED_SECTION. A non-ready FDT section, including any unknown ID, gives
                // CORRUPTED and ends the scan. Other sections are not checked. For example,
                // firmware in state 0x01 with FDT in state 0x00 gives
                // FDTTABLE_HAS_CORRUPTED_SECTION.
                for (int i = 0; i < _FDTRecordList.Count; i++)
                {
                    fdtRec = _FDTRecordList[i];

                    if (StatetoUnitState(fdtRec.state) != FDTState.FDT_READY)
                    {
                        switch (SectionIDtoUnitType(fdtRec.sectionId))
                        {
                            case FDTType.FDT_FIRMWARE:
                            case FDTType.FDT_CODEPLUG:
                            case FDTType.FDT_FLASHPACKS:
                                state = FDTTableState.FDTTABLE_HAS_CORRUPTED_SECTION;
                                break;
                            case FDTType.FDT_FDT:
                                // FDT is corrupted.
                                state = FDTTableState.FDTTABLE_CORRUPTED;
                                break;
                        }
                        if (FDTTableState.FDTTABLE_CORRUPTED == state)
                        {
                            break;
                        }
                    }
                }
            }

            return CommRC.NO_ERROR;
        }
    }

	/// <summary>
	/// Caller-side view of one table section, converted to and from FDTRecord by UnittoRec and
	/// RECtoUnit. The defaults match what ReadUnit reports for a missing section.
	/// </summary>
	public class FDTUnit
	{
		public const int    FDT_RESERVED_SIZE   = 32;
		public const string FDT_DEFAULT_VERSION = "0001";

		private byte[]  _reserved;

		public FDTUnit()
		{
			FdtType    = FDTType.FDT_FDT;
			State      = FDTState.FDT_UNINITIAL;
			ModelType  = 0;
			CPVersion  = "0000";
			Version    = "0000";
			_reserved  = new byte[FDT_RESERVED_SIZE];

			Array.Clear(_reserved, 0, _reserved.Length);
		}

		public FDTType  FdtType     { get; set; }
		public FDTState State       { get; set; }
		public ushort   ModelType   { get; set; }
		public string   CPVersion   { get; set; }
		public string   Version     { get; set; }
		public uint     StartAddress { get; set; }
		public uint     Size { get; set; }
		/// <summary>
		/// The getter returns the internal 32-byte array itself, so callers can change it in place.
		/// The setter copies at most 32 bytes and zero-fills the rest.
		/// </summary>
		public byte[]   Reserved
		{
			// The lock only keeps the setter's clear-and-copy from interleaving with other
			// accesses to this property; the other properties are not locked.
			get { lock (this) { return _reserved; } }
			set
			{
				lock (this)
				{
					Array.Clear(_reserved, 0, _reserved.Length);
					Array.Copy(value, 0, _reserved, 0, Math.Min(_reserved.Length, value.Length));
				}
			}
		}
	}

	/// <summary>
	/// Plain holder of a radio's CP version, unique model number, model type and serial number.
	/// </summary>
	public class FDTParams
	{
        public string cpVersion { get; set; }
        public string uniqueModelNumber { get; set; }
		public UInt16 modelType	   { get; set; }
        public string serialNumber { get; set; }
	};
}
