using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.Pba
{
    /// <summary>
    /// Everything read from or written to a radio in one job: the codeplug (as ISH items, or as
    /// Tetra blocks plus the LLP), language and TTS packs, file sets, update images and the
    /// parameters of a Tetra general operation. A deep copy goes through SerializeToBytes and
    /// DeserializeFromBytes (BinaryFormatter, so every type held here must be [Serializable]).
    /// </summary>
    [Serializable]
    public class PbaObject
    {
        private byte[] m_LlpData;

        /// <summary>
        /// The codeplug
        /// </summary>
        public PackedRadioData CodeplugData { get; set; }

        /// <summary>
        /// Only the codeplug items that changed, written instead of CodeplugData by radios that
        /// take a differential write
        /// </summary>
        public PackedRadioData DifferetialCodeplugData { get; set; }

        /// <summary>
        /// Language packs
        /// </summary>
        public LanguagePackData LanguagePackData { get; set; }

        /// <summary>
        /// Text-to-speech language packs
        /// </summary>
        public LanguagePackData TTSLanguagePackData { get; set; }

        /// <summary>
        /// Images for a device update
        /// </summary>
        public UpdateDeviceData UpdateData { get; set; }

        /// <summary>
        /// Images to write before the device update
        /// </summary>
        public UpdateDeviceData PreUpdateData { get; set; }

        /// <summary>
        /// Named file sets (voice announcements, sensor settings, welcome bitmap, licences, ...)
        /// </summary>
        public List<FileSet> FileSetList { get; set; }

        /// <summary>
        /// Single files that belong to no set
        /// </summary>
        public List<FileItem> FileItemsList { get; set; }

        /// <summary>
        /// Versions the device must match before the data is written
        /// </summary>
        public List<ValidationInfo> ValidationInfos { get; set; }

        /// <summary>
        /// Data read from the radio for a CSA provisioning
        /// </summary>
        public CSAReadData CSAReadData { get; set; }

        /// <summary>
        /// Path of the firmware file
        /// </summary>
        public string FWpath { get; set; }

        /// <summary>
        /// Path of the flash strap file
        /// </summary>
        public string FlashStrapPath { get; set; }

        /// <summary>
        /// Command of a Tetra general operation
        /// </summary>
        public TetraGeneralCommandCode GeneralCommandCode { get; set; }

        /// <summary>
        /// Input of a Tetra general operation
        /// </summary>
        public byte[] GeneralInputBuffer { get; set; }

        /// <summary>
        /// Output of a Tetra general operation
        /// </summary>
        public byte[] GeneralOutputBuffer { get; set; }

        /// <summary>
        /// Constructor of an empty PBA
        /// </summary>
        public PbaObject()
        {
            CodeplugData = new PackedRadioData();
            FileSetList = new List<FileSet>();
            ValidationInfos = new List<ValidationInfo>();
        }

        #region Codeplug

        /// <summary>
        /// The ISH items of the codeplug in a new collection. The items are the codeplug's own, so
        /// a change to their data changes this PBA; to add or remove items, change the collection
        /// and pass it to SetCodeplug.
        /// </summary>
        public IshItemCollection GetCodeplugInIshItemCollection()
        {
            if (CodeplugData == null)
            {
                return new IshItemCollection();
            }
            return CodeplugData.ToIshItemCollection();
        }

        /// <summary>
        /// Replaces the ISH items of the codeplug; its version and archive session stay.
        /// </summary>
        public void SetCodeplug(IshItemCollection ishItems)
        {
            if (CodeplugData == null)
            {
                CodeplugData = new PackedRadioData();
            }
            CodeplugData.Initialize(ishItems);
        }

        /// <summary>
        /// Replaces the Tetra codeplug blocks (block ID, block data)
        /// </summary>
        public void SetCodeplug(List<KeyValuePair<ushort, byte[]>> codeplugBlocks)
        {
            if (CodeplugData == null)
            {
                CodeplugData = new PackedRadioData();
            }
            CodeplugData.FbiBlocks = new List<KeyValuePair<ushort, byte[]>>(codeplugBlocks);
        }

        /// <summary>
        /// The Tetra codeplug blocks (block ID, block data) in a new list
        /// </summary>
        public List<KeyValuePair<ushort, byte[]>> GetCodeplugInFbiBlockList()
        {
            if (CodeplugData == null || CodeplugData.FbiBlocks == null)
            {
                return new List<KeyValuePair<ushort, byte[]>>();
            }
            return new List<KeyValuePair<ushort, byte[]>>(CodeplugData.FbiBlocks);
        }

        /// <summary>
        /// Stores the Tetra LLP (flash pack partition data)
        /// </summary>
        public void SetLlp(byte[] llpData)
        {
            m_LlpData = llpData;
        }

        /// <summary>
        /// The Tetra LLP, or null when there is none
        /// </summary>
        public byte[] GetLlpData()
        {
            return m_LlpData;
        }

        #endregion

        #region File sets

        /// <summary>
        /// The first file set of the given name, or null
        /// </summary>
        public FileSet GetFileSetBySet(string setName)
        {
            if (FileSetList == null)
            {
                return null;
            }
            return FileSetList.FirstOrDefault(fileSet => fileSet != null && fileSet.Name == setName);
        }

        /// <summary>
        /// The files of the set of the given name, or null when there is no such set
        /// </summary>
        public List<FileItem> GetFileListBySetName(string setName)
        {
            FileSet fileSet = GetFileSetBySet(setName);
            return fileSet == null ? null : fileSet.FileItemsList;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Serializes the whole PBA
        /// </summary>
        public byte[] SerializeToBytes()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, this);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Rebuilds a PBA from SerializeToBytes output. With withoutCodeplug the copy gets an
        /// empty codeplug (same version and archive session) and no differential codeplug.
        /// </summary>
        public static PbaObject DeserializeFromBytes(byte[] data, bool withoutCodeplug)
        {
            PbaObject pba;
            using (MemoryStream stream = new MemoryStream(data))
            {
                pba = (PbaObject)new BinaryFormatter().Deserialize(stream);
            }

            if (withoutCodeplug)
            {
                PackedRadioData emptyCodeplug = new PackedRadioData();
                if (pba.CodeplugData != null)
                {
                    emptyCodeplug.CPVersion = pba.CodeplugData.CPVersion;
                    emptyCodeplug.ArchiveSessionID = pba.CodeplugData.ArchiveSessionID;
                }
                pba.CodeplugData = emptyCodeplug;
                pba.DifferetialCodeplugData = null;
            }
            return pba;
        }

        #endregion
    }
}
