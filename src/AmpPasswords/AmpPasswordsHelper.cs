/*
 * Re-keys encrypted secrets kept in a PBA codeplug between a key built from the unit's ESN hex
 * string and AESCryptography's default key. The secrets are the PIN/password field, Wi-Fi network
 * passwords and external data modem passwords. Each public method rejects an empty esn, delegates
 * the work, and logs any failure. PIN failures are rethrown as they are, while Wi-Fi and modem
 * failures are replaced by a CommonException. The after-read paths walk the ISH items by type and
 * decrypt each fixed-size slot, first with the ESN key and then with the default key. They fall
 * back to a blank or default value, re-encrypt with the default key, and recompute the item CRC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Pritatro.Common.Communication.CommonUtil;
using authAES;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.CustomException;

namespace Pritatro.Common.Communication.AmpPasswords
{
    public static class AmpPasswordsHelper
    {
        /// <summary>
        /// ISH type codes matched by the after-read switches. Both modem codes are used by the
        /// Wi-Fi path and by the external data modem path.
        /// </summary>
        private const Int32 WIFI_NETWORK_LIST_ELH_TYPE = 0x488;
        private const Int32 WIFI_NETWORK_LIST_ELL_TYPE = 0xE5C;
        private const Int32 MODEM_CONFIG_ELH = 0xE51;
        private const Int32 MODEM_CONFIG_ELL = 0xE50;

        #region Pin/Password Methods

        /// <summary>
        /// Generates the new PIN/Password field after reading the codeplug.
        /// </summary>
        /// <param name="pbaObject"> PBA object that was read.</param>
        /// <param name="esn"> ESN of the unit. </param>
        public static void UpdatePinPasswordAfterRead(PbaObject pbaObject, string esn)
        {
            // The check sits outside the try, so a missing ESN throws without being logged.
            if (string.IsNullOrEmpty(esn))
                throw new ArgumentException("AmpPasswordsHelper: UpdatePINPasswordAfterRead received null or empty esn!", "esn");

            try
            {
                UpdatePinPasswordAfterReadInternal(pbaObject, esn);
            }
            catch (Exception e)
            {
                // Only the message is logged. The bare throw rethrows the original exception with
                // its stack trace intact.
                TraceLogger.Instance.WriteError("AmpPasswordsHelper: UpdatePINPasswordAfterRead failed with: {0}", e.Message);
                throw;
            }
        }

        /// <summary>
        /// Decrypt and re-encrypts the PIN block for the specific ESN
        /// </summary>
        /// <param name="pbaObject">PBA object that was read.</param>
        /// <param name="esn">ESN of the unit.</param>
        private static void UpdatePinPasswordAfterReadInternal(PbaObject pbaObject, string esn)
        {
            // When the encryption flag is clear, the field is left exactly as read.
            if (!CodeplugParseHelper.ReadEncryptPasswordFlag(pbaObject))
                return;

            // A set flag with no PIN/Password block is treated as a corrupt codeplug and fails the
            // operation.
            if (!CodeplugParseHelper.IsPINPSWBlockExist(pbaObject))
            {
                TraceLogger.Instance.WriteError("Communication_SequenceManager_Astro_Invalid_Encryption_Password_Flag, should fail the job!!");
                throw new InvalidOperationException("Codeplug doesn't contain the PIN/Password block, but encryption flag is set to true...");
            }

            // Decrypt and re-encrypt the PIN block for the specific ESN
            string encryptedPin = CodeplugParseHelper.ReadEncryptPassword(pbaObject);
            // The ESN is upper-cased before hex decoding, so "ab12" and "AB12" give the same key
            // bytes.
            byte[] esnAsBytes = ConvertEsnFromStringToByteArray(esn);

            // try to use the ESN/KEY combination to decrypt the pin field
            string decryptedPin = AESCryptography.AESDecrypt(encryptedPin, esnAsBytes);

            // if PIN is not valid after decryption, then the assumption is made that the encryption flag was set - therefore set to value to empty string
            if (!BasicFunctions.IsPinPasswordValid(decryptedPin))
            {
                // Try again using the default encryption key.
                decryptedPin = AESCryptography.AESDecryptWithDefKey(encryptedPin);

                // Still not valid -> set to empty string instead
                if (!BasicFunctions.IsPinPasswordValid(decryptedPin))
                    decryptedPin = string.Empty;
            }

            // The result is always re-encrypted under the default key. A value that neither key
            // could decrypt is therefore stored as an encrypted empty string.
            string newPin = AESCryptography.AESEncryptWithDefKey(decryptedPin);
            CodeplugParseHelper.WriteEncryptPassword(pbaObject, newPin);
        }

        /// <summary>
        /// Updates the PIN/Password column before writing.
        /// </summary>
        /// <param name="pbaObject">PBA object to write</param>
        /// <param name="esn">ESN of the unit.</param>
        public static void UpdatePinPasswordBeforeWrite(PbaObject pbaObject, string esn)
        {
            if (string.IsNullOrEmpty(esn))
                throw new ArgumentException("AmpPasswordsHelper: UpdatePinPasswordBeforeWrite received null or empty esn!", "esn");

            try
            {
                UpdatePinPasswordBeforeWriteInternal(pbaObject, esn);
            }
            catch (Exception e)
            {
                TraceLogger.Instance.WriteError("AmpPasswordsHelper: UpdatePINPasswordBeforeWrite failed with: {0}", e.Message);
                throw;
            }
        }

        private static void UpdatePinPasswordBeforeWriteInternal(PbaObject pbaObject, string esn)
        {
            // No block-existence check is made here. With the flag set, ReadEncryptPassword is
            // called directly.
            if (!CodeplugParseHelper.ReadEncryptPasswordFlag(pbaObject))
                return;

            string encryptedPin = CodeplugParseHelper.ReadEncryptPassword(pbaObject);

            // Decrypt and re-encrypt the PIN block for the specific ESN
            string decryptedPin = AESCryptography.AESDecryptWithDefKey(encryptedPin);
            byte[] esnAsBytes = ConvertEsnFromStringToByteArray(esn);
            // This is the reverse of the after-read step: the value held under the default key is
            // re-encrypted under the ESN-derived key before writing.
            string newPin = AESCryptography.AESEncrypt(decryptedPin, esnAsBytes);
            CodeplugParseHelper.WriteEncryptPassword(pbaObject, newPin);
        }
        #endregion

        #region WiFi Password Methods

        /// <summary>
        /// Generates the new Wi-Fi Password field before writing the codeplug.
        /// </summary>
        /// <param name="pbaToWrite"> PBA object to be written.</param>
        /// <param name="esn"> ESN of the unit. </param>
        public static void UpdateWiFiPasswordBeforeWrite(PbaObject pbaToWrite, string esn)
        {
            if (string.IsNullOrEmpty(esn))
                throw new ArgumentException("AmpPasswordsHelper: UpdateWiFiPasswordBeforeWrite received null or empty esn!", "esn");

            try
            {
                // The default key and the ESN bytes are handed to CodeplugParseHelper, with
                // generateLedaLF2FBased set to false.
                CodeplugParseHelper.UpdateWiFiEncryptPassword(pbaToWrite, AESCryptography.CIPHER_DEF_KEY, ConvertEsnFromStringToByteArray(esn), generateLedaLF2FBased: false);
            }
            catch (Exception e)
            {
                TraceLogger.Instance.WriteError("AmpPasswordsHelper: UpdateWiFiPasswordBeforeWrite failed with: {0}", e.Message);
                // The original exception is replaced by a CommonException with a Wi-Fi-specific
                // code. Its message survives only in the log.
                throw new CommonException(CommonErrorCode.Common_Sequence_Wifi_AMP_UpdatePasswordBeforeWrite_Failed_Error);
            }
        }

        /// <summary>
        /// Generates the new Wi-Fi Password field after read operation.
        /// </summary>
        /// <param name="pbaForRead">PBA object that was read.</param>
        /// <param name="esn">ESN of the unit.</param>
        public static void UpdateWiFiPasswordAfterRead(PbaObject pbaForRead, string esn)
        {
            if (string.IsNullOrEmpty(esn))
                throw new ArgumentException("AmpPasswordsHelper: UpdateWiFiPasswordAfterRead received null or empty esn!", "esn");

            try
            {
                UpdateWiFiPasswordAfterReadInternal(pbaForRead, esn);
            }
            catch (Exception e)
            {
                TraceLogger.Instance.WriteError("AmpPasswordsHelper: UpdateWiFiPasswordAfterRead failed with: {0}", e.Message);
                throw new CommonException(CommonErrorCode.Common_Sequence_Wifi_AMP_UpdatePasswordAfterRead_Failed_Error);
            }
        }

        private static void UpdateWiFiPasswordAfterReadInternal(PbaObject pbaForRead, string esn)
        {
            // The ESN is hex-decoded directly here, without the upper-casing in
            // ConvertEsnFromStringToByteArray.
            var esnKey = AESCryptography.HexString2Bytes(esn);
            // Declared outside the loop because MODEM_CONFIG_ELL items reuse the slot size read
            // from an earlier MODEM_CONFIG_ELH item.
            Int32 modemLedaSz = 0;
            foreach (var ish in pbaForRead.GetCodeplugInIshItemCollection())
            {
                Int32 ledaSz = 0;
                Int32 passwordOffset = 0;
                Int32 ledaNum = 0;
                switch (ish.Key.IshType)
                {
                    case WIFI_NETWORK_LIST_ELH_TYPE:
                        passwordOffset = 0x13;
                        // Slot size is a big-endian 16-bit value from bytes 1 and 2. For example,
                        // 0x01 and 0x2C give 256 + 44 = 300.
                        ledaSz = (ish.Value.Data[1] << 8) + ish.Value.Data[2];
                        // The slot count is read the same way from bytes 0xB and 0xC.
                        ledaNum = (ish.Value.Data[0xB] << 8) + ish.Value.Data[0xC];
                        UpdateWiFiPasswordConfigBlock(ish.Value, esnKey, AESCryptography.CIPHER_DEF_KEY, ledaSz, passwordOffset, ledaNum);
                        break;
                    case WIFI_NETWORK_LIST_ELL_TYPE:        // WiFi Network List ELL type
                        passwordOffset = 0x07;
                        // ELL network-list slots have a fixed size of 99 bytes; only their count
                        // is read from the item.
                        ledaSz = 99;
                        ledaNum = (ish.Value.Data[0x01] << 8) + ish.Value.Data[0x02];
                        UpdateWiFiPasswordConfigBlock(ish.Value, esnKey, AESCryptography.CIPHER_DEF_KEY, ledaSz, passwordOffset, ledaNum);
                        break;
                    case MODEM_CONFIG_ELH:
                        passwordOffset = 94;
                        modemLedaSz = (ish.Value.Data[0x01] << 8) + ish.Value.Data[0x02];
                        ledaNum = (ish.Value.Data[0xB] << 8) + ish.Value.Data[0xC];
                        UpdateWiFiPasswordConfigBlock(ish.Value, esnKey, AESCryptography.CIPHER_DEF_KEY, modemLedaSz, passwordOffset, ledaNum);
                        break;
                    case MODEM_CONFIG_ELL:
                        passwordOffset = 82;
                        ledaNum = (ish.Value.Data[0x01] << 8) + ish.Value.Data[0x02];
                        // An ELL modem item found before any ELH modem item has a size of 0 and is
                        // skipped unchanged.
                        if (modemLedaSz != 0)
                            UpdateWiFiPasswordConfigBlock(ish.Value, esnKey, AESCryptography.CIPHER_DEF_KEY, modemLedaSz, passwordOffset, ledaNum);
                        break;
                }
            }
        }

        /// <summary>
        /// Configures Wi-Fi password config block
        /// </summary>
        /// <param name="ishItem">Ish item</param>
        /// <param name="decryptKey">Key to decrypt password</param>
        /// <param name="encryptKey">Key to encrypt password</param>
        /// <param name="ledaSize">Size of each entry in the Ish item</param>
        /// <param name="passwordOffset">Offset of password in Ish item</param>
        /// <param name="ledaNum">number of entries in the Ish item</param>
        private static void UpdateWiFiPasswordConfigBlock(IshItem ishItem, byte[] decryptKey, byte[] encryptKey, Int32 ledaSize, Int32 passwordOffset, Int32 ledaNum)
        {
            // Slot j begins at passwordOffset + j * ledaSize. For example, with offset 0x13 (19)
            // and size 300, slot 2 starts at 619 and spans 64 bytes.
            for (Int32 j = 0; j < ledaNum; j++)
            {
                // The 64 ciphertext bytes become a 128-character hex string for the AES helpers.
                String encryptedHexString = AESCryptography.HEXString(new ArraySegment<byte>(ishItem.Data, passwordOffset + j * ledaSize, 64).ToArray());
                // An all-zero slot, or one equal to the default-key encryption of an empty
                // password, is treated as empty without decrypting. An empty result fails the
                // validity check, so it still reaches the default-key attempt below.
                string passwordField = (IsPasswordBlank(encryptedHexString) || IsWiFiPasswordEmpty(encryptedHexString)) ? string.Empty : AESCryptography.AESDecrypt_Ex(encryptedHexString, decryptKey, 0, 4);
                // A valid result is 1 to 63 characters with no control characters. Anything else
                // means the key did not fit.
                if (!IsValidWiFiPassword(passwordField))
                {
                    passwordField = AESCryptography.AESDecrypt_Ex(encryptedHexString, encryptKey, 0, 4);
                    if (!IsValidWiFiPassword(passwordField))
                    {
                        // If neither key yields a valid password, the slot is rewritten as an
                        // encrypted empty password.
                        passwordField = string.Empty;
                    }
                }

                var value = AESCryptography.HexString2Bytes(AESCryptography.AESEncrypt_Ex(passwordField, encryptKey, 0, 4));
                // The new ciphertext must fill the 64-byte slot exactly. If it does not, the
                // method throws, and any earlier slots in this item are already overwritten.
                if (value.Length != 64)
                {
                    throw new CommonException(CommonErrorCode.General_Sequence_Exception_Error);
                }
                Array.Copy(value, 0, ishItem.Data, passwordOffset + j * ledaSize, 64);
            }

            var ishItemData = ishItem.Data;
            // The CRC is recomputed once, after all slots are rewritten, so it covers the new
            // ciphertext.
            CodeplugParseHelper.UpdateIshItemCRC(ref ishItemData, 0, ishItemData.Length - 2);
        }

        #endregion

        #region External Data Modem Password methods

        /// <summary>
        /// Generates the new External Data Modem Password field before writing the codeplug.
        /// </summary>
        /// <param name="pbaToWrite"> PBA object to be written.</param>
        /// <param name="esn"> ESN of the unit. </param>
        public static void UpdateExternalDataModemPasswordBeforeWrite(PbaObject pbaToWrite, string esn)
        {
            if (string.IsNullOrEmpty(esn))
                throw new ArgumentException("AmpPasswordsHelper: UpdateExternalDataModemPasswordBeforeWrite received null or empty esn!", "esn");

            try
            {
                // The default key and the ESN bytes are handed to CodeplugParseHelper, with
                // generateLedaLF2FBased set to false.
                CodeplugParseHelper.UpdateExternalDataModemEncryptPassword(pbaToWrite, AESCryptography.CIPHER_DEF_KEY, ConvertEsnFromStringToByteArray(esn), generateLedaLF2FBased: false);
            }
            catch (Exception e)
            {
                TraceLogger.Instance.WriteError("AmpPasswordsHelper: UpdateExternalDataModemPasswordBeforeWrite failed with: {0}", e.Message);
                // The original exception is replaced by a CommonException with a modem-specific
                // code. Its message survives only in the log.
                throw new CommonException(CommonErrorCode.Common_Sequence_Modem_AMP_UpdatePasswordBeforeWrite_Failed_Error);
            }
        }

        /// <summary>
        /// Generates the new External Data Modem Password field after read operation.
        /// </summary>
        /// <param name="pbaForRead">PBA object that was read.</param>
        /// <param name="esn">ESN of the unit.</param>
        public static void UpdateExternalDataModemPasswordAfterRead(PbaObject pbaForRead, string esn)
        {
            if (string.IsNullOrEmpty(esn))
                throw new ArgumentException("AmpPasswordsHelper: UpdateExternalDataModemPasswordAfterRead received null or empty esn!", "esn");

            try
            {
                UpdateExternalDataModemPasswordAfterReadInternal(pbaForRead, esn);
            }
            catch (Exception e)
            {
                TraceLogger.Instance.WriteError("AmpPasswordsHelper: UpdateExternalDataModemPasswordAfterRead failed with: {0}", e.Message);
                throw new CommonException(CommonErrorCode.Common_Sequence_Modem_AMP_UpdatePasswordAfterRead_Failed_Error);
            }
        }

        private static void UpdateExternalDataModemPasswordAfterReadInternal(PbaObject pbaForRead, string esn)
        {
            var esnKey = ConvertEsnFromStringToByteArray(esn);

            CommonUtil.IshItemCollection codeplugIshItemCollection = pbaForRead.GetCodeplugInIshItemCollection();

            // Carries the ELH slot size over to a later MODEM_CONFIG_ELL item, as in the Wi-Fi
            // path.
            int modemLedaSz = 0;

            foreach (KeyValuePair<IshHeader, IshItem> pair in codeplugIshItemCollection)
            {
                int passwordOffset = 0;
                int ledaNum = 0;
                int ledaSz = 0;

                switch (pair.Key.IshType)
                {
                    case 0x403:     // E_ELL codeplug category
                        # region E_ELL
                        // A 0x403 item shorter than 430 bytes ends the whole method, not just this
                        // case. Items later in the collection are left untouched.
                        if (pair.Value.Data.Length < 430)
                        {
                            return;
                        }

                        // There is a single slot at 396. Its 33 bytes end at 429, inside the
                        // 430-byte minimum, and ledaSz stays 0 because only j = 0 is used.
                        passwordOffset = 396;
                        ledaNum = 0x01;

                        // Passing true selects the CRC placement used for this item type.
                        UpdateExternalDataModemPasswordConfigBlock(pair.Value, esnKey, AESCryptography.CIPHER_DEF_KEY, ledaSz, passwordOffset, ledaNum, true);
                        break;
                    # endregion
                    case MODEM_CONFIG_ELH:
                        # region MODEM_CONFIG_ELH
                        passwordOffset = 61;
                        // Stores the ELH slot size so a later ELL item can use it.
                        modemLedaSz = (pair.Value.Data[0x01] << 8) + pair.Value.Data[0x02];
                        ledaNum = (pair.Value.Data[0xB] << 8) + pair.Value.Data[0xC];

                        UpdateExternalDataModemPasswordConfigBlock(pair.Value, esnKey, AESCryptography.CIPHER_DEF_KEY, modemLedaSz, passwordOffset, ledaNum);
                        break;
                    # endregion
                    case MODEM_CONFIG_ELL:
                        # region MODEM_CONFIG_ELL
                        passwordOffset = 49;
                        ledaSz = modemLedaSz;
                        ledaNum = (pair.Value.Data[0x01] << 8) + pair.Value.Data[0x02];

                        // If no ELH item came first, the size is 0 and the ELL item is not
                        // touched.
                        if (ledaSz != 0)
                            UpdateExternalDataModemPasswordConfigBlock(pair.Value, esnKey, AESCryptography.CIPHER_DEF_KEY, ledaSz, passwordOffset, ledaNum);
                        break;
                        # endregion
                }
            }
        }

        /// <summary>
        /// Configures External Data Modem password config block
        /// </summary>
        /// <param name="ishItem">Ish item</param>
        /// <param name="decryptKey">Key to decrypt password</param>
        /// <param name="encryptKey">Key to encrypt password</param>
        /// <param name="ledaSize">Size of Leda</param>
        /// <param name="passwordOffset">Offset of password in Ish item data</param>
        /// <param name="ledaNum">number of Leda</param>
        /// <param name="isDataCfgMda">Whether the CRC is placed after a leading byte of the item data</param>
        private static void UpdateExternalDataModemPasswordConfigBlock(IshItem ishItem, byte[] decryptKey, byte[] encryptKey, int ledaSize, int passwordOffset, int ledaNum, bool isDataCfgMda = false)
        {
            byte[] ishItemData = ishItem.Data;
            for (int j = 0; j < ledaNum; j++)
            {
                // Modem slots hold 33 ciphertext bytes, which make a 66-character hex string,
                // starting at passwordOffset + j * ledaSize.
                string encryptedHexString = AESCryptography.HEXString(new ArraySegment<byte>(ishItemData, passwordOffset + j * ledaSize, 33).ToArray());

                // An all-zero slot becomes "12345" without decrypting. Otherwise the ESN-derived
                // key is tried first.
                String password = IsPasswordBlank(encryptedHexString) ? "12345" : AESCryptography.AESDecrypt_Ex(encryptedHexString, decryptKey, 0, 3);
                // Accepted passwords are 4 to 32 letters, digits, hyphens or dots, as defined by
                // ModemPasswordRegex.
                if (!ModemPasswordRegex.IsMatch(password))
                {
                    password = AESCryptography.AESDecrypt_Ex(encryptedHexString, encryptKey, 0, 3);

                    if (!ModemPasswordRegex.IsMatch(password))
                    {
                        // If neither key gives an acceptable password, "12345" is stored.
                        password = "12345";
                    }
                }

                // Only the first 66 hex characters (33 bytes) of the new ciphertext are kept to
                // fit the slot. Substring throws if the ciphertext is shorter.
                Array.Copy(AESCryptography.HexString2Bytes(AESCryptography.AESEncrypt_Ex(password, encryptKey, 0, 3).Substring(0, 66)), 0,
                    ishItemData, passwordOffset + j * ledaSize, 33);
            }

            if (isDataCfgMda)
            {
                // For the 0x403 item, the CRC call is shifted to start at 1 and covers Length - 3
                // instead of Length - 2.
                CodeplugParseHelper.UpdateIshItemCRC(ref ishItemData, 1, ishItemData.Length - 3);
            }
            else
            {
                CodeplugParseHelper.UpdateIshItemCRC(ref ishItemData, 0, ishItemData.Length - 2);
            }
        }

        #endregion

        #region Helpers Methods

        private static byte[] ConvertEsnFromStringToByteArray(String esn)
        {
            // Upper-casing first makes the hex decoding independent of the letter case in the ESN.
            return AESCryptography.HexString2Bytes(esn.ToUpper());  
        } 
        
        private static bool IsPasswordBlank(string password)
        {
            // Returns true when every character is '0', and also for an empty string, since
            // TrueForAll holds on an empty array.
            return Array.TrueForAll(password.ToCharArray(), ch => ch == '0');
        }

        private static bool IsWiFiPasswordEmpty(string encryptedHexString)
        {
            // A case-sensitive comparison against the Wi-Fi-specific default-key encryption of an
            // empty string.
            return encryptedHexString == AESCryptography.AESEncryptWithDefKey_ForWiFiPassword(string.Empty);
        }

        private static bool IsValidWiFiPassword(string password, Int32 maxPasswordLength = 63)
        {
            if (string.IsNullOrEmpty(password))
            {
                return false;
            }

            if (password.Length > maxPasswordLength)
            {
                return false;
            }

            // Rejects any control character, such as the bytes that wrong-key decryption tends to
            // produce.
            return Array.TrueForAll(password.ToCharArray(), c => !char.IsControl(c));
        }

        /// <summary>
        /// Compiled once and shared by every modem slot check.
        /// </summary>
        private static readonly Regex ModemPasswordRegex = new Regex("^[0-9A-Za-z\\-\\.]{4,32}$", RegexOptions.Compiled);
        #endregion

    }
}
