/*
 * Declares the operations a caller can run on a connected radio: queries that return identifiers,
 * versions, capability flags and status values; commands that change mode, reset or update
 * settings; file, NAND/FTL and language pack transfers; change discovery and codeplug reads
 * grouped by partition, ISH type or type/id pair; and session calls keyed by 16-bit session IDs.
 * MaxDataTransferSize is the only settable property. Long-running calls take an
 * IProgressIndicator, which is optional on the file, NAND and header-based read methods. Several
 * methods also return results through out parameters, such as radioFilePath or the session values
 * of ComponentSession.
 */
#region Using Directives

using System.Collections.Generic;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.Rcmp;
using System;
using Pritatro.Common.Communication.CommonFile;
using System.IO;
using Pritatro.Common.Communication.Pba;

#endregion

namespace Pritatro.Common.Communication.IshHandler
{
    public interface IRadioCommand
    {
        /// <summary>
        /// communication packet size, the maximum length of transfer data
        /// </summary>
        int MaxDataTransferSize { get; set; }

        /// <summary>
        /// Read-only, unlike MaxDataTransferSize, so callers can check it but cannot change it
        /// through this interface.
        /// </summary>
        bool IsCommonFileCrcBigEndian { get; }

        /// <summary>
        /// Serial numbers, UUID and physical serial come back as raw bytes, while model number and
        /// versions come back as strings, so callers format the byte results themselves.
        /// </summary>
        byte[] QueryRadioSerialNumber();

        byte[] QueryProductSerialNumber();

        byte[] QueryRemoteSerialNumber();

        string QueryRadioModelNumber();

        byte[] QueryRadioUUID();

        byte[] QueryRadioPhysicalSerialNumber();

        /// <summary>
        /// The date, update status and region queries each return one byte.
        /// </summary>
        byte QueryRadioSMADate();

        byte QueryRadioWarrantyDate();

        byte QueryRadioUpdateStatus();

        uint QueryRadioAvailableMemory();

        bool IsLowBattery();

        bool IsDualBoard();

        bool Is32MPlatform();

        byte QueryRadioRegion();

        /// <summary>
        /// Addresses an ISH item by partition, type, id and offset, the same addressing
        /// QueryBanditEEPROMByIsh uses but without a length.
        /// </summary>
        byte QueryRadioRegionByIsh(byte partition, ushort type, ushort id, ushort offset);

        string QuerySoftwareVersion();

        string QueryPsdtVersion();

        string QueryBootloaderVersion();

        string QueryL3BootloaderVersion();

        string QueryConfigurationVersion();

        string QueryKernelVersion();

        string QuerySecurityVersion();

        string QueryRepeaterMacAddress();

        /// <summary>
        /// Both MAC address queries are selected by a MacAddressPort value and return the address
        /// as a string.
        /// </summary>
        string GetWLANMacAddress(MacAddressPort port);

        string GetMacAddressByPort(MacAddressPort port);

        bool IsDspCapabilityEnabled(); 

        bool IsDTPCapabilityEnabled();

        PasswordStatus QueryPasswordStatus();

        bool IsWirelineAvailable();

        FPGAStatus QueryFPGAControllerStatus();

        FPGAStatus QueryFPGAWirelineStatus();

        string QueryFPGAControllerAlternativeVersion();

        string QueryFPGAControllerFactoryVersion();

        string QueryFPGAControllerActiveVersion();

        string QueryFPGAWirelineAlternativeVersion();

        string QueryFPGAWirelineFactoryVersion();

        string QueryFPGAWirelineActiveVersion();

        /// <summary>
        /// If no family is passed, the MODEL_STCIP_ASTRO type id cast to ProductFamily is used.
        /// </summary>
        byte QuerySecurityCapability(ProductFamily family = (ProductFamily)ProgrammingModelLibBaseTypeId.MODEL_STCIP_ASTRO);

        SecureConnectionInfo QueryIPandPort();

        /// <summary>   Query information in the [EEPROM] ISH item. </summary>
        ///
        /// <exception cref="CommonCommunicationErrorCode.COMMON_P2KMESSAGE_QUERYICIDINFO_LENGTH_FORMAT"> </exception>
        /// <exception cref="CommonCommunicationErrorCode.COMMON_P2KMESSAGE_WRITEICIDINFO_LENGTH_FORMAT">  </exception>
        /// <exception cref="CommonCommunicationErrorCode.COMMON_P2KMESSAGE_ERASEICIDINFO_LOCATION_ERROR"> </exception>
        ///
        /// <param name="partition">
        /// <para> ISH partition ID: 0 = ROM,
        ///                          1 = EEPROM.</para>
        /// </param>
        /// <param name="type">     <para> ISH item type ID, typically [2] = BOOT, [3] = PROGRAM. </para> </param>
        /// <param name="id">       <para> ISH item ID, it MUST be equal to type ID 0. </para> </param>
        /// <param name="length">   <para> Maximum length of information expected. </para> </param>
        /// <param name="offset">   <para> Start offset of the ISH item data content. </para> </param>
        ///
        /// <returns>   ISH item data within length limit, or NULL on unsuccessful. </returns>
        byte[] QueryBanditEEPROMByIsh(byte partition, ushort type, ushort id, ushort length, ushort offset);

