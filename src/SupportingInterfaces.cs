using System.Collections.Generic;
using System;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication;


namespace Pritatro.Common.Communication
{
    public interface IAmpProcessorSwitch
    {
        /// <summary>
        /// Switch the device to AP
        /// </summary>
        void SwitchDeviceToAp();
    }
    /// <summary>
    /// multicodeplug interface
    /// </summary>
    public interface IMultiCodeplugSequences
    {
        MultiCodeplugInfo ReadCodeplugList();
        /// <summary>
        /// The codeplug index is a plain int, and ValidateCodeplugIndex is declared alongside it
        /// for checking an index.
        /// </summary>
        bool SwitchCodeplug(int codeplugIndex);
        byte[] ReadPrimaryRadioFeatureDescriptorBlock();
        bool SendCreatedCmpCodeplug(byte[] cmpCodeplug);
        bool ValidateCodeplugIndex(int codeplugIndex);
        bool DeleteCodeplug(int codeplugIndex);
    }    
    
    /// <summary>
    /// Reset the radio password
    /// </summary>
    public interface IResetPassword
    {
        /// <summary>
        /// Reset Password
        /// </summary>
        /// <param name="resetBytes">password data to reset</param>
        bool ResetPassword(byte[] resetBytes);
    }

    /// <summary>
    /// Differentiate the operation sequence of Tetra dev.
    /// </summary>
    public interface ITetraDevSpecialOperation : IDisposable
    {
        /// <summary>
        /// Write software
        /// </summary>
        /// <param name="swFilePath">Path to software file</param>
        void WriteSoftware(string swFilePath);
        /// <summary>
        /// Read the current radio language pack data
        /// </summary>
        /// <returns>current radio language pack data</returns>
        LanguagePackData ReadRadioFirmwareDefinedFlashPacks();

        /// <summary>
        /// Read CP Data
        /// </summary>
        /// <param name="blockID">Block Identifier</param>
        /// <param name="offset">Offset address</param>
        /// <param name="size">size to read</param>
        /// <returns>Data</returns>
        byte[] ReadCPData(String blockID, UInt32 offset, UInt16 size);

        /// <summary>
        /// This interface extends IDisposable, so holders of an implementation are responsible for
        /// disposing it.
        /// </summary>
        void GeneralOperation(PbaObject pbaObj);
    }

    /// <summary>
    /// Seqm Sequence Manager support methods
    /// </summary>
    public interface ITetraSeqMgrSpecialOperation : IDisposable
    {
        /// <summary>
        /// SwitchModeNoWait
        /// </summary>
        void SwitchModeNoWait(DeviceMode mode);

        string CpuID { get; set; }

        IRadioProfile Profile { get; set; }

        /// <summary>
        /// Implementations must assign outputBuffer on every return path, because it is an out
        /// parameter; callers get no result value other than that buffer.
        /// </summary>
        void GeneralOperation(TetraGeneralCommandCode commandCode, byte[] inputBuffer, out byte[] outputBuffer);
        /// <summary>
        /// Invalidate current codeplug on radio
        /// </summary>
        void Invalidate(bool onlyCPInfo);
        void EraseRadio(List<string> sections);
        /// <summary>
        /// bResetProgress defaults to true, so progress is reset unless the caller passes false.
        /// </summary>
        void WriteSoftware(string swPath, bool bResetProgress = true);
        /// <summary>
        /// Read the current radio language pack data
        /// </summary>
        /// <returns>current radio language pack data</returns>
        LanguagePackData ReadRadioFirmwareDefinedFlashPacks();

        /// <summary>
        /// Read CP Data
        /// </summary>
        /// <param name="blockID">Block Identifier</param>
        /// <param name="offset">Offset address</param>
        /// <param name="size">size to read</param>
        /// <returns>Data</returns>
        byte[] ReadCPData(String blockID, UInt32 offset, UInt16 size);
        /// <summary>
        /// does the radio support language packs
        /// </summary>
        bool IsLLPAvailable();

        bool TurnOffRadio();

        void WaitForCancelReading();

        void UpgradeFlashStrap(PbaObject pbaObject, bool bResetProgress = true);

        /// <summary>
        /// bForceErase defaults to false, so a caller must opt in explicitly. The size is a UInt32,
        /// which limits one call to at most 4,294,967,295 bytes.
        /// </summary>
        void EraseRadioFromTo(UInt32 startAddress, UInt32 size, bool bForceErase = false);

        /// <summary>
        /// The address is passed as a string here, while EraseRadioFromTo takes a UInt32 start
        /// address, so callers need to convert between the two forms.
        /// </summary>
        MemoryImage ReadImageWithProgressUpdate(string address, UInt32 size);

        /// <summary>
        /// bResetProgress defaults to false here but to true in WriteSoftware and
        /// UpgradeFlashStrap, so leaving it out has different effects across these calls.
        /// </summary>
        void WriteImage(MemoryImage image, ProgressStatus status = ProgressStatus.AllStatus, bool bResetProgress = false);

        FDTInfo GetFdtInfo(FDTType fdtType);
    }

}
