/*
 * Reads and rewrites password, address and IP fields inside ISH items of a codeplug PBA. Every
 * public method gets the item collection from the PBA, matches items by IshType, and reads or
 * writes fixed byte offsets in the item's Data array in place. After any write, UpdateIshItemCRC
 * stores a CRC-16 big-endian in the item's last two bytes. The re-keying methods decrypt each
 * stored cipher with one key and check that the result is printable ASCII, falling back to empty
 * or a default password. They then re-encrypt it with the other key and write it back at the same
 * width. The class holds no state beyond its constants.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.Pba;
using authAES;
using GeneralError;

namespace Pritatro.Common.Communication
{
    [SuppressMessage("Microsoft.Design", "CA1055:UriReturnValuesShouldNotBeStrings")]
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
    [SuppressMessage("Microsoft.Design", "CA1814:PreferJaggedArraysOverMultidimensional")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
    [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
    [SuppressMessage("Microsoft.Performance", "CA1818:DoNotConcatenateStringsInsideLoops")]
    [SuppressMessage("Microsoft.Security", "CA2105:ArrayFieldsShouldNotBeReadOnly")]
    [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
    [SuppressMessage("Microsoft.Usage", "CA1814:PreferJaggedArraysOverMultidimensional",
        MessageId = "Multidimensional")]
    [SuppressMessage("Microsoft.Naming", "CA1703:ResourceStringsShouldBeSpelledCorrectly",
        MessageId = "pemptykey", Scope = "type",
        Target = "Pritatro.Common.Communication.CodeplugParseHelper")]
    [SuppressMessage("Microsoft.Naming", "CA1703:ResourceStringsShouldBeSpelledCorrectly",
        MessageId = "pemptyiv", Scope = "type",
        Target = "Pritatro.Common.Communication.CodeplugParseHelper")]
    [SuppressMessage("Microsoft.Naming", "CA1703:ResourceStringsShouldBeSpelledCorrectly",
        MessageId = "Fail", Scope = "type",
        Target = "Pritatro.Common.Communication.CodeplugParseHelper")]
    [SuppressMessage("Microsoft.Naming", "CA1703:ResourceStringsShouldBeSpelledCorrectly",
        MessageId = "nativeslot", Scope = "type",
        Target = "Pritatro.Common.Communication.CodeplugParseHelper")]
    [SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly",
    MessageId = "NVMParams", Scope = "type",
    Target = "Pritatro.Common.Communication.CodeplugParseHelper")]
    internal class CodeplugParseHelper
    {
        // Byte width of each of the two clear-password regions, head and tail, in ISH 1028.
        private static readonly int CLEAR_PASSWORD_LEN = 34;

        private const int ISH_DATA_START_FIELD = 1;
        // Every item keeps its CRC in its last two bytes. Range lengths below subtract these two
        // bytes so the CRC is never included in itself.
        private const int ISH_CHECKSUM_FIELD_LEN = 2;

        private const int ISH_TYPE_RADIO_PARAM = 900;
        private const int wifiOTAHeaderISH = 903;
        private const int wifiNVMEDMParamIshType = 1027;
        private const int wifiNVMClearAESPasswordISH = 1028;
        private const int wifiNVMParamSecuirtyAESPasswordISH = 1150;
        private const int wifiOTAPasswordListEnhancedISH = 1160;
        private const int wifiOTAPasswordListISH = 3676;
        private const int wifiOTAPasswordListSharedISH = 3664;
        private const int wifiOTAPasswordListEnhancedSharedISH = 3665;
        // These two constants have the same values as wifiOTAPasswordListSharedISH and
        // wifiOTAPasswordListEnhancedSharedISH (3664 and 3665). An item of either type is
        // therefore matched by both re-keying methods.
        private const int wifiOTAExternalDMParamsISH = 3664;
        private const int wifiOTAExternalDMParamsSharedISH = 3665;

        private const int WIFI_PASSWORD_ENABLE_FLAG = 1;
        private const int AES_PASSWORD_MAXLEN = 48;

        // The head region covers bytes 103 to 136 and the tail region bytes 155 to 188, each
        // CLEAR_PASSWORD_LEN wide.
        private const int CLEAR_PASSWORD_HEAD_OFFSET = 103;
        private const int CLEAR_PASSWORD_TAIL_OFFSET = 155;
        // Maximum byte count accepted for the written head. In BigEndianUnicode that is four
        // characters.
        private const int CWR_MAX_PASSWORD_SIZE = 8;

        // Bytes 1–2 and bytes 11–12 each hold a big-endian 16-bit value. Depending on the ISH,
        // that value is a segment stride or a segment count.
        private const int NUM_PARAMS_FIELD_1 = 1;
        private const int NUM_PARAMS_FIELD_2 = 2;
        private const int TOTAL_LEN_FIELD_1 = 11;
        private const int TOTAL_LEN_FIELD_2 = 12;

        private const int CUSTOMDATA_DATA_START_FIELD = 19;
        private const int CUSTOMDATA_DATA_START_FIELD_LEGACY = 7;
        private const int SSID_COUNT_OFFSET_FOR_ENHANCED_SHARED_ISH = 94;
        private const int WIFI_SSID_FIXED_SEGMENT_LENGTH = 99;
        private const int WIFI_SSID_FIXED_SEGMENT_LENGTH_ENHANCED = 139;

        // Each WiFi password cipher takes 64 bytes. The decrypted text may hold at most 63
        // characters, and re-encryption must produce exactly 64 bytes again.
        private const int PW_USED_FIELD_LENGTH = 64;
        private const int PW_EXPAND_FIELD_LENGTH = 64;
        private const int DEFAULT_PW_USED_FLEN = 63;
        private const int DEFAULT_NEW_ENC_TYPE = 4;

        private const char FILLER_CHARACTER = '0';
        private const char MIN_ASCII_STRING_SPACE = ' ';
        private const char MAX_ASCII_STRING_SPACE = '~';

        // The ISH 1027 cipher sits at bytes 396 to 428, so an item must have at least this many
        // bytes before it is touched.
        private const int EXTERNAL_DM_MIN_DATA_LEN = 430;
        private const int EXTERNAL_DATA_MODEM_USER_PWD_CIPHER_ENTRIES_START_FIELD = 396;
        private const int EXTERNAL_DM_USER_PWD_CIPHER_LEN = 33;
        private const int EXTERNAL_DM_USER_PWD_LEN = 32;
        private const int EXTERNAL_DM_SEC_TOKEN_START_FIELD_LEGACY = 7;
        private const int EXTERNAL_DM_SEC_TOKEN_START_FIELD_ENHANCED = 61;
        private const string DEFAULT_EXTERNAL_DM_PWD = "12345";

        // Two byte offsets in the SRB passed to UpdateIPAddress, each set to ENABLE_ALL_IP.
        private const int IPADDRESS_DYNAMIC_SIZE_FIELD_OFFSET1 = 18;
        private const int IPADDRESS_DYNAMIC_SIZE_FIELD_OFFSET2 = 34;
        private const byte ENABLE_ALL_IP = 111;

        #region Reading codeplug Routine

        /// <summary>
        /// This method reads WiFIOTA encryption flag from PBA passed as parameter and 
        /// PBA passed should contain ISH 903.
        /// </summary>
        /// <param name="pba">PbaObject</param>
        /// <returns>bool</returns>
        public static bool ReadEncryptPasswordFlag(PbaObject pba)
        {
            IshItemCollection ishItems = pba.GetCodeplugInIshItemCollection();

            bool encryptFlag = false;

            // An empty collection, or one without ISH 903, returns false.
            if (ishItems.Count > 0)
            {
                foreach (KeyValuePair<IshHeader, IshItem> kvPair in ishItems)
                {

                    if (kvPair.Key.IshType == wifiOTAHeaderISH)
                    {
                        int len = kvPair.Value.Data.Length;
                        CalcuateCRC16(kvPair.Value.Data, ISH_DATA_START_FIELD,
                            len - ISH_DATA_START_FIELD - ISH_CHECKSUM_FIELD_LEN);

                        int encryptSetting = ISH_DATA_START_FIELD;

                        // Only bit 0 of data byte 1 counts. For example, 0x03 gives true and 0x02
                        // gives false.
                        if ((kvPair.Value.Data[encryptSetting] & WIFI_PASSWORD_ENABLE_FLAG) != 0)
                        {
                            encryptFlag = true;
                        }
                        else
                        {
                            encryptFlag = false;
                        }
                        break;
                    }
                }
            }
            return encryptFlag;
        }

        /// <summary>
        /// This method reads WiFIOTA Encrypted Password from PBA passed as parameter and 
        /// PBA passed should contain ISH 1150.
        /// </summary>
        /// <param name="pba">PbaObject</param>
        /// <returns>string</returns>
        public static string ReadEncryptPassword(PbaObject pba)
        {
            IshItemCollection ishItems = pba.GetCodeplugInIshItemCollection();
            string encryptPassword = string.Empty;

            foreach (KeyValuePair<IshHeader, IshItem> kvPair in ishItems)
            {
                if (kvPair.Key.IshType == wifiNVMParamSecuirtyAESPasswordISH)
                {
                    int len = kvPair.Value.Data.Length;
                    CalcuateCRC16(kvPair.Value.Data, ISH_DATA_START_FIELD,
                       len - ISH_DATA_START_FIELD - ISH_CHECKSUM_FIELD_LEN);

                    // Takes the 48 bytes at offsets 1 to 48 of the first ISH 1150 and returns them
                    // as a hex string. The result is empty if the item is absent.
                    int encryptPasswordOffset = ISH_DATA_START_FIELD;
                    int encryptPasswordLen = AES_PASSWORD_MAXLEN;
                    byte[] encryptPasswordArray = new byte[encryptPasswordLen];
                    Array.Copy(kvPair.Value.Data, encryptPasswordOffset, encryptPasswordArray, 0,
                        encryptPasswordLen);
                    encryptPassword = AESCryptography.HEXString(encryptPasswordArray);
                    break;
                }
            }
            return encryptPassword;
        }

        /// <summary>
        /// This method reads WiFIOTA Non-Secure Password from PBA passed as parameter and 
        /// PBA passed should contain ISH 1028.
        /// </summary>
        /// <param name="pba">PbaObject</param>
        /// <returns>string</returns>
        public static string ReadClearPassword(PbaObject pba)
        {
            IshItemCollection ishItems = pba.GetCodeplugInIshItemCollection();
            string clearPassword = string.Empty;

            foreach (KeyValuePair<IshHeader, IshItem> kvPair in ishItems)
            {
                if (kvPair.Key.IshType == wifiNVMClearAESPasswordISH)
                {
                    int len = kvPair.Value.Data.Length;
                    CalcuateCRC16(kvPair.Value.Data, ISH_DATA_START_FIELD,
                       len - ISH_DATA_START_FIELD - ISH_CHECKSUM_FIELD_LEN);

                    // The hex of the head bytes (103–136) comes first, followed by the hex of the
                    // tail bytes (155–188). The regions are not decoded as text here.
                    int clearPasswordHeadOffset = CLEAR_PASSWORD_HEAD_OFFSET;
                    int clearPasswordHeadLen = CLEAR_PASSWORD_LEN;
                    byte[] clearPasswordHeadArray = new byte[clearPasswordHeadLen];
                    Array.Copy(kvPair.Value.Data, clearPasswordHeadOffset, clearPasswordHeadArray, 0,
                        clearPasswordHeadLen);
                    clearPassword = AESCryptography.HEXString(clearPasswordHeadArray);

                    int clearPasswordTailOffset = CLEAR_PASSWORD_TAIL_OFFSET;
                    byte[] clearPasswordTailArray = new byte[clearPasswordHeadLen];
                    Array.Copy(kvPair.Value.Data, clearPasswordTailOffset, clearPasswordTailArray, 0,
                        clearPasswordHeadLen);
                    clearPassword += AESCryptography.HEXString(clearPasswordTailArray);

                    break;
                }
            }
            return clearPassword;
        }
        #endregion reading Codeplug Routine

        #region Update Codeplug Routine

        /// <summary>
        /// This method updates WiFIOTA Encrypted and Non-Secure Password with
        /// new encryption key passed as parameter
        /// </summary>
        /// <param name="pba">PbaObject</param>
        /// <param name="generateLedaLF2FBased">Layout the AMP password helper asks for; false, the layout written here.</param>
        public static void UpdateWiFiEncryptPassword(PbaObject pba, byte[] decryptKey, byte[] encryptKey, bool generateLedaLF2FBased = false)
        {
            int checksumOffset = 0;
            int dataSegmentsCount = 0;
            byte[] dataSegment = null;

            // The items are changed in place, so the caller's PBA holds the re-encrypted passwords
            // after this returns.
            IshItemCollection ishItems = pba.GetCodeplugInIshItemCollection();

            foreach (KeyValuePair<IshHeader, IshItem> kvPair in ishItems)
            {
                // 3676 = NVMParamWiFiOtaInfo
                // 1160 = NVMParamWiFiOtaHotspotList
                // 3664 = NVMParamWiFiOTAInfoShared
                // 3665 = NVMParamWiFiOTAHotspotListShared

                // Handle both type of ISH (3676 and 1160) 
                // 1160 - enhanced ISH
                // 3676 - legacy ISH
                if ((kvPair.Key.IshType == wifiOTAPasswordListEnhancedISH) ||
                    (kvPair.Key.IshType == wifiOTAPasswordListISH))
                {
                    // Legacy ISH 3676 starts at byte 7 with a fixed stride of 99 and takes its
                    // count from bytes 1–2.
                    int dataSegmentStartOffsetInSRB = CUSTOMDATA_DATA_START_FIELD;
                    int fixedSegmentLength = WIFI_SSID_FIXED_SEGMENT_LENGTH;
                    int dataLength = kvPair.Value.Data.Length;

                    CalcuateCRC16(kvPair.Value.Data, checksumOffset,
                        dataLength - ISH_CHECKSUM_FIELD_LEN);

                    if (kvPair.Key.IshType == wifiOTAPasswordListEnhancedISH)
                    {
                        dataSegmentStartOffsetInSRB = CUSTOMDATA_DATA_START_FIELD;
                        // Enhanced ISH 1160 starts at byte 19. It reads its stride from bytes 1–2
                        // and its count from bytes 11–12. For example, 0x00 0x8B gives a stride of
                        // 139, so segment 2 starts at 19 + 2 × 139 = 297.
                        fixedSegmentLength = (int)kvPair.Value.Data[NUM_PARAMS_FIELD_1]<< 8 | (int)kvPair.Value.Data[NUM_PARAMS_FIELD_2];

                        dataSegmentsCount = (int)kvPair.Value.Data[TOTAL_LEN_FIELD_1]<< 8 | (int)kvPair.Value.Data[TOTAL_LEN_FIELD_2];
                    }
                    else
                    {
                        dataSegmentStartOffsetInSRB = CUSTOMDATA_DATA_START_FIELD_LEGACY;

                        dataSegmentsCount = (int)kvPair.Value.Data[NUM_PARAMS_FIELD_1]<< 8 | (int)kvPair.Value.Data[NUM_PARAMS_FIELD_2];
                    }

                    dataSegment = new byte[PW_USED_FIELD_LENGTH];

                    string tempClearWiFiPwd = string.Empty;

                    // A count of zero leaves every segment alone, but the CRC is still rewritten
                    // below.
                    for (int segmentIndex = 0; segmentIndex < dataSegmentsCount; segmentIndex++)
                    {
                        string encodedPwd;
                        Array.Clear(dataSegment, 0, PW_USED_FIELD_LENGTH);
                        Array.Copy(kvPair.Value.Data, dataSegmentStartOffsetInSRB +
                            (segmentIndex * fixedSegmentLength),
                            dataSegment, 0, PW_USED_FIELD_LENGTH);

                        encodedPwd = AESCryptography.HEXString(dataSegment);

                        // HEXString output made only of '0' characters means the 64 bytes are all
                        // zero. Such an unused slot is re-encrypted as an empty password instead
                        // of being decrypted.
                        bool isAllZeros = true;
                        foreach (char compareChar in encodedPwd)
                        {
                            if (compareChar != FILLER_CHARACTER)
                            {
                                isAllZeros = false;
                                break;
                            }
                        }

                        if (isAllZeros == true)
                        {
                            tempClearWiFiPwd = string.Empty;
                        }
                        else
                        {
                            tempClearWiFiPwd = authAES.AESCryptography.AESDecrypt_Ex(encodedPwd, decryptKey, 0, DEFAULT_NEW_ENC_TYPE);
                        }

                        // Check whether WiFi password is valid or not
                        // If WiFi Password is invalid ASCII string, set it to EMPTY
                        if (IsValidASCIIPwdString(tempClearWiFiPwd, DEFAULT_PW_USED_FLEN) == false)
                        {
                            tempClearWiFiPwd = string.Empty;
                        }

                        // Fit to nearest multiple of 16
                        byte[] updatedEncyptedWiFiPwd = AESCryptography.HexString2Bytes(
                                    AESCryptography.AESEncrypt_Ex(tempClearWiFiPwd, encryptKey, 0, DEFAULT_NEW_ENC_TYPE));

                        // If the new cipher is any size other than 64 bytes, the method throws
                        // InsufficientMemory. Segments already rewritten in this item keep their
                        // new values, and the CRC is not updated.
                        if (updatedEncyptedWiFiPwd.Length != PW_EXPAND_FIELD_LENGTH)
                        {
                            throw new GeneralException(GeneralErrorCode.InsufficientMemory);
                        }

                        int sourceOffset = 0;

                        // copy updated encrypted value to
                        Array.Copy(updatedEncyptedWiFiPwd, sourceOffset, kvPair.Value.Data,
                            dataSegmentStartOffsetInSRB + (segmentIndex * fixedSegmentLength),
                            PW_EXPAND_FIELD_LENGTH);
                    }

                    byte[] ishData = kvPair.Value.Data;
                    // The CRC covers bytes 0 to len−3 and is written to the last two bytes.
                    UpdateIshItemCRC(ref ishData, checksumOffset,
                        dataLength - ISH_CHECKSUM_FIELD_LEN);
                }

                // 3664 = NVMParamWiFiOTAInfoShared
                // 3665 = NVMParamWiFiOTAHotspotListShared
                if (kvPair.Key.IshType == wifiOTAPasswordListEnhancedSharedISH ||
                    kvPair.Key.IshType == wifiOTAPasswordListSharedISH)
                {
                    // Shared ISH 3664 starts at byte 7 with a stride of 139 and takes its count
                    // from bytes 1–2.
                    int dataSegmentStartOffsetInSRB = CUSTOMDATA_DATA_START_FIELD_LEGACY;
                    int fixedSegmentLength = WIFI_SSID_FIXED_SEGMENT_LENGTH_ENHANCED;
                    int dataLength = kvPair.Value.Data.Length;

                    CalcuateCRC16(kvPair.Value.Data, checksumOffset,
                        dataLength - ISH_CHECKSUM_FIELD_LEN);

                    if (kvPair.Key.IshType == wifiOTAPasswordListEnhancedSharedISH)
                    {
                        // Enhanced shared ISH 3665 starts at byte 94. It reads its stride from
                        // bytes 1–2 and its count from bytes 11–12.
                        dataSegmentStartOffsetInSRB = SSID_COUNT_OFFSET_FOR_ENHANCED_SHARED_ISH;

                        fixedSegmentLength = (int)kvPair.Value.Data[NUM_PARAMS_FIELD_1] << 8 | (int)kvPair.Value.Data[NUM_PARAMS_FIELD_2];

                        dataSegmentsCount = (int)kvPair.Value.Data[TOTAL_LEN_FIELD_1] << 8 | (int)kvPair.Value.Data[TOTAL_LEN_FIELD_2];
                    }
                    else
                    {
                        dataSegmentStartOffsetInSRB = CUSTOMDATA_DATA_START_FIELD_LEGACY;

                        dataSegmentsCount = (int)kvPair.Value.Data[NUM_PARAMS_FIELD_1] << 8 | (int)kvPair.Value.Data[NUM_PARAMS_FIELD_2];
                    }

                    dataSegment = new byte[PW_USED_FIELD_LENGTH];

                    string tempClearWiFiPwd = string.Empty;

                    // Each segment goes through the same steps as the non-shared branch: all-zero
                    // means empty, otherwise decrypt, then check the ASCII text, re-encrypt, check
                    // the size and write back.
                    for (int segmentIndex = 0; segmentIndex < dataSegmentsCount; segmentIndex++)
                    {
                        string encodedPwd;
                        Array.Clear(dataSegment, 0, PW_USED_FIELD_LENGTH);
                        Array.Copy(kvPair.Value.Data, dataSegmentStartOffsetInSRB +
                            (segmentIndex * fixedSegmentLength),
                            dataSegment, 0, PW_USED_FIELD_LENGTH);

                        encodedPwd = AESCryptography.HEXString(dataSegment);

                        bool isAllZeros = true;
                        foreach (char compareChar in encodedPwd)
                        {
                            if (compareChar != FILLER_CHARACTER)
                            {
                                isAllZeros = false;
                                break;
                            }
                        }

                        if (isAllZeros == true)
                        {
                            tempClearWiFiPwd = string.Empty;
                        }
                        else
                        {
                            tempClearWiFiPwd = authAES.AESCryptography.AESDecrypt_Ex(encodedPwd, decryptKey, 0, DEFAULT_NEW_ENC_TYPE);
                        }

                        // Check whether WiFi password is valid or not
                        // If WiFi Password is invalid ASCII string, set it to EMPTY
                        if (IsValidASCIIPwdString(tempClearWiFiPwd, DEFAULT_PW_USED_FLEN) == false)
                        {
                            tempClearWiFiPwd = string.Empty;
                        }

                        // Fit to nearest multiple of 16
                        byte[] updatedEncyptedWiFiPwd = AESCryptography.HexString2Bytes(
                                    AESCryptography.AESEncrypt_Ex(tempClearWiFiPwd, encryptKey, 0, DEFAULT_NEW_ENC_TYPE));

                        if (updatedEncyptedWiFiPwd.Length != PW_EXPAND_FIELD_LENGTH)
                        {
                            throw new GeneralException(GeneralErrorCode.InsufficientMemory);
                        }

                        int sourceStart = 0;

                        // copy updated encrypted value to
                        Array.Copy(updatedEncyptedWiFiPwd, sourceStart,
                            kvPair.Value.Data, dataSegmentStartOffsetInSRB +
                            (segmentIndex * fixedSegmentLength), PW_EXPAND_FIELD_LENGTH);
                    }

                    byte[] ishData = kvPair.Value.Data;
                    UpdateIshItemCRC(ref ishData, checksumOffset,
                      dataLength - ISH_CHECKSUM_FIELD_LEN);
                }
            }
        }

        ///<summary>
        /// Method to check whether given string is valid or not
        /// upto given length
        /// </summary>
        private static bool IsValidASCIIPwdString(string pwd, int length)
        {
            // The string fails if it is longer than the limit or has any character outside space
            // (0x20) to '~' (0x7E). An empty string passes.
            if (pwd.Length > length)
            {
                return false;
            }

            foreach (char pwdChar in pwd)
            {
                if ((pwdChar > MAX_ASCII_STRING_SPACE) || (pwdChar < MIN_ASCII_STRING_SPACE))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// This method updates WiFIOTA Encrypted and External DM Non-Secure Password with
        /// new encryption key passed as parameter
        /// </summary>
        /// <param name="pba">PbaObject</param>
        /// <param name="generateLedaLF2FBased">Layout the AMP password helper asks for; false, the layout written here.</param>
        public static void UpdateExternalDataModemEncryptPassword(PbaObject pba, byte[] decryptKey, byte[] encryptKey, bool generateLedaLF2FBased = false)
        {
            string clearPwd = string.Empty;
            // The cipher width is fixed at 33 bytes for both item kinds below.
            IshItemCollection ishItems = pba.GetCodeplugInIshItemCollection();
            int cipherLen = EXTERNAL_DM_USER_PWD_CIPHER_LEN;

            foreach (KeyValuePair<IshHeader, IshItem> kvPair in ishItems)
            {
                if (kvPair.Key.IshType == wifiNVMEDMParamIshType)
                {
                    clearPwd = string.Empty;

                    int len = kvPair.Value.Data.Length;
                    if (len < EXTERNAL_DM_MIN_DATA_LEN)
                    {
                        // Returns from the whole method, not just this item, so any item after a
                        // short ISH 1027 is left as it is.
                        return;
                    }
                    CalcuateCRC16(kvPair.Value.Data, ISH_DATA_START_FIELD,
                       len - ISH_DATA_START_FIELD - ISH_CHECKSUM_FIELD_LEN);

                    // Reads the single 33-byte cipher at bytes 396 to 428.
                    int encryptPasswordOffset = EXTERNAL_DATA_MODEM_USER_PWD_CIPHER_ENTRIES_START_FIELD;
                    int encryptPasswordLen = cipherLen;
                    byte[] encryptPasswordArray = new byte[encryptPasswordLen];
                    Array.Copy(kvPair.Value.Data, encryptPasswordOffset, encryptPasswordArray, 0,
                        encryptPasswordLen);

                    string encodedPwd = AESCryptography.HEXString(encryptPasswordArray);

                    bool isAllZeros = true;
                    foreach (char compareChar in encodedPwd)
                    {
                        if (compareChar != FILLER_CHARACTER)
                        {
                            isAllZeros = false;
                            break;
                        }
                    }

                    if (isAllZeros == true)
                    {
                        // An all-zero cipher is replaced by DEFAULT_EXTERNAL_DM_PWD, not an empty
                        // string.
                        clearPwd = DEFAULT_EXTERNAL_DM_PWD;
                    }
                    else
                    {
                       // The external modem cipher uses encryption type 3 (DEFAULT_NEW_ENC_TYPE −
                       // 1), unlike the WiFi password lists, which use 4.
                       clearPwd = authAES.AESCryptography.AESDecrypt_Ex(encodedPwd, decryptKey, 0, DEFAULT_NEW_ENC_TYPE - 1);
                    }

                    // Check whether External Data Modem  password is valid or not
                    // If External modem Password is invalid ASCII string, set it to the default
                    if (IsValidASCIIPwdString(clearPwd, EXTERNAL_DM_USER_PWD_LEN) == false)
                    {
                        clearPwd = DEFAULT_EXTERNAL_DM_PWD;
                    }

                    // Need to copy only cipher length bytes. Encrypted Password Entry is WiFiOTA
                    // Non-Secure Password. But Cipher block can have extra 16 bytes at the end for padding of AES data.
                    // WiFiOTA Non-Secure PWD would have max length of 32. So 66 chars of Cipher data is represented by WiFiOTA Non-Secure Password.
                    byte[] updatedEncyptedWiFiPwd = AESCryptography.HexString2Bytes(AESCryptography.AESEncrypt_Ex(clearPwd, encryptKey, 0, DEFAULT_NEW_ENC_TYPE - 1).Substring(0, cipherLen * 2));
                    int sourceOffset = 0;

                    // copy updated encrypted value to
                    Array.Copy(updatedEncyptedWiFiPwd, sourceOffset, kvPair.Value.Data, encryptPasswordOffset, encryptPasswordLen);
                    byte[] ishData = kvPair.Value.Data;
                    // The CRC here covers bytes 1 to len−3, unlike the list branch below, which
                    // starts at byte 0.
                    UpdateIshItemCRC(ref ishData, ISH_DATA_START_FIELD, len - ISH_DATA_START_FIELD - ISH_CHECKSUM_FIELD_LEN);
                }
                else if (kvPair.Key.IshType == wifiOTAExternalDMParamsSharedISH ||
                    kvPair.Key.IshType == wifiOTAExternalDMParamsISH)
                {
                    clearPwd = string.Empty;

                    int len = kvPair.Value.Data.Length;
                    int fixedSegmentLength = WIFI_SSID_FIXED_SEGMENT_LENGTH_ENHANCED;
                    int secureTokenStartOffset;
                    int dataSegmentsCount;
                    // Type 3665 starts at byte 61 and reads its stride from bytes 1–2 and its
                    // count from bytes 11–12. Type 3664 starts at byte 7 with a stride of 139 and
                    // takes its count from bytes 1–2.
                    if (kvPair.Key.IshType == wifiOTAExternalDMParamsSharedISH)
                    {
                        secureTokenStartOffset = EXTERNAL_DM_SEC_TOKEN_START_FIELD_ENHANCED;
                        fixedSegmentLength = (int)kvPair.Value.Data[NUM_PARAMS_FIELD_1] << 8 | (int)kvPair.Value.Data[NUM_PARAMS_FIELD_2];
                        dataSegmentsCount = (int)kvPair.Value.Data[TOTAL_LEN_FIELD_1] << 8 | (int)kvPair.Value.Data[TOTAL_LEN_FIELD_2];
                    }
                    else
                    {
                        secureTokenStartOffset = EXTERNAL_DM_SEC_TOKEN_START_FIELD_LEGACY;
                        dataSegmentsCount = (int)kvPair.Value.Data[NUM_PARAMS_FIELD_1] << 8 | (int)kvPair.Value.Data[NUM_PARAMS_FIELD_2];
                    }

                    CalcuateCRC16(kvPair.Value.Data, ISH_DATA_START_FIELD,
                       len - ISH_DATA_START_FIELD - ISH_CHECKSUM_FIELD_LEN);

                    byte[] encryptPasswordArray = new byte[cipherLen];
                    string encodedPwd = string.Empty;
                    // Segment i's cipher begins at start + i × stride. For example, type 3664 with
                    // a stride of 139 puts segment 1 at 7 + 139 = 146.
                    for (int segmentIndex = 0; segmentIndex < dataSegmentsCount; segmentIndex++)
                    {
                        Array.Clear(encryptPasswordArray, 0, cipherLen);
                        Array.Copy(kvPair.Value.Data, secureTokenStartOffset + (segmentIndex * fixedSegmentLength),
                            encryptPasswordArray, 0, cipherLen);

                        encodedPwd = AESCryptography.HEXString(encryptPasswordArray);

                        bool isAllZeros = true;
                        foreach (char compareChar in encodedPwd)
                        {
                            if (compareChar != FILLER_CHARACTER)
                            {
                                isAllZeros = false;
                                break;
                            }
                        }

                        if (isAllZeros == true)
                        {
                            clearPwd = DEFAULT_EXTERNAL_DM_PWD;
                        }
                        else
                        {
                            clearPwd = authAES.AESCryptography.AESDecrypt_Ex(encodedPwd, decryptKey, 0, DEFAULT_NEW_ENC_TYPE - 1);
                        }

                        // Check whether External Data Modem  password is valid or not
                        // If External modem Password is invalid ASCII string, set it to the default
                        if (IsValidASCIIPwdString(clearPwd, EXTERNAL_DM_USER_PWD_LEN) == false)
                        {
                            clearPwd = DEFAULT_EXTERNAL_DM_PWD;
                        }

                        // Need to copy only cipher length bytes. Encrypted Password Entry is WiFiOTA
                        // Non-Secure Password. But Cipher block can have extra 16 bytes at the end for padding of AES data.
                        // WiFiOTA Non-Secure PWD would have max length of 32. So 66 chars of Cipher data is represented by WiFiOTA Non-Secure Password.
                        byte[] updatedEncyptedWiFiPwd = AESCryptography.HexString2Bytes(AESCryptography.AESEncrypt_Ex(clearPwd, encryptKey, 0, DEFAULT_NEW_ENC_TYPE - 1).Substring(0, cipherLen * 2));
                        int sourceOffset = 0;

                        // copy updated encrypted value to
                        Array.Copy(updatedEncyptedWiFiPwd, sourceOffset, kvPair.Value.Data, secureTokenStartOffset + (segmentIndex * fixedSegmentLength), cipherLen);
                    }

                    byte[] ishData = kvPair.Value.Data;
                    // The CRC for the segment list is computed from byte 0.
                    UpdateIshItemCRC(ref ishData, 0, len - ISH_CHECKSUM_FIELD_LEN);
                }
            }
        }

        /// <summary>
        /// Check if a Codeplug (PBA) Contains ISH 1150
        /// </summary>
        /// <param name="pba">PbaObject</param>
        /// <returns>bool</returns>
        public static bool IsPINPSWBlockExist(PbaObject pba)
        {
            bool isExist = false;

            // Returns true as soon as any ISH 1150 item is present.
            IshItemCollection ishItems = pba.GetCodeplugInIshItemCollection();

            foreach (KeyValuePair<IshHeader, IshItem> kvPair in ishItems)
            {
                if (kvPair.Key.IshType == wifiNVMParamSecuirtyAESPasswordISH)
                {
                    isExist = true;
                    break;
                }
            }
            return isExist;
        }

        /// <summary>
        ///  This method Writes Secure AES WiFi Password into Pba.
        /// </summary>
        /// <param name="pbaToWrite">PbaObject</param>
        /// <param name="encryptedPwd">String encrypted Password</param>
        public static void WriteEncryptPassword(PbaObject pbaToWrite, string encryptedPwd)
        {
            IshItemCollection ishItems = pbaToWrite.GetCodeplugInIshItemCollection();

            foreach (KeyValuePair<IshHeader, IshItem> kvPair in ishItems)
            {
                if (kvPair.Key.IshType == wifiNVMParamSecuirtyAESPasswordISH)
                {
                    int encryptPasswordOffset = ISH_DATA_START_FIELD;
                    int encryptPasswordLen = AES_PASSWORD_MAXLEN;

                    int len = kvPair.Value.Data.Length;
                    CalcuateCRC16(kvPair.Value.Data, ISH_DATA_START_FIELD,
                       len - ISH_DATA_START_FIELD - ISH_CHECKSUM_FIELD_LEN);

                    byte[] pwd = AESCryptography.HexString2Bytes(encryptedPwd);

                    // Only a 48-byte cipher is accepted, so the hex string must decode to exactly
                    // AES_PASSWORD_MAXLEN bytes.
                    if (pwd.Length != encryptPasswordLen)
                    {
                        throw new GeneralException(GeneralErrorCode.InsufficientMemory);
                    }

                    // copy new pwd
                    Array.Copy(pwd, 0,
                        kvPair.Value.Data, encryptPasswordOffset,
                        encryptPasswordLen);

                    byte[] ishData = kvPair.Value.Data;
                    UpdateIshItemCRC(ref ishData, ISH_DATA_START_FIELD,
                        len - ISH_DATA_START_FIELD - ISH_CHECKSUM_FIELD_LEN);
                    // Only the first ISH 1150 item is written.
                    break;
                }
            }
        }

        /// <summary>
        /// This method Writes Non-Secure Password into Pba.
        /// </summary>
        /// <param name="pbaToWrite">PbaObject</param>
        /// <param name="targetPwdHead">String Non-Secure Password Head</param>
        /// <param name="targetPwdTail">String Non-Secure Password Tail</param>
        public static void WriteClearPassword(PbaObject pbaToWrite, string targetPwdHead,
            string targetPwdTail)
        {
            IshItemCollection ishItems = pbaToWrite.GetCodeplugInIshItemCollection();

            foreach (KeyValuePair<IshHeader, IshItem> kvPair in ishItems)
            {
                if (kvPair.Key.IshType == wifiNVMClearAESPasswordISH)
                {
                    int clearPasswordHeadOffset = CLEAR_PASSWORD_HEAD_OFFSET;

                    int clearPasswordTailOffset = CLEAR_PASSWORD_TAIL_OFFSET;

                    int len = kvPair.Value.Data.Length;
                    CalcuateCRC16(kvPair.Value.Data, ISH_DATA_START_FIELD,
                       len - ISH_DATA_START_FIELD - ISH_CHECKSUM_FIELD_LEN);

                    // BigEndianUnicode uses two bytes per character. For example, "ab" becomes 00
                    // 61 00 62, so a four-character head fills the 8-byte limit.
                    byte[] targetPwdHeadBytes =
                            System.Text.Encoding.BigEndianUnicode.GetBytes(targetPwdHead);
                    byte[] targetPwdTailBytes =
                            System.Text.Encoding.BigEndianUnicode.GetBytes(targetPwdTail);

                    // The tail may be at most 34 bytes, which is 17 characters.
                    if (targetPwdHeadBytes.Length > CWR_MAX_PASSWORD_SIZE ||
                        targetPwdTailBytes.Length > CLEAR_PASSWORD_LEN)
                    {
                        throw new GeneralException(GeneralErrorCode.InsufficientMemory);
                    }

                    // copy new pwd head
                    Array.Clear(kvPair.Value.Data, clearPasswordHeadOffset, CWR_MAX_PASSWORD_SIZE);
                    Array.Copy(targetPwdHeadBytes, 0,
                        kvPair.Value.Data, clearPasswordHeadOffset,
                        targetPwdHeadBytes.Length);

                    // copy new pwd tail
                    Array.Clear(kvPair.Value.Data, clearPasswordTailOffset, CLEAR_PASSWORD_LEN);
                    Array.Copy(targetPwdTailBytes, 0,
                        kvPair.Value.Data, clearPasswordTailOffset,
                        targetPwdTailBytes.Length);

                    byte[] ishData = kvPair.Value.Data;
                    UpdateIshItemCRC(ref ishData, ISH_DATA_START_FIELD,
                        len - ISH_DATA_START_FIELD - ISH_CHECKSUM_FIELD_LEN);
                    break;
                }
            }
        }

        /// <summary>
        /// This method Updates WiFIOTA IP Address with AD Call enabled and External DM Ip.
        /// </summary>
        /// <param name="Data">SRB Byte array</param>
        public static void UpdateIPAddress(ref byte[] Data)
        {
            // Data is changed in place. The ref is never reassigned, so the caller's array
            // reference stays the same.
            Data[IPADDRESS_DYNAMIC_SIZE_FIELD_OFFSET1] = ENABLE_ALL_IP;
            Data[IPADDRESS_DYNAMIC_SIZE_FIELD_OFFSET2] = ENABLE_ALL_IP;

            // The CRC covers bytes 0 to len−3.
            UpdateIshItemCRC(ref Data, 0, (Data.Length - ISH_CHECKSUM_FIELD_LEN));
        }

        /// <summary>
        /// This method reads the Non-Secure AES WiFi Password from Pba.
        /// </summary>
        /// <param name="pba">PbaObject</param>
        /// <param name="head">String Non-Secure Password</param>
        /// <param name="tail">String Non-Secure Password</param>
        private static void ReadClearPassword(PbaObject pba,
            out string head, out string tail)
        {
            IshItemCollection ishItems = pba.GetCodeplugInIshItemCollection();
            head = string.Empty;
            tail = string.Empty;

            foreach (KeyValuePair<IshHeader, IshItem> kvPair in ishItems)
            {
                if (kvPair.Key.IshType == wifiNVMClearAESPasswordISH)
                {
                    int len = kvPair.Value.Data.Length;
                    CalcuateCRC16(kvPair.Value.Data, ISH_DATA_START_FIELD,
                       len - ISH_DATA_START_FIELD - ISH_CHECKSUM_FIELD_LEN);

                    int clearPasswordHeadOffset = CLEAR_PASSWORD_HEAD_OFFSET;
                    int clearPasswordHeadLen = CLEAR_PASSWORD_LEN;
                    byte[] clearPasswordArray = new byte[clearPasswordHeadLen];
                    Array.Copy(kvPair.Value.Data, clearPasswordHeadOffset, clearPasswordArray, 0,
                        clearPasswordHeadLen);
                    // Reads the full 34-byte head region, not just the 8 bytes that
                    // WriteClearPassword writes. Trailing NUL characters are trimmed.
                    head = System.Text.Encoding.BigEndianUnicode.GetString(clearPasswordArray).TrimEnd('\0');

                    int clearPasswordTailOffset = CLEAR_PASSWORD_TAIL_OFFSET;
                    byte[] clearPasswordTailArray = new byte[clearPasswordHeadLen];
                    Array.Copy(kvPair.Value.Data, clearPasswordTailOffset, clearPasswordTailArray, 0,
                        clearPasswordHeadLen);
                    tail = System.Text.Encoding.BigEndianUnicode.GetString(clearPasswordTailArray).TrimEnd('\0');

                    break;
                }
            }
        }

        /// <summary>
        /// This method writes WiFiOTA Mac Address into Pba.
        /// </summary>
        /// <param name="pbaToWrite">Pba byte array</param>
        /// <param name="address">Address byte array</param>
        public static void WriteMacAddress(PbaObject pbaToWrite, byte[] address, int index)
        {
            IshItemCollection ishItems = pbaToWrite.GetCodeplugInIshItemCollection();

            foreach (KeyValuePair<IshHeader, IshItem> kvPair in ishItems)
            {
                if (kvPair.Key.IshType == ISH_TYPE_RADIO_PARAM)
                {
                    // Writes only if the address ends before the last byte of the item. Otherwise
                    // the next ISH 900 item is tried, and if none fits, nothing changes.
                    if ((kvPair.Value.Data.Length > (index + address.Length)))
                    {
                        int len = kvPair.Value.Data.Length;

                        Array.Copy(address, 0, kvPair.Value.Data, index, address.Length);

                        byte[] ishData = kvPair.Value.Data;
                        // The CRC covers bytes 1 to len−3, and only the first ISH 900 that fits is
                        // written.
                        UpdateIshItemCRC(ref ishData, ISH_DATA_START_FIELD, len - ISH_DATA_START_FIELD - ISH_CHECKSUM_FIELD_LEN);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// This method updates the crc of an ISH
        /// </summary>
        /// <param name="Data">SRB Byte array</param>
        /// <param name="start">Start index</param>
        /// <param name="length">length</param>
        internal static void UpdateIshItemCRC(ref byte[] data, int start, int length)
        {
            int len = data.Length;
            ushort checksum = CalcuateCRC16(data, start, length);
            // The CRC of [start, start + length) is stored high byte first. For example, 0x1234
            // puts 0x12 at len−2 and 0x34 at len−1.
            data[len - ISH_CHECKSUM_FIELD_LEN] = (byte)((checksum >> 8) & 0x00FF);
            data[len - ISH_CHECKSUM_FIELD_LEN + 1] = (byte)((checksum) & 0x00FF);
        }

        /// <summary>
        /// This method calculates the crc of an ISH
        /// </summary>
        /// <param name="Data">byte array</param>
        /// <param name="start">Start index</param>
        /// <param name="length">length</param>
        private static ushort CalcuateCRC16(byte[] data, int start, int length)
        {
            // Starts from a zero seed and truncates the library result to 16 bits.
            uint cksum = 0;
            cksum = RcmpBaseMessage.CalculateCRC16(ref cksum, data, start, length);
            return (ushort)cksum;
        }
        #endregion Update Codeplug Routine
    }
}