        string QueryTanapaNumber();


        bool IsCLLCapable();
        /// <summary>
        /// Updates the progress.
        /// </summary>
        /// <param name="status">The programming status.</param>
        bool UpdateProgrammingStatus(ProgrammingStatus status, UInt16 sessionID);

        /// <summary>
        /// Reset and erase are both aimed at one FPGA chosen by FpgaOperationID.
        /// </summary>
        void SendFPGAReset(FpgaOperationID fpgaID);

        void SendFPGAErase(FpgaOperationID fpgaID);

        /// <summary>
        /// The data argument may be left out, in which case null is passed with the entry byte.
        /// </summary>
        void EnterProgramMode(byte entry, byte[] data = null);

        void ResetRadio();

        void EnterBootMode();

        void RadioUpdateControl(UpdateControlAction action, int readTimeout = -1);

        void UpdateMACAddress(byte[] macAddress);

        void UnlockISHPartition(byte partition);

        /// <summary>
        /// Returns the same PasswordStatus type as QueryPasswordStatus, so both results can be
        /// handled by the same checks.
        /// </summary>
        PasswordStatus ValidateLocalPassword(string password);

        void BundleQueryInfo(ICollection<RcmpBaseMessage> rcmpMessages);

        void SyncDateTime();

        void UpdateProductSerialNumber(byte[] serailNumber);

        void UpdateSerialNumber(byte[] serailNumber);

        void FactoryReset();

        void EnrollCertificate(CertificateManagementCertificateType certificateType);

        byte[] ReadCMFESN();

        void EraseCertificateCN();
        
        void ConnectToWiFiAccessPoint(byte[] ssid, byte[] password, byte securityType);

        bool IsNTPConfigured();

        void ConfigureNTP(byte[] firstNTPServer, byte[] secondNTPServer);

        /// <summary>
        /// Returns the challenge as raw bytes; UnkillRadio below likewise takes its authentication
        /// value as bytes.
        /// </summary>
        byte[] ReadUnkillChallengeValue();

        void UnkillRadio(byte[] authenticationValue);

        void EnterTestMode();

        // R02.00 PCR
        void UpdateIMEType(byte ime);

        /// <summary>
        /// The date code is passed as raw bytes together with a 16-bit source value.
        /// </summary>
        void UpdateDateCode(byte[] datecode, UInt16 source);

        //    FileListItemStruct object in defFilesAndDirs.cs
        List<FileListItemStruct> ListDirectoryContents(UInt16 PartitionID, String directoryPath);

        //   get object size.
        long GetFileOrDirSize(UInt16 PartitionID, String fileOrDirectoryPath);

        /// <summary>
        /// The file content is returned in memory as a MemoryStream, so large files are held whole
        /// by the caller.
        /// </summary>
        MemoryStream FileRead(UInt16 filePartition, String filePath, IProgressIndicator progressIndicator = null);

        /// <summary>
        /// Accepts any Stream as input; isFileCompressed defaults to false when omitted.
        /// </summary>
        void FileWrite(UInt16 FilePartition, String FileName, Stream File, IProgressIndicator progressIndicator = null, Boolean isFileCompressed = false);

        void FileDelete(UInt16 FilePartition, String FileName);

        void FileCreate(UInt16 FilePartition, String FileName);

        // delete files format (defFilesAndDirs.cs ->FileMessage_DeleteContent struct)
        void DeleteFilesOrDirectory(UInt16 PartitionID, List<String> filePaths);

        // NAND may be FTL
        // split for factory spec version 1.2
        void NandWrite(UInt16 Partition_ID, MemoryStream Data, UInt32 OptionFlag, UInt32 Start_ID, UInt32 End_ID, IProgressIndicator progressIndicator = null);

        /// <summary>
        /// Takes exactly the same parameters as NandWrite: partition, data, option flag and a
        /// Start_ID to End_ID range.
        /// </summary>
        void FtlWrite(UInt16 Partition_ID, MemoryStream Data, UInt32 OptionFlag, UInt32 Start_ID, UInt32 End_ID, IProgressIndicator progressIndicator = null);

