/*
 * Declares the operations a radio object offers to callers: session handling, reading and writing
 * its image and blocks, file and language pack transfer, certificate enrollment, flashing and
 * erasing memory, and depot services such as serial number, date code and unkill. Many members
 * mirror methods of the sequence manager interfaces but take no session id from the caller. As an
 * IObservable it can also be followed by observers.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.Pba;
using static Pritatro.Common.Communication.Pba.RadioImage;
using Pritatro.Common.Parameters;
using System.Collections.Generic;

namespace Pritatro.Common.Communication
{
    public interface ITorlalioDevice : IObservable
    {
        /// <summary>
        /// Returns the new session's id; CloseSession and the other members take no id, so callers
        /// do not pass it back.
        /// </summary>
        ushort OpenSession(RadioOperation operationType, SessionParameter sessionParameter);

        void CloseSession(bool pendingDeploy);

        void FreeDeviceStatuse(bool closeConnectWithError);

        void Prefetch();

        bool WaitForReady(int timeout);

        void Init(DeviceInfo deviceInfo, RadioOperation operation, IProgressIndicator progressIndicator);

        DeviceInfo DeviceInfo { get; set; }

        ExtendedDeviceInfo ExtendedDeviceInfo { get; set; }

        bool DifferentialWriteCapableRadio { get; set; }

        DeviceInfo ReadDeviceInfo();

        // Update programming status for tranx
        bool UpdateProgrammingStatus(ProgrammingStatus status, ushort sessionID);        
        
        bool Active { get; set; }

        RadioState radioState { get; set; }

        ExtendedDeviceInfo ReadExtendedDeviceInfo();

        /// <summary>
        /// Unlike ISequenceManager.ReadDevice it takes no session id; skippedIshTypes is null when
        /// omitted.
        /// </summary>
        PbaObject ReadDevice(PbaObject referencePba, List<ushort> skippedIshTypes = null);

        /// <summary>
        /// Same generic signature as IIshBlockSupport.ReadBlocks, with the block type chosen by the
        /// caller.
        /// </summary>
        PbaObject ReadBlocks<T>(ICollection<T> blockList);

        // Write PBA to Radio
        PbaObject WriteDevice(PbaObject writePBA, string pcrNewPassword);

        // Force writing all writable blocks on radio, including the blocks that can't be modified in servicing scenario
        void ForceWriteDevice(PbaObject writePBA);

        // Force writing all writable blocks on radio, including the blocks that can't be modified in both servicing scenario and in depot scenario
        void DepotForceWriteDevice(PbaObject writePBA);

        void UpdateSerialNumber(string serialNumber);

        // factory reset
        void FactoryReset();

        /// <summary>
        /// Takes only a timeout, while the two variants below also take network name, password,
        /// security type and two NTP servers.
        /// </summary>
        void EnrollBaseCertificate(int timeout);

        void EnrollAllCertificate(string ssid, string password, byte securityType,
                                  string firstNTPServer, string secondNTPServer, int timeout);

        void EnrollWiFiCertificate(string ssid, string password, byte securityType,
                                   string firstNTPServer, string secondNTPServer, int timeout);

        // Read CMFESN from Radio
        byte[] ReadCMFESN();

        void EraseCertificateCN();
        
        /// <summary>
        /// Takes the same network name, password and security type as the enrollment calls, but no
        /// servers or timeout.
        /// </summary>
        void ConnectToWiFiAccessPoint(string ssid, string password, byte securityType);
        // Read unkill challenge value
        byte[] ReadUnkillChallengeValue();

        // Unkill radio
        void UnkillRadio(byte[] authenticationValue);

        // update radio IME type
        void SendUpdateIMEType(byte ime);
        
        // Update radio datecode
        void SendUpdateDateCode(byte[] datecode, ushort source);

        void CBIProgramme();

        /// <summary>
        /// The output object is passed by reference, so the implementation can fill it or replace
        /// it.
        /// </summary>
        void DeviceControl(DeviceControlInputParams inputParams, ref DeviceControlOutputParams outputParams);

        /// <summary>
        /// Prepare the parameter.
        /// </summary>
        void InitDeviceParams();

        LanguagePackData ReadLanguagePacksInfo();

        List<FileItem> ReadFilesListInDir(FileItem dir);

        FileItem ReadFile(FileItem file);

        /// <summary>
        /// Unlike ICpsFileSequenceManager.WriteFile, it takes no progress indicator.
        /// </summary>
        void WriteFile(FileItem file);

        void DeleteFile(FileItem file);

        long GetFileOrDirSize(FileItem fileOrDir);

        void WriteLanguagePacks(LanguagePackData languagePackData);

        void DeleteLanguagePacks(LanguagePackData languagePackData);

        /// <summary>
        /// The TTS members parallel the plain language pack members and use the same
        /// LanguagePackData type.
        /// </summary>
        LanguagePackData ReadTTSLanguagePacksInfo();

        void WriteTTSLanguagePacks(LanguagePackData languagePackData);

        void DeleteTTSLanguagePacks(LanguagePackData languagePackData);

        void UpgradeFlashStrap(PbaObject pbaObject);

        void EraseRadio(List<string> sections);

        /// <summary>
        /// The range is given as a start address and a size, the same way as ReadImageByAddress.
        /// </summary>
        void EraseRadioFromTo(uint startAddress, uint size);

        void UpgradeFDT(string destModel, string destCPVersion, string serialNumber);

        UpdateDeviceData ReadImage(UpdateDeviceData updateData);
        MemoryImage ReadImageByAddress(uint startAddress, uint size);

        void WriteImage(MemoryImage image);

        void SwitchRadioMode(DeviceMode mode);

        void UpdateRadioDisplay();

        /// <summary>
        /// UpdateDevice and PreUpdateDevice mirror the flash sequence manager methods without the
        /// session id.
        /// </summary>
        void UpdateDevice(PbaObject updatePBA, bool hostedDepotOperation);

        void PreUpdateDevice(PbaObject updatePBA, bool hostedDepotOperation);

        bool WriteRamdownloader(string filePath);

        /// <summary>
        /// Erase and reset both select their target by UpdateFileType.
        /// </summary>
        void SendFPGAErase(UpdateFileType fileType);

        void SendFPGAReset(UpdateFileType fileType);

        /// <summary>
        /// Takes the feature code ids as raw byte arrays, while EnableFeatures takes a single
        /// capability FileItem.
        /// </summary>
        void EnableFeature(string fwVersion, string serialNumber, string xmlHashInput, List<byte[]> featureCodeIDs);

        void EnableFeatures(FileItem capabilityFile);

        string ReadHashInputAndValidate(PbaObject pbaObject, List<DataBlockItem> blockList);

        void WaitForCancelReading();

        PasswordStatus ValidateLocalPassword(string password);

        void UpdateMACAddress(byte[] macAddress);

        bool SetFWDLConfig(ushort tg, string version);

        void SynPrepareDevice();

        byte QueryRadioUpdateStatus();

        void ReadRadioParameters(RadioParameterPairs paramPairs);
    }
}
