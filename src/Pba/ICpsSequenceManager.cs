/*
 * Declares the full sequence manager for a programmable radio by combining ISequenceManager with
 * the IFwdl, MAC address, parameter, status query, ISH block, differential write and language pack
 * interfaces, then adding TTS language packs, mode switching, FPGA erase and reset, password
 * checks and feature enabling.
 */
using System.Collections.Generic;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationManager;
using static Pritatro.Common.Communication.Pba.RadioImage;

namespace Pritatro.Common.Communication.Pba
{
    public interface ICpsSequenceManager : ISequenceManager, IFwdl, IUpdatesMacAddress, IRadioParamSupport,   
        IQueryRadioStatus, IIshBlockSupport, IDifferentialWritable, ILanguagePackSupport
    {
        /// <summary>
        /// The TTS members repeat the ILanguagePackSupport shape for a second kind of pack.
        /// </summary>
        LanguagePackData ReadTTSLanguagePacksInfo();

        void WriteTTSLanguagePacks(LanguagePackData langPackData);

        void DeleteTTSLanguagePacks(LanguagePackData langPackData);

        void SwitchRadioMode(DeviceMode mode);

        void SendFPGAErase(UpdateFileType fileType);

        void SendFPGAReset(UpdateFileType fileType);

        PasswordStatus ValidateLocalPassword(string password);

        void EnableFeature(string fwVersion, string serialNumber, string xmlHashInput, List<byte[]> featureCodeIDs);

        void EnableFeatures(FileItem capabilityFile);

        string ReadHashInputAndValidate(PbaObject validatePba, List<DataBlockItem> blockList);
    }
}
