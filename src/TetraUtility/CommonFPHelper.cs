/*
 * Reads firmware software files, extracts their release ID and the flash packs they carry, and
 * checks user pack selections against that release ID. CreateReleaseIDFromSoftwareFile picks a
 * model number and byte order, from the hardware ID record or from the file's signature.
 * GetReleaseIDImageDataFromSoftwareFile then locates and copies the raw release ID block. ScanInfo
 * keeps a flash pack image as a PackHeader only when AnalizeHeader finds it compatible with that
 * release ID, and ReadFlashPacksFromFile runs these steps in that order. MergePackHeaders,
 * CheckDependences, ConstructPackList and the two Verify methods combine radio and file packs,
 * resolve dependencies, and enforce count, conflict and size limits, with no fields besides
 * constants.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.LogUtility;

namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// help calss for firmware pack proj
    /// </summary>
    public static class CommonFPHelper
    {
        /// <summary>
        /// Together with the pointer from TetraUtil.GetReleaseIDPointer, these two offsets are
        /// tried as fallback locations of the four-byte release ID pointer on non-Gemstone models.
        /// </summary>
        private const UInt32 RELESE_ID_POINTER_NGCH_NMM = 0x0C050040;     //!< The offset of releaseID in FullFlash file of nmm NGCH model
        private const UInt32 RELESE_ID_POINTER_NGCH_VNM = 0x0C120040;     //!< The offset of releaseID in FullFlash file of vnm NGCH model
        /// <summary>
        /// Upper bound on selected plus mandatory packs in VerifyGemstoneBMPLanguagePacks.
        /// </summary>
        private const int FLASHPACK_SLOTS_NUMBER = 128;
        /// <summary>
        /// Per-pack overhead added to each pack's size when VerifyGemstoneBMPLanguagePacks totals
        /// flash pack memory; VerifyLanguagePacks adds none.
        /// </summary>
        private const UInt32 FLASHPACK_IMAGE_HEADER_SIZE = 32;
        /// <summary>
        /// Limit on selected plus mandatory packs in VerifyLanguagePacks, checked before any
        /// conflict test.
        /// </summary>
        public const UInt32 MAX_NUMBER_FLASH_PACKS_WITHOUT_LLP = 39;
        /// <summary>
        /// Limit on how many selected packs of type FP_PCKT_TYPE_LANGUAGE VerifyLanguagePacks
        /// accepts; fonts and other types don't count toward it.
        /// </summary>
        public const UInt32 MAX_NUMBER_LANGUAGE_PACKS = 18;
	

        /// <summary>
        /// determine model radio support FP
        /// </summary>
        /// <param name="modelNumber"></param>
        /// <param name="cpVersion"></param>
        /// <returns></returns>
        public static bool IsRadioSupportFP(string modelNumber, string cpVersion)
        {
            // The answer comes entirely from TetraUtil.CheckFPExisting; no file is inspected here.
            return TetraUtil.CheckFPExisting(modelNumber, cpVersion);
        }      
        
        /// <summary>
        /// Get the releaseID image's raw data from the software file
        /// </summary>
        /// <param name="byteOrder"></param>
        /// <param name="modelType"></param>
        /// <param name="swFile"></param>
        /// <returns></returns>
        public static byte[] GetReleaseIDImageDataFromSoftwareFile(ByteOrder byteOrder, UInt32 modelType, Z19File swFile)
        {
            try
            {
                // Any missing input yields null rather than an exception: a zero model type, an
                // empty CP version, a record with no image, or an unknown byte order.
                if ((0 == modelType) || 
                     (String.IsNullOrEmpty(swFile.CPVer))  || 
                     (null == swFile.FirmwareRecord.Image) || 
                     (ByteOrder.UnknowType == byteOrder)    )
                {
                    return null;
                }
                
                // The model found here drives the platform choice and the release ID type and
                // pointer lookups below, which key on its UniqueModelNumber.
                TetraRadioModelInfo model = CommConfigManager.Instance.GetModel((int)modelType);
                if (model == null) 
                {
                    return null;
                }


                // On Gemstone models the release ID block is read directly at one location in a
                // single step; other platforms go through an indirection pointer further down.
                if (TetraUtil.IsGemstonePlatform(model))
                {
                    UInt32 releaseIDSize = 0;
                    byte[] gemstoneReleaseIDData = null;
                    uint pointerValue = 0x0;                    
                    ReleaseIDType type = TetraUtil.GetReleaseIDType(swFile.CPVer, model.UniqueModelNumber);
                    if (ReleaseIDType.ReleaseIDNone == type)
                    {
                        return null;
                    }
                    // The FP and extension types both use the larger size and every other non-none
                    // type uses the smaller one; the same rule is repeated inside the loop below.
                    if (ReleaseIDType.ReleaseIDWithFP == type || ReleaseIDType.ReleaseIDExtension == type)
                    {
                        releaseIDSize = TetraCommConstants.RELEASE_ID_SIZE_WITH_FP;
                    }
                    else
                    {
                        releaseIDSize = TetraCommConstants.RELEASE_ID_SIZE_WITHOUT_FP;
                    }
                    
                    // The block sits at the configured pointer shifted past the Gemstone kernel
                    // header and is returned as read, with no byte-order handling.
                    pointerValue = TetraUtil.GetReleaseIDPointer(swFile.CPVer, model.UniqueModelNumber) + TetraCommConstants.GEMSTONE_KERNEL_HEADER;
                    // A short read counts as failure: only a block whose length equals
                    // releaseIDSize is returned.
                    if (swFile.FirmwareRecord.Image.GetData(pointerValue, releaseIDSize, out gemstoneReleaseIDData) &&
                        gemstoneReleaseIDData.Length == releaseIDSize)
                   {
                       return gemstoneReleaseIDData;
                   }
                    else
                    {
                        return null;
                    }
                }

                //Check whether the releaseID exists in softwarefile.
                ReleaseIDType releaseIDExist = TetraUtil.GetReleaseIDType(swFile.CPVer, model.UniqueModelNumber);
                // The type is looked up again because the Gemstone branch returned before reaching
                // here; none means there is no release ID to read.
                if (ReleaseIDType.ReleaseIDNone == releaseIDExist)
                {
                    return null;
                }

                //Get the bias value to get correct pointer
                uint[] PointerArr = new uint[]{TetraUtil.GetReleaseIDPointer(swFile.CPVer, model.UniqueModelNumber),RELESE_ID_POINTER_NGCH_NMM,RELESE_ID_POINTER_NGCH_VNM};
                // Candidate pointer locations are tried in array order: first the one configured
                // for this CP version and model, then the two fixed full-flash offsets. The first
                // location that yields a full-length block wins.
                byte[] releaseIDData = null;                
                foreach (uint releaseIDPointer in PointerArr)
                {
                    // Any exception for one candidate is swallowed so the next location is still
                    // tried.
                    try
                    {
                        byte[] pointerData = null;
                        // The four bytes at the candidate location are not the release ID itself
                        // but the address where it lives.
                        if (!swFile.FirmwareRecord.Image.GetData(releaseIDPointer, 4, out pointerData))
                        {
                            continue;
                        }
                        if (pointerData.Length != 4)
                        {
                            continue;
                        }
                        // BitConverter decodes in the host's byte order, and the value is reversed
                        // for a big-endian file. Example: bytes 00 10 00 00 decode to 0x1000 on a
                        // little-endian host, and reversal for a big-endian file turns that into
                        // 0x00100000.
                        UInt32 pointerValue = BitConverter.ToUInt32(pointerData, 0);
                        if (ByteOrder.BigEndian == byteOrder)
                        {
                            ByteOrderOp.ReverseBytesRaw(ref pointerValue);
                        }

                        UInt32 releaseIDSize = 0;
                        if (ReleaseIDType.ReleaseIDWithFP == releaseIDExist || ReleaseIDType.ReleaseIDExtension == releaseIDExist)
                        {
                            releaseIDSize = TetraCommConstants.RELEASE_ID_SIZE_WITH_FP;
                        }
                        else
                        {
                            releaseIDSize = TetraCommConstants.RELEASE_ID_SIZE_WITHOUT_FP;
                        }

                        byte[] candidateData = null;
                        // The second read fetches releaseIDSize bytes at the decoded address; a
                        // failed or short read moves on to the next candidate instead of failing
                        // the whole call.
                        if (!swFile.FirmwareRecord.Image.GetData(pointerValue, releaseIDSize, out candidateData))
                        {
                            continue;
                        }
                        if (candidateData == null || candidateData.Length != releaseIDSize)
                        {
                            continue;
                        }
                        releaseIDData = candidateData;
                        break;
                    }
                    catch
                    {
                    }
                }
                // If every candidate failed, this returns null. A non-null result is always a
                // block that has passed the length check when the loop reached its break.
                return releaseIDData;
            }
            catch (CCustomException ex)
            {
                // Errors raised inside the try are logged with the exception's own error ID and
                // turned into a null result, so callers get null rather than an exception.
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error(ex, ex.ErrorID);
                return null;
            }
            catch (Exception ex)
            {
                // Any other exception is logged under a generic message and likewise yields null.
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
                return null;
            }
        }
        
        /// <summary>
        /// create releaseID from software file
        /// </summary>
        /// <param name="swFile"></param>
        /// <param name="modelType"></param>
        /// <param name="byteOrder"></param>
        /// <param name="hwID"></param>
        /// <returns></returns>
        public static ReleaseID CreateReleaseIDFromSoftwareFile(Z19File swFile, UInt32 modelType, ByteOrder byteOrder, uint hwID)
        {
            ReleaseID releaseID = null;
            HwIDRecord hwIDRecord = null;            
            // The hardware ID record decides which source supplies model type and byte order; a
            // zero ID or an ID with no record returns null without touching the file.
            hwIDRecord = TetraUtil.GetHwIDConfig(hwID);
            if (hwID == 0 || hwIDRecord == null)
            {
                return releaseID;
            }
            
            
            // For these three product types the caller's model type and byte order are used,
            // unless either one is missing.
            if (hwIDRecord.ProductType == GemstoneRadioType.Sapphire || hwIDRecord.ProductType == GemstoneRadioType.DiamondBellcore
                 || hwIDRecord.ProductType == GemstoneRadioType.Ruby)
            {
                // Both values are replaced together: for example, modelType 0 with BigEndian
                // becomes 5603 with LittleEndian, so the supplied byte order is discarded too.
                if (modelType == 0 || byteOrder == ByteOrder.UnknowType)
                {
                    //use little endian and 5603 model. 
                    modelType = 5603;
                    byteOrder = ByteOrder.LittleEndian;
                }
            }
            else
            {
                string owner = "";   //not used at all. just a place holder.
                string version = "";   //not used at all. just a place holder.
                // The caller's model type and byte order are ignored on this path; both come from
                // the firmware record's signature, and a non-numeric o or m field there throws out
                // of this method.
                byteOrder = ByteOrder.BigEndian;
                modelType = 0;
                //If modelType is 0, no releaseID value(in the sign header).
                if (!ParseTitleInfo(swFile.FirmwareRecord.Signature, out owner,
                    out version, out byteOrder, out modelType) || modelType == 0)
                {
                    // A signature that can't be parsed, or that names no model (m missing or 0),
                    // falls back to BigEndian and model 65065. A parsed byte order is kept only
                    // when a non-zero model was also found.
                    byteOrder = ByteOrder.BigEndian;
                    modelType = 65065;
                }
            }
            
            // A null block means no release ID was found, and the method then returns a null
            // ReleaseID rather than throwing.
            byte[] releaseIDdata = GetReleaseIDImageDataFromSoftwareFile(byteOrder, modelType, swFile);
            if (releaseIDdata != null)
            {                
                // The constructor flag is true only for FRODO hardware.
                releaseID = new ReleaseID(hwIDRecord.ProductType == GemstoneRadioType.FRODO);
                CommRC cRes = CommRC.SUCCESS;
                // Init receives the raw block together with the chosen byte order, model and CP
                // version; its failure code is folded into the exception message.
                bool bRes = releaseID.Init(byteOrder,modelType,swFile.CPVer, releaseIDdata,out cRes);
                if (!bRes)
                {
                    // Unlike the other failures, a block that Init rejects throws a
                    // CCustomException instead of returning null.
                    throw new CCustomException(CommRC.FP_RELEASE_ID_IMAGE_ERROR.ToString(), "Internal Error is: " + cRes.ToString());
                }
            }
            return releaseID;
        }
        
        /// <summary>
        /// scan the info
        /// </summary>
        /// <param name="swFile"></param>
        /// <param name="packs"></param>
        /// <param name="resID"></param>
        public static void ScanInfo(Z19File swFile, out List<PackHeader> packs, 
                             ReleaseID resID, string hwConfigStr)
        {            
            // packs is assigned first, so callers receive an empty list rather than null when the
            // file has no flash packs.
            packs = new List<PackHeader>();           
            Dictionary<string, SRecord> flashPacks = swFile.FlashPacks(hwConfigStr);            
    
            if (flashPacks == null)
            {
                return;
            }    
            // The comparison is ordinal and case-sensitive; only the exact string ForiTM takes the
            // directory-aware path.
            if(hwConfigStr == "ForiTM")
            {
                ScanInfoForITM(packs, flashPacks, resID);
            }
            else
            {
                foreach (KeyValuePair<string, SRecord> flashPack in flashPacks)
                {
                    // Packs whose image is empty or whose header doesn't match the release ID come
                    // back null and are skipped, so the list holds only compatible packs, in the
                    // dictionary's enumeration order.
                    PackHeader pack = CreateInfoFromFPImage(flashPack.Value.Image, resID);
                    if (pack != null)
                    {
                        packs.Add(pack);
                    }
                }
            }
        }
        
        /// <summary>
        /// read FP from file
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="packs"></param>
        public static void ReadFlashPacksFromFile(string filePath, out List<PackHeader> packs, 
            string swVer, ByteOrder byteOrder, UInt32 modelType, UInt32 hwID, string hwConfigStr)
        {
            // The out list is created up front so every early return leaves an empty list.
            packs = new List<PackHeader>();
            ReleaseID resID = null;
            //1) open File
            Z19File swFile = FPTools.LoadSoftwareFile(filePath);
            // A file that can't be loaded ends the read with no packs.
            if (swFile == null)
            {
                return;
            }
            //2) every time get relese ID. only get once will be better.
            resID = CreateReleaseIDFromSoftwareFile(swFile, modelType, byteOrder, hwID);
            // A null release ID leaves nothing to validate headers against, so no packs are
            // reported; a release ID block that Init rejects throws instead of returning.
            if (resID == null)
            {
                return;
            }
            //3) go through the scanInfo
            ScanInfo(swFile, out packs, resID, hwConfigStr);
            //4) all of packs should be unselected
            for (int i = packs.Count - 1; i >= 0; i--)
            {
                // Scan results start unselected, whatever flags ScanInfo produced.
                packs[i].select = false;
            }
        }

        /// <summary>
        /// read language packs' info from file
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="packs"></param>
        /// <param name="swVer"></param>
        /// <param name="byteOrder"></param>
        /// <param name="modelType"></param>
        /// <param name="hwID"></param>
        /// <param name="hwConfigStr"></param>
        public static void ReadLanguagePacksFromFile(string filePath, out List<PackHeader> packs, 
            string swVer, ByteOrder byteOrder, UInt32 modelType, UInt32 hwID, string hwConfigStr)
        {
            // Runs the same load, release ID, scan and unselect sequence as
            // ReadFlashPacksFromFile, with the same early returns.
            packs = new List<PackHeader>();
            ReleaseID resID = null;
            //1) open File
            Z19File swFile = FPTools.LoadSoftwareFile(filePath);
            if (swFile == null)
            {
                return;
            }
            //2) every time get relese ID. only get once will be better.
            resID = CreateReleaseIDFromSoftwareFile(swFile, modelType, byteOrder, hwID);
            if (resID == null)
            {
                return;
            }
            //3) go through the scanInfo
            ScanInfo(swFile, out packs, resID, hwConfigStr);
            //4) all of packs should be unselected
            for (int i = packs.Count - 1; i >= 0; i--)
            {
                packs[i].select = false;
            }
        }
        
        /// <summary>
        /// to Analize header
        /// </summary>
        /// <param name="header"></param>
        /// <param name="resID"></param>
        /// <param name="byteOrder"></param>
        /// <returns></returns>
        public static bool AnalizeHeader(fp_header_t header, ReleaseID resID, ByteOrder byteOrder)
        {
            // The local language flag is taken from pack_type before HeaderByteReverse is called.
            bool nmmFlag = false;
            if (header.pack_type == (byte)fp_pack_type_t.FP_PCKT_TYPE_LOCAL_LANG_PACK)
            {
                nmmFlag = true;
            }
            bool result = false;
            // An unknown byte order rejects the header before any reversal or comparison takes
            // place.
            if (byteOrder == ByteOrder.UnknowType)
            {
                return result;
            }
            FPBase.HeaderByteReverse(header, byteOrder);
            // A header is accepted when at least one release ID entry of the same pack type
            // matches it; the first match ends the search.
            for (int i = 0; i < resID.FPInfo.fp_packs.Length; i++)
            {
                if (header.pack_type == (byte)resID.FPInfo.fp_packs[i].pack_type)
                {
                    // Local language packs need an exact platform, release and revision match.
                    // Other types also need a sub-revision at least the required one and a
                    // non-zero platform. Example: a required sub-revision of 2 accepts headers
                    // with 2 or 3 but rejects 1.
                    if (nmmFlag)
                    {
                        if (header.pack_product_platform == resID.FPInfo.fp_packs[i].fp_product_platform &&
                            header.pack_release_number == resID.FPInfo.fp_packs[i].fp_release_num &&
                            header.pack_revision_number == resID.FPInfo.fp_packs[i].fp_revision_num
                            )
                        {
                            result = true;
                            break;
                        }
                    }
                    else
                    {
                        if (header.pack_product_platform == resID.FPInfo.fp_packs[i].fp_product_platform &&
                            header.pack_release_number == resID.FPInfo.fp_packs[i].fp_release_num &&
                            header.pack_revision_number == resID.FPInfo.fp_packs[i].fp_revision_num &&
                            header.pack_sub_revision_num >= resID.FPInfo.fp_packs[i].fp_sub_revision_num &&
                            header.pack_product_platform != 0)
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            return result;
        }
        
        /// <summary>
        /// create info
        /// </summary>
        /// <param name="header"></param>
        /// <param name="data"></param>
        /// <param name="byteOrder"></param>
        /// <returns></returns>
        public static PackHeader CreateInfo(fp_header_t header, byte[] data, ByteOrder byteOrder)
        {
            // A missing or empty data buffer or a zero pack size yields null, so callers drop such
            // images.
            if (data == null || data.Length == 0 || header.pack_size == 0)
            {
                return null;
            }
            PackHeader info = new PackHeader();

            //set generic info
            info.type = (fp_pack_type_t)header.pack_type;
            info.size = header.pack_size;
            info.productPlatform = header.pack_product_platform;
            info.releaseNumber = header.pack_release_number;
            info.revision = header.pack_revision_number;
            info.subRevision = header.pack_sub_revision_num;

            //get pointer
            UInt32 pointer = FPBase.GetByteAlignedAddress(0, 16, 4);
            // Type-specific info is read from data at the aligned offset computed just above; for
            // big-endian releases it is byte-reversed before any field is used.
            switch ((fp_pack_type_t)header.pack_type)
            {
                // Pack IDs carry a one-letter type prefix: language ID 7 gives L7, font ID 7 gives
                // F7, and a mandatory pack of type value 3 gives M3.
                case fp_pack_type_t.FP_PCKT_TYPE_LANGUAGE:
                    fp_language_pack_info_t langInfo = new fp_language_pack_info_t();
                    langInfo.GetDatafromRaw(data, pointer);
                    if (byteOrder == ByteOrder.BigEndian)
                    {
                        FPLanguagePack.InfoByteReverse(langInfo);
                    }
                    info.imageName = FPLanguagePack.GetImageName(header, langInfo);
                    info.packid = String.Format("L{0:D}", langInfo.language_id);
                    // compareID holds the language ID for language packs, the font ID for font
                    // packs and the base language for local language packs; mandatory packs don't
                    // set it here.
                    info.compareID = (uint)langInfo.language_id;
                    // languageFontID links a language pack with fonts of the same ID;
                    // ScanInfoForITM matches on it when picking fonts.
                    info.languageFontID = langInfo.lang_font_id;
                    break;

                case fp_pack_type_t.FP_PCKT_TYPE_FONT:
                    fp_font_pack_info_t fontInfo = new fp_font_pack_info_t();
                    fontInfo.GetDatafromRaw(data, pointer);
                    if (byteOrder == ByteOrder.BigEndian)
                    {
                        FPFontPack.InfoByteReverse(fontInfo);
                    }
                    info.imageName = FPFontPack.GetImageName(header, fontInfo);
                    info.packid = String.Format("F{0:D}", fontInfo.font_id);
                    info.compareID = fontInfo.font_id;
                    info.languageFontID = fontInfo.lang_font_id;
                    break;

                case fp_pack_type_t.FP_PCKT_TYPE_LOCAL_LANG_PACK:
                    fp_lls_pack_info_t llsInfo = new fp_lls_pack_info_t();
                    llsInfo.GetDatafromRaw(data, pointer);
                    if (byteOrder == ByteOrder.BigEndian)
                    {
                        FPLocalLanguage.InfoByteReverse(llsInfo);
                    }
                    info.imageName = FPLocalLanguage.GetImageName(header, llsInfo);
                    // Local language packs get an empty pack ID and a zero language-font link.
                    info.packid = "";
                    info.compareID = (uint)llsInfo.pack_based_language;
                    info.languageFontID = 0;
                    break;

                case fp_pack_type_t.FP_PCKT_TYPE_ADMIN:
                case fp_pack_type_t.FP_PCKT_TYPE_DEVICE_KEY_CONTENT_UPDATE:
                case fp_pack_type_t.FP_PCKT_TYPE_FIRMWARE:
                case fp_pack_type_t.FP_PCKT_TYPE_BOOTLOADER:
                case fp_pack_type_t.FP_PCKT_TYPE_CODEPLUG:
                case fp_pack_type_t.FP_PCKT_TYPE_USER_KEY_CONTENT_UPDATE:
                    info.imageName = FPMandatoryPack.GetImageName(header);
                    info.packid = String.Format("M{0:D}", header.pack_type);
                    break;
                // Unlisted pack types still return a PackHeader with the generic fields set, but
                // no image name or pack ID is assigned here.
                default:
                    break;
            }
            return info;
        }
        
        /// <summary>
        /// mandatory pack
        /// </summary>
        /// <param name="pack"></param>
        /// <returns></returns>
        public static bool IsMandatoryPack(PackHeader pack)
        {
            // Only font, language and local language packs are optional; every other type,
            // including values not named in the enumeration, counts as mandatory.
            if (pack.type == fp_pack_type_t.FP_PCKT_TYPE_FONT      ||
                pack.type == fp_pack_type_t.FP_PCKT_TYPE_LANGUAGE  ||
                pack.type == fp_pack_type_t.FP_PCKT_TYPE_LOCAL_LANG_PACK   
            )
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// merge packHeaders into one list
        /// </summary>
        /// <param name="radioPack"></param>
        /// <param name="filePack"></param>
        /// <param name="returnPack"></param>
        public static void MergePackHeaders(List<PackHeader> radioPack, List<PackHeader> filePack, out List<PackHeader> returnPack)  
        {            
            // The output list is new and holds clones, but filePack itself is changed in place:
            // matching entries are removed from the caller's list.
            returnPack = new List<PackHeader>();
            // If either input is null the result is an empty list, not null.
            if (radioPack == null || filePack == null)
            {
                return;
            }
            //remove Mandatory packs from firmware file. 
            if (radioPack.Count > 0)
            {
                //if radio has packs, delete mandatory pack from file.
                for (int i = filePack.Count - 1; i >= 0; i--)
                {
                    // Mandatory file packs are dropped only when the radio already reports packs;
                    // with an empty radio list they are kept. Walking backwards keeps the indexes
                    // valid while removing.
                    if (IsMandatoryPack(filePack[i]))
                    {
                        filePack.RemoveAt(i);
                    }
                }
            }

            //remove duplicated packs both in radio and in file. Use radio packs first.
            for (int i = 0; i < radioPack.Count; i++)
            {
                // Any file pack whose image name equals a radio pack's (ordinal comparison) is
                // removed, so the radio copy wins. Example: radio [A,B] and file [B,C] merge to
                // [A,B,C], with B taken from the radio.
                for (int s = filePack.Count - 1; s >= 0; s--)
                {
                    if (String.Equals(radioPack[i].imageName, filePack[s].imageName))
                    {
                        filePack.RemoveAt(s);
                    }
                }
            }
            //add copies of all packs.
            foreach (PackHeader header in radioPack)
            {
                // Radio packs come first in the result, then the remaining file packs, each as a
                // clone so callers can change flags without touching the inputs.
                returnPack.Add((PackHeader)header.Clone());
            }
            foreach (PackHeader header in filePack)
            {
                returnPack.Add((PackHeader)header.Clone());
            }
        }
        
        /// <summary>
        /// check dependences
        /// if selected is true, checks the dependences what the imageName package are selected.
        /// 
        /// /// if selected is false, checks the dependences what the imageName package are unselected.
        /// </summary>
        /// <param name="imageName"></param>
        /// <param name="selected"></param>
        /// <param name="arrAffectedPacks"></param>
        /// <param name="allPacks"></param>
        /// <returns></returns>
        public static bool CheckDependences(string imageName,
                                  bool selected,
                                  out List<PackHeader> arrAffectedPacks,
                                  List<PackHeader> allPacks)
        {
            bool result = true;
            arrAffectedPacks = null;
            // An empty name, or a name not found in allPacks, returns false and leaves
            // arrAffectedPacks null; callers must check the result before using the list.
            if (String.IsNullOrEmpty(imageName))
            {
                return false;
            }
            PackHeader headerTemp = null;
            PackHeader headerInterest = null;
            headerInterest = FindInfo(imageName, allPacks);
            if (headerInterest == null)
            {
                result = false;
            }
            if (result)
            {
                arrAffectedPacks = new List<PackHeader>();
                // No pack is skipped, including the named one. headerInterest.GetDependence
                // decides each relation, given whether the named pack is being selected or
                // deselected.
                for (int i = 0; i < allPacks.Count; i++)
                {
                    FP_DEPENDENCE_E dependence = headerInterest.GetDependence(allPacks[i], selected);
                    if (dependence != FP_DEPENDENCE_E.FP_DEPENDENCE_INVALID)
                    {
                        // Affected packs are clones whose select and enable flags are set from the
                        // dependence kind, so allPacks is left unchanged.
                        headerTemp = (PackHeader)allPacks[i].Clone();
                        TranslateDependenceAction(dependence, headerTemp);
                        arrAffectedPacks.Add(headerTemp);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Make sure that there is no any conflict depedence in the combo package.
        /// 
        /// Return null means there is faults. Packs in the packsList are conflict with each other.
        /// 
        /// Else return a new List<PackHeader> which contains packsList, and some other packs of dependencies.
        /// 
        /// (2) Assume L1 and L15 Language Packs have been already downloaded to the radio. 
        ///  a) If user is picking L1, then the radio can auto-deselect L15 (and vice-versa).
        ///  b) If user is picking a font that best fits L1, then the radio should auto-deselect the font that best fits L15.
        /// </summary>
        /// <param name="packList"></param>
        /// <returns></returns>
        public static List<PackHeader> ConstructPackList(List<PackHeader> packList,
                                                 List<PackHeader> allPacks)
        {
            // Null inputs give null, the same result as a dependence conflict.
            if (packList == null || allPacks == null)
            {
                return null;
            }
            bool result = true;
            List<PackHeader> arrAffectedPacks = null;
            List<PackHeader> arrReturnPacks = new List<PackHeader>();

            // The loop stops at the first pack whose dependence check fails, and the whole call
            // then returns null.
            for (int i = 0; i < packList.Count && result != false; i++)
            {
                result = CheckDependences(packList[i].imageName, true, out arrAffectedPacks, allPacks);
                if (result && arrAffectedPacks != null && arrAffectedPacks.Count >= 1)
                {
                    // Affected packs are merged by image name; when two requested packs affect the
                    // same one, the entry from the earlier pack in packList is kept.
                    for (int j = 0; j < arrAffectedPacks.Count; j++)
                    {
                        int m = 0;
                        for (m = 0; m < arrReturnPacks.Count; m++)
                        {
                            if (arrAffectedPacks[j].imageName == arrReturnPacks[m].imageName)
                            {
                                break;
                            }
                        }
                        if (m >= arrReturnPacks.Count)
                        {
                            arrReturnPacks.Add(arrAffectedPacks[j]);
                        }
                    }
                }
            }
            if (result) //not conflict
            {
                //ensure that the packList is in the new List.
                for (int i = 0; i < packList.Count; i++)
                {
                    // Requested packs not already present as affected packs are appended as
                    // clones. Example: with packList [A,B], where A affects X and Y and B affects
                    // Y and Z, the result is X, Y, Z, A, B, with Y taken from A's check.
                    int m = 0;
                    for (m = 0; m < arrReturnPacks.Count; m++)
                    {
                        if (packList[i].imageName == arrReturnPacks[m].imageName)
                        {
                            break;
                        }
                    }
                    if (m >= arrReturnPacks.Count)
                    {
                        arrReturnPacks.Add((PackHeader)packList[i].Clone());
                    }
                }
                return arrReturnPacks;
            }
            return null;//dependence issues.
        }

        /// <summary>
        /// Find packheader by imageName from the AllPackHeaders List
        /// If not found return null
        /// </summary>
        /// <param name="imageName"></param>
        /// <param name="allPacks"></param>
        /// <returns></returns>
        public static PackHeader FindInfo(string imageName, List<PackHeader> allPacks)
        {
            // Returns the first pack whose image name matches exactly under ordinal comparison, or
            // null for an empty name or no match.
            if (String.IsNullOrEmpty(imageName))
            {
                return null;
            }
            bool bFind = false;
            PackHeader retHeader = null;
            for (int i = 0; i < allPacks.Count; i++)
            {
                retHeader = allPacks[i];
                if (String.Equals(retHeader.imageName, imageName,StringComparison.Ordinal))
                {
                    bFind = true;
                    break;
                }
            }
            if (bFind)
            {
                return retHeader;
            }
            return null;
        }


        /// <summary>
        /// Verify whether the list packHeaders of the language packs that the user has is valid or not.
        /// 
        /// This API doesn't verify the combo pack dependency no matter the combo packs includes language packs or not.
        /// 
        /// Application will verify the combo packs by  ConstructPackList().
        /// </summary>
        /// <param name="returnPacks"></param>
        /// <param name="allPacks"></param>
        /// <param name="mandatoryPacks"></param>
        /// <param name="fpSize"></param>
        /// <returns></returns>
        public static bool VerifyLanguagePacks(List<PackHeader> returnPacks,
                                        List<PackHeader> allPacks,
                                        List<PackHeader> mandatoryPacks,
                                        UInt32 fpSize)
        {
            //1) Max number of Language Packs that are selected is 18
            //2) There should be no conflict
            //3) The total size of selected packs and mandatory packs cannot exceed fpSize.
            if (returnPacks == null || allPacks == null || mandatoryPacks == null)
            {
                // A null list fails verification rather than throwing.
                return false;
            }
            bool bRes = true;
            List<PackHeader> afterFindPacks = new List<PackHeader>();
            foreach (PackHeader tempHeader in returnPacks)
            {
                // Each entry is replaced by the pack of the same image name from allPacks, so the
                // checks use the catalogue's type and size rather than the caller's copy.
                afterFindPacks.Add(FindInfo(tempHeader.imageName, allPacks));
            }
            PackHeader headerX = null;
            PackHeader headerY = null;
            
            // The slot limit counts selected plus mandatory packs. Example: 30 selected and 10
            // mandatory make 40, over the limit of 39, so conflicts are not checked at all.
            if ((afterFindPacks.Count + mandatoryPacks.Count) > MAX_NUMBER_FLASH_PACKS_WITHOUT_LLP)
            {
                bRes = false;
            }
                                   
            if (bRes)
            {
                UInt32 count = 0;
                for (int i = 0; i < afterFindPacks.Count; i++)
                {
                    headerX = afterFindPacks[i];
                    // Each pair is tested once because j starts after i. A conflict breaks only
                    // the inner loop, but bRes stays false, so the call fails.
                    for (int j = i + 1; j < afterFindPacks.Count; j++)
                    {
                        headerY = afterFindPacks[j];
                        if (headerX.IsConflict(headerY))
                        {
                            bRes = false;
                            break;
                        }
                    }
                    // Only FP_PCKT_TYPE_LANGUAGE packs count toward the language limit; counting
                    // continues after a conflict but no longer affects the result.
                    if (headerX.type == fp_pack_type_t.FP_PCKT_TYPE_LANGUAGE)
                    {
                        count++;
                    }
                }
                //verify with language pack number.
                if (bRes && (count > MAX_NUMBER_LANGUAGE_PACKS))
                {
                    bRes = false;
                }
                //Verify the size.
                if (bRes)
                {
                    // Mandatory packs are appended only for the size total, after the count and
                    // conflict checks. The sum uses raw pack sizes with no per-pack header, unlike
                    // the Gemstone check.
                    foreach (PackHeader tempHeader in mandatoryPacks)
                    {
                        afterFindPacks.Add(tempHeader);
                    }
                    UInt32 totalSize = 0;
                    for(int k = 0; k < afterFindPacks.Count; k++)
                    {
                        totalSize += afterFindPacks[k].size; 
                    }
                    if (totalSize > fpSize)
                    {
                        bRes = false;
                    }
                }
            }
            return bRes;
        }
        

        /// <summary>
        /// Verify whether the list packHeaders of the language packs that the Gemstone BMP user has is valid or not.
        /// 
        /// This API does not verify the combo pack dependency no matter the combo packs includes language packs or not.
        /// 
        /// Application will verify the combo packs by  ConstructPackList().
        /// 
        /// 1) Check for conflicting packs
        /// 2) Check the number of flash pack slots
        /// 3) Check available flash pack memory
        /// </summary>
        /// <param name="packs"></param>
        /// <param name="allPacks"></param>
        /// <param name="mandatoryPacks"></param>
        /// <param name="flashPackMemorySize"></param>
        /// <returns></returns>
        public static bool VerifyGemstoneBMPLanguagePacks(List<PackHeader> packs,
                                                    List<PackHeader> allPacks,
                                                    List<PackHeader> mandatoryPacks,
                                                    UInt32 flashPackMemorySize)
        {
            // Unlike VerifyLanguagePacks, this check has no language-pack count limit, and
            // conflicts are tested with IsGemstoneBMPFPConflict.
            bool bRes = true;
            List<PackHeader> afterFindPacks = new List<PackHeader>();
            foreach (PackHeader tempHeader in packs)
            {
                afterFindPacks.Add(FindInfo(tempHeader.imageName, allPacks));
            }
            PackHeader headerX = null;
            PackHeader headerY = null;            

            for (int i = 0; i < afterFindPacks.Count; i++)
            {
                headerX = afterFindPacks[i];
                for (int j = i + 1; j < afterFindPacks.Count; j++)
                {
                    headerY = afterFindPacks[j];
                    if (headerX.IsGemstoneBMPFPConflict(headerY))
                    {
                        bRes = false;
                        break;
                    }
                }
            }

            //Verify the size.
            if (bRes)
            {
                // Selected and mandatory packs together must fit in the slot count; exactly 128
                // still passes.
                if ((afterFindPacks.Count + mandatoryPacks.Count) <= FLASHPACK_SLOTS_NUMBER)
                {
                    bRes = true;                    
                }
                else
                {
                    bRes = false;
                }

                if (bRes)
                {
                    UInt32 totalSize = 0;

                    if (afterFindPacks != null && afterFindPacks.Count != 0)
                    {
                        foreach (PackHeader tempHeader in afterFindPacks)
                        {
                            // Each pack costs its size plus the 32-byte image header. Example:
                            // selected sizes 1000, 2000 and 500 plus two mandatory packs of 4000
                            // give 3500 + 96 + 8000 + 64 = 11660 bytes, which must not exceed
                            // flashPackMemorySize.
                            totalSize += tempHeader.size + FLASHPACK_IMAGE_HEADER_SIZE;
                        }
                    }                    
                    
                    if (mandatoryPacks != null && mandatoryPacks.Count != 0)
                    {
                        foreach (PackHeader tempHeader in mandatoryPacks)
                        {
                            totalSize += tempHeader.size + FLASHPACK_IMAGE_HEADER_SIZE;
                        }
                    }                    

                    // A total exactly equal to the memory size passes.
                    if (totalSize > flashPackMemorySize)
                    {
                        bRes = false;
                    }
                    else
                    {
                        bRes = true;
                    }
                    
                }
            }

            return bRes;
        }

        /// <summary>
        /// Splite packs from file
        /// </summary>
        /// <param name="swPacks"></param>
        /// <param name="mandatoryPacks"></param>
        /// <param name="notMandatoryPacks"></param>        
        public static void SplitPacksFromFile(List<PackHeader> swPacks, 
                                              out List<PackHeader> mandatoryPacks, 
                                              out List<PackHeader> notMandatoryPacks)
        {
            // Both outputs are new lists; a null or empty input leaves them empty.
            mandatoryPacks = new List<PackHeader>();
            notMandatoryPacks = new List<PackHeader>();
            if (swPacks == null || swPacks.Count == 0)
            {
                return;
            }
            foreach(PackHeader header in swPacks)
            {
                // The original objects, not clones, go into the outputs, keeping their order from
                // swPacks.
                if(IsMandatoryPack(header))
                {
                    mandatoryPacks.Add(header);
                }
                else
                {
                    notMandatoryPacks.Add(header);
                }
            }

        }

        #region Helper
        /// <summary>
        /// parse the title info
        /// </summary>
        /// <param name="sig"></param>
        /// <param name="owner"></param>
        /// <param name="version"></param>
        /// <param name="byteOrder"></param>
        /// <param name="modelType"></param>
        /// <returns></returns>
        private static bool ParseTitleInfo(String sig, out String owner, out String version, out ByteOrder byteOrder, out UInt32 modelType)
        {
            // The outputs get defaults first, so a false return still leaves BigEndian, model 0
            // and empty strings.
            owner = "";
            version = "";
            byteOrder = ByteOrder.BigEndian;
            modelType = 0;

            if (String.IsNullOrEmpty(sig))
            {
                return false;
            }
            bool bResult = false;
            // The signature is a caret-separated list of key=value fields; keys match
            // case-insensitively and fields without = are skipped. Example: o=0^m=42 yields
            // LittleEndian and model 42 and returns true.
            string[] parts = sig.Split(new char[] { '^' });
            foreach (string part in parts)
            {
                int index = part.IndexOf('=');
                if (index == -1)
                {
                    continue;
                }
                string key = part.Substring(0, index);
                // Only the first = splits key from value, so a value may itself contain =.
                string value = part.Substring(index + 1);
                if (String.Equals(key, "v", StringComparison.OrdinalIgnoreCase))
                {
                    version = value;
                    bResult = true;
                }
                else if (String.Equals(key, "o", StringComparison.OrdinalIgnoreCase))
                {
                    // An o value of 0 selects LittleEndian and every other number BigEndian; a
                    // non-numeric value throws from Convert.ToUInt32 rather than returning false.
                    switch (Convert.ToUInt32(value))
                    {
                        case 0:
                        {
                            byteOrder = ByteOrder.LittleEndian;
                        }
                        break;
                        case 3:
                        {
                            byteOrder = ByteOrder.BigEndian;
                        }
                        break;
                        default:
                        {
                            byteOrder = ByteOrder.BigEndian;
                        }
                        break;

                    }
                    // The result is true as soon as any recognised key appears, even if m is
                    // absent, which is why callers also check modelType.
                    bResult = true;
                }
                else if (String.Equals(key, "s", StringComparison.OrdinalIgnoreCase))
                {
                    owner = value;
                    bResult = true;
                }
                else if (String.Equals(key, "m", StringComparison.OrdinalIgnoreCase))
                {
                    // A later field with the same key overwrites an earlier one, so the last
                    // occurrence wins.
                    modelType = Convert.ToUInt32(value);
                    bResult = true;
                }
            }
            return bResult;
        }       
        
        /// <summary>
        /// Splits flash packs by the directory part of their dictionary key. Packs at the root are
        /// all added. Packs in subdirectories contribute only the best-fitting group of fonts for
        /// each root language pack, plus one group of mandatory packs.
        /// </summary>
        private static void ScanInfoForITM(List<PackHeader> packs, Dictionary<String, SRecord> flashPacks, ReleaseID resID)
        {
            List<PackHeader> firstPackHeaders = new List<PackHeader>();
            Dictionary<string, List<PackHeader>> pathPacks = new Dictionary<string, List<PackHeader>>();

            foreach (KeyValuePair<string, SRecord> flashPack in flashPacks)
            {
                PackHeader pack = CreateInfoFromFPImage(flashPack.Value.Image, resID);
                if (pack != null)
                {
                    // Both slash styles are normalised to backslash so either separator marks a
                    // directory; keys without one are root packs.
                    string packKey = flashPack.Key.Replace('/','\\');
                    int pos = packKey.LastIndexOf('\\');
                    if (pos < 0)
                    {
                        firstPackHeaders.Add(pack);                        
                    }
                    else
                    {
                        // Packs are grouped by their trimmed directory path, and the file name
                        // part is dropped.
                        string path = packKey.Substring(0, pos).Trim();
                        if (pathPacks.ContainsKey(path))
                        {
                            pathPacks[path].Add(pack);
                        }
                        else
                        {
                            List<PackHeader> headers = new List<PackHeader>();
                            headers.Add(pack);
                            pathPacks.Add(path, headers);
                        }
                    }
                }
            }

            packs.AddRange(firstPackHeaders);

            // Without subdirectories, only the root packs are returned.
            if (pathPacks.Count > 0)
            {
                foreach (PackHeader header in firstPackHeaders)
                {
                    if (header.type == fp_pack_type_t.FP_PCKT_TYPE_LANGUAGE)
                    {
                        UInt32 maxFontLength = 0;
                        List<PackHeader> selectedFontHeaders = new List<PackHeader>();

                        // For each root language pack, the directory whose matching fonts (same
                        // languageFontID) have the largest total size is chosen. Example:
                        // directory A with fonts of 100 and 200 beats B with 250. Ties keep the
                        // directory seen first, and a total of zero never selects one.
                        foreach (KeyValuePair<string, List<PackHeader>> pair in pathPacks)
                        {
                            UInt32 lengthTotal = 0;
                            List<PackHeader> fontHeaders = new List<PackHeader>();
                            foreach (PackHeader temp in pair.Value)
                            {
                                if (temp.type == fp_pack_type_t.FP_PCKT_TYPE_FONT && temp.languageFontID == header.languageFontID)
                                {
                                    fontHeaders.Add(temp);
                                    lengthTotal += temp.size;
                                }
                            }
                            if (lengthTotal > maxFontLength)
                            {
                                maxFontLength = lengthTotal;
                                selectedFontHeaders.Clear();
                                selectedFontHeaders.AddRange(fontHeaders);
                            }
                        }
                        foreach (PackHeader temp in selectedFontHeaders)
                        {
                            // Fonts already added for an earlier language pack aren't added twice.
                            if (!packs.Contains(temp))
                            {
                                packs.Add(temp);
                            }
                        }
                    }
                }

                UInt32 maxMandatoryLength = 0;
                List<PackHeader> selectedMandatoryHeaders = new List<PackHeader>();
                // Across directories, the group of packs that are not font, language or local
                // language with the largest total size is chosen as a whole, with the same tie and
                // zero rules as for fonts.
                foreach (KeyValuePair<string, List<PackHeader>> pair in pathPacks)
                {
                    UInt32 lengthTotal = 0;
                    List<PackHeader> mandatoryHeaders = new List<PackHeader>();
                    foreach (PackHeader tempHeader in pair.Value)
                    {
                        if (tempHeader.type != fp_pack_type_t.FP_PCKT_TYPE_FONT &&
                            tempHeader.type != fp_pack_type_t.FP_PCKT_TYPE_LANGUAGE &&
                            tempHeader.type != fp_pack_type_t.FP_PCKT_TYPE_LOCAL_LANG_PACK)
                        {
                            mandatoryHeaders.Add(tempHeader);
                            lengthTotal += tempHeader.size;
                        }
                    }
                    if (lengthTotal > maxMandatoryLength)
                    {
                        maxMandatoryLength = lengthTotal;
                        selectedMandatoryHeaders.Clear();
                        selectedMandatoryHeaders.AddRange(mandatoryHeaders);
                    }
                }
                packs.AddRange(selectedMandatoryHeaders);
            }
        }
        
        /// <summary>
        /// Create Info From FPImage;
        /// </summary>
        /// <param name="fpImage"></param>
        /// <param name="resID"></param>
        /// <returns></returns>
        private static PackHeader CreateInfoFromFPImage(MemoryImage fpImage, ReleaseID resID)
        {
            // A null or empty image gives null, so ScanInfo skips it.
            if (fpImage == null || fpImage.Size == 0)
            {
                return null;
            }
            // The header and the type-specific info are both read from the first unit of the
            // image, after CompactUnits has been called on it.
            fpImage.CompactUnits();
            fp_header_t header = new fp_header_t();
            header.GetHeaderfromRawData(fpImage[0].Data);
            // The release ID's own byte order drives both the header check and the info decoding.
            if (AnalizeHeader(header, resID, resID.ByteOrder))
            {
                return CreateInfo(header, fpImage[0].Data, resID.ByteOrder);
            }
            return null;
        }
        
        /// <summary>
        /// Set different actions according to the dependence
        /// </summary>
        /// <param name="dependence"></param>
        /// <param name="pInfo"></param>
        private static void TranslateDependenceAction(FP_DEPENDENCE_E dependence, PackHeader pInfo)
        {
            // Only the flags of the clone passed in change; dependence kinds other than the two
            // listed leave them as they were.
            switch (dependence)
            {
                case FP_DEPENDENCE_E.FP_DEPENDENCE_DESELECT:
                    pInfo.select = true;
                    pInfo.enable = false;
                    break;
                case FP_DEPENDENCE_E.FP_DEPENDENCE_SELECT:
                    pInfo.select = false;
                    pInfo.enable = true;
                    break;
                default:
                    break;
            }
        }
        #endregion
    }
}