        /// <summary>
        /// Uses the same partition, option flag and ID range as the write methods but carries no
        /// data.
        /// </summary>
        void NandDelete(UInt16 Partition_ID, UInt32 OptionFlag, UInt32 Start_ID, UInt32 End_ID, IProgressIndicator progressIndicator = null);

        uint GetAvailabeSpaceForLanguagePack();

        List<PcrLanguagePackInfo> ReadLanguagePackInfo();

        LanguagePackData ReadLanguagePackData();

        void DeleteLanguagePack(string languagePackID, bool bigEndianForPackID);

        /// <summary>
        /// The packet size is given per call as maxXcmpPacketSize rather than taken from
        /// MaxDataTransferSize.
        /// </summary>
        void WriteLanguagePack(PcrLanguagePackInfo languagePack, int maxXcmpPacketSize, bool bigEndianForPackID, IProgressIndicator progressIndicator);

        List<TTSLanguagePackInfo> ReadTTSLanguagePackInfo();

        LanguagePackData ReadTTSLanguagePackData();

        void DeleteTTSLanguagePack(string languagePackID, bool bigEndianForPackID);

        /// <summary>
        /// The byte order of the pack ID is chosen per call through bigEndianForPackID, also on the
        /// matching delete method.
        /// </summary>
        void WriteTTSLanguagePack(TTSLanguagePackInfo languagePack, int maxXcmpPacketSize, bool bigEndianForPackID, IProgressIndicator progressIndicator);

        /// <summary>
        /// Both the performed actions and the current session ID come back through out parameters.
        /// </summary>
        void ComponentSession(UInt16 actions, UInt16 sessionID, out ushort performedActions, out ushort currentSessionId);

        /// <summary>
        /// Each change discovery method also returns a radioFilePath through an out parameter,
        /// alongside the list of discovered changes.
        /// </summary>
        List<TypeLevelChangeDiscovery> TypeLevelChangeDiscoveryOfTypes(IEnumerable<ushort> ishTypes, out string radioFilePath, IProgressIndicator progressIndicator);

        List<TypeLevelChangeDiscovery> TypeLevelChangeDiscoveryInPartitions(IEnumerable<ushort> ishPartitions, out string radioFilePath, IProgressIndicator progressIndicator);

        List<ItemLevelChangeDiscovery> ItemLevelChangeDiscovery(IEnumerable<XcmpComponentTypeIdPair> typeIdPairs, out string radioFilePath, IProgressIndicator progressIndicator);

        List<ItemLevelChangeDiscovery> ItemLevelChangeDiscoveryInPartitions(IEnumerable<ushort> ishPartitions, out string radioFilePath, IProgressIndicator progressIndicator);

        /// <summary>
        /// Reads selected by partitions or by ISH types return a PbaObject without a radioFilePath;
        /// only ReadCodeplugItems by type/id pairs also returns one.
        /// </summary>
        PbaObject ReadCodeplugItemsInPartitions(IEnumerable<ushort> partitions, IProgressIndicator progressIndicator);

        PbaObject ReadCodeplugItemsByTypes(IEnumerable<ushort> ishTypes, IProgressIndicator progressIndicator);

        PbaObject ReadCodeplugItems(IEnumerable<XcmpComponentTypeIdPair> items, out string radioFilePath, IProgressIndicator progressIndicator);

        /// <summary>
        /// Progress reporting is optional here, unlike the other codeplug reads.
        /// </summary>
        IshItemCollection ReadItemsByIshHeaders(IEnumerable<IshHeader> ishHeaders, out string radioFilePath, IProgressIndicator progressIndicator = null);

        /// <summary>
        /// Differential reads return an IshItemCollection rather than a PbaObject, selected by
        /// partitions or by ISH types.
        /// </summary>
        IshItemCollection ReadDifferetialCodeplugInPartitions(IEnumerable<ushort> partitions, IProgressIndicator progressIndicator);

        IshItemCollection ReadDifferetialCodeplugByIshTypes(IEnumerable<ushort> ishTypes, IProgressIndicator progressIndicator);

        /// <summary>
        /// Takes both the current and previous session IDs plus a read/write flag, and reports its
        /// outcome as a bool.
        /// </summary>
        bool StartOtapSession(UInt16 currentSessionID, UInt16 previousSessionID, bool isRead);

        /// <summary>
        /// Commit, close and archive calls each identify the session only by its current session
        /// ID.
        /// </summary>
        void CommitOtapSession(UInt16 currentSessionID);

        void CommitWiFiSession(UInt16 currentSessionID);

        /// <summary>
        /// The isNomal flag tells whether the session is being closed in the normal way.
        /// </summary>
        void CloseOtapSession(UInt16 currentSessionID, bool isNomal);

        void CreateArchiveSession(UInt16 currentSessionID);
    }
}
