/*
 * Checks data before a radio is programmed and turns any mismatch into an exception.
 * PasswordStatusResponse stores the password-lock state read from an XcmpCodeplugPasswordLock and
 * checks a PasswordStatus snapshot against it field by field. Validator works in two steps:
 * GetValidateItemsToRead gives the distinct block headers a caller reads, and ValidateFields
 * compares bit ranges of each field against the collection read back. It also compares DeviceInfo
 * members found by reflection and checks language pack space. ThrowException is the shared way
 * failures are raised, and ValidationStringComparator supplies the string ordering used for info
 * checks.
 */
namespace Pritatro.Common.Communication.IshHandler
{
    #region Public Assembly Imports
    using System;
    using Pritatro.Common.Communication.CommonUtil;
    using Pritatro.Common.Communication.Rcmp;
    using System.Collections.Generic;
    using System.Linq;
    using CommonCommunicationError;
    using Pritatro.Common.Communication.Pba;
    using System.Collections;
    using GeneralError;
    using System.Text;

    #endregion

    /// <summary>
    /// Stores password-lock values captured at construction; only the remaining attempts and the
    /// validation result can change afterwards, through the two setters.
    /// </summary>
    internal class PasswordStatusResponse
    {
        #region Private Fields

        private readonly PasswordPolicy _policy;
        private readonly uint _algorithmId;
        private readonly byte[] _salt;
        private readonly byte _configurationLocked;
        private byte _remainingAttempts;
        private bool _isPasswordValidationSuccess;

        #endregion

        #region Public Constructors
        /// <summary>
        /// Leaves every field at its default: a null salt, zero attempts, a false validation result
        /// and the policy enum's zero value.
        /// </summary>
        public PasswordStatusResponse()
        {
        }
        public PasswordStatusResponse(XcmpCodeplugPasswordLock passwordStatusRequest)
        {
            // The raw policy value from the lock request is cast straight to the PasswordPolicy
            // enum.
            this._policy = (PasswordPolicy)passwordStatusRequest.Policy();
            this._algorithmId = passwordStatusRequest.AlgorithmID();
            this._salt = passwordStatusRequest.Salt();
            this._configurationLocked = passwordStatusRequest.ConfigurationLocked();
            this._remainingAttempts = passwordStatusRequest.RemainingAttempts();
            // Starts as not validated; SetIsPasswordValidationSuccess is the only way to change
            // it.
            this._isPasswordValidationSuccess = false;
        }

        #endregion

        #region Public APIs
        public PasswordStatus GetPasswordStatus()
        {
            PasswordStatus passwordStatus = new PasswordStatus
            {
                Policy = this._policy,
                AlgorithmID = this._algorithmId,
                Salt = this._salt,
                ConfigurationLocked = this._configurationLocked,
                RemainingAttempts = this._remainingAttempts,
                IsPasswordValidationSuccess = this._isPasswordValidationSuccess
            };

            // The snapshot is checked before it is returned, so a mismatch surfaces as a
            // CommonCommunicationException instead of a returned status.
            this.VerifyPasswordStatus(passwordStatus);

            return passwordStatus;
        }

        public void SetRemainingAttempts(byte remainingAttempts)
        {
            this._remainingAttempts = remainingAttempts;
        }

        public void SetIsPasswordValidationSuccess(bool isPasswordValidationSuccess)
        {
            this._isPasswordValidationSuccess = isPasswordValidationSuccess;
        }

        #endregion

        #region Internal APIs

        /// <summary>
        /// Checks Policy, AlgorithmID, Salt, ConfigurationLocked, RemainingAttempts and
        /// IsPasswordValidationSuccess in that order. The first field that differs throws
        /// COMM_ERROR_CODEPLUG_PASSWORD_VALIDATION_FAILED, with the field name and both values in
        /// the message.
        /// </summary>
        internal void VerifyPasswordStatus(PasswordStatus passwordStatus)
        {
            // server has the latest password policy
            if (passwordStatus.Policy != this._policy)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.COMM_ERROR_CODEPLUG_PASSWORD_VALIDATION_FAILED, FormattableString.Invariant($"{"Policy"}: {passwordStatus.Policy} != {this._policy}"));
            }

            // server has the latest encryption algorithm
            if (passwordStatus.AlgorithmID != this._algorithmId)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.COMM_ERROR_CODEPLUG_PASSWORD_VALIDATION_FAILED, FormattableString.Invariant($"{"AlgorithmID"}: {passwordStatus.AlgorithmID} != {this._algorithmId}"));
            }

            // server has the latest key derive value
            if (passwordStatus.Salt != null && this._salt != null)
            {
                // Salts are compared by content, not by reference, so {1,2} against {1,2,3} fails.
                // Two null salts pass, and a null on only one side fails in the branches below.
                if (!passwordStatus.Salt.SequenceEqual(this._salt) || !this._salt.SequenceEqual(passwordStatus.Salt))
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.COMM_ERROR_CODEPLUG_PASSWORD_VALIDATION_FAILED, FormattableString.Invariant($"{"Salt"}: [{BitConverter.ToString(passwordStatus.Salt)}] != [{BitConverter.ToString(this._salt)}]"));
                }
            }
            else if (passwordStatus.Salt != null && this._salt == null)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.COMM_ERROR_CODEPLUG_PASSWORD_VALIDATION_FAILED, FormattableString.Invariant($"{"Salt"}: [{BitConverter.ToString(passwordStatus.Salt)}] != null"));
            }
            else if (passwordStatus.Salt == null && this._salt != null)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.COMM_ERROR_CODEPLUG_PASSWORD_VALIDATION_FAILED, FormattableString.Invariant($"{"Salt"}: null != [{BitConverter.ToString(this._salt)}]"));
            }

            // server has the latest radio locked configuration status
            if (passwordStatus.ConfigurationLocked != this._configurationLocked)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.COMM_ERROR_CODEPLUG_PASSWORD_VALIDATION_FAILED, FormattableString.Invariant($"{"ConfigurationLocked"}: {passwordStatus.ConfigurationLocked} != {this._configurationLocked}"));
            }

            // server has the latest remaining attempts
            if (passwordStatus.RemainingAttempts != this._remainingAttempts)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.COMM_ERROR_CODEPLUG_PASSWORD_VALIDATION_FAILED, FormattableString.Invariant($"{"RemainingAttempts"}: {passwordStatus.RemainingAttempts} != {this._remainingAttempts}"));
            }

            // server has the latest password validation result
            if (passwordStatus.IsPasswordValidationSuccess != this._isPasswordValidationSuccess)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.COMM_ERROR_CODEPLUG_PASSWORD_VALIDATION_FAILED, FormattableString.Invariant($"{"IsPasswordValidationSuccess"}: {passwordStatus.IsPasswordValidationSuccess} != {this._isPasswordValidationSuccess}"));
            }
        }
        #endregion Internal API
    }

    /// <summary>
    /// Static checks run before a radio is written. Each failure either throws or returns false,
    /// and no state is kept between calls.
    /// </summary>
    public static class Validator
    {
        #region Public Api

        /// <summary>
        /// To check whether the XCMP3/IP/Serialization Host can proceed with data initialization/programming for the respective radio.
        /// </summary>
        /// <param name="validationFields">The validation fields which to be extracted to ish items.</param>
        /// <returns>The distinct ish headers to read</returns>
        public static IEnumerable<IshHeader> GetValidateItemsToRead(IEnumerable<ValidationField> validationFields)
        {
            // Null or empty input returns null, not an empty set, so callers must handle a null
            // result.
            if (validationFields == null || !validationFields.Any())
            {
                return null;
            }

            // The set keeps one entry per header, so fields in the same block cause only one read.
            HashSet<IshHeader> ishItems = new HashSet<IshHeader>();
            foreach (ValidationField field in validationFields)
            {
                // The header is added before the field is checked, but any bad field throws and
                // discards the whole result.
                IshHeader header = new IshHeader(field.PartitionID, field.BlockType, field.BlockID);

                // Not to read duplicated blocks
                if (!ishItems.Contains(header))
                {
                    ishItems.Add(header);
                }

                // A field with zero length or no content bytes rejects the whole input.
                if (field.LengthInBits == 0 || field.Content == null || field.Content.Length == 0)
                {
                    // One of the fields has invalid length.
                    throw new GeneralException(GeneralErrorCode.GEN_ERROR_IMAGE_INVALID);
                }

                // Content must hold at least as many bytes as the field spans. For offset 12 and
                // length 8, minRequiredBufSize is 1 and expectedBufSize is 19/8+1 = 3. The check
                // is 3-1-1 = 1 >= Length, so content needs at least 2 bytes.
                int minRequiredBufSize = (int)field.OffsetInBits / 8; // offset in bytes
                int expectedBufSize = (int)(field.OffsetInBits + field.LengthInBits - 1) / 8 + 1; // data bytes read from offset in bytes
                if (expectedBufSize - 1 - minRequiredBufSize >= field.Content.Length)
                {
                    // One of the fields has invalid offset.
                    throw new GeneralException(GeneralErrorCode.GEN_ERROR_IMAGE_INVALID);
                }
            }

            return ishItems;
        }


        /// <summary>
        /// To check whether the XCMP3/IP/Serialization Host can proceed with data programming for the respective radio.
        /// If any problems occurred, the related exception will be thrown.
        /// </summary>
        /// <param name="validationFields">The validation fields which to be extracted to ish items.</param>
        /// <param name="IshInRadio">Ish item collection read from radio.</param>
        public static void ValidateFields(IEnumerable<ValidationField> validationFields, IshItemCollection IshInRadio)
        {
            // Null or empty input passes without any checks.
            if (validationFields == null || !validationFields.Any())
            {
                return;
            }

            foreach (ValidationField field in validationFields)
            {
                IshHeader header = new IshHeader(field.PartitionID, field.BlockType, field.BlockID);

                if (IshInRadio != null)
                {
                    // An AutoFill field takes the in-radio path even when its block is absent;
                    // ValidateFieldsInRadio then throws for that missing header.
                    if (IshInRadio.ContainsHeader(header) || field.AutoFill)
                    {
                        ValidateFieldsInRadio(IshInRadio, header, field);
                    }
                    else
                    {
                        ValidateFieldsNotInRadio(field);
                    }
                }
                else
                {
                    // With no collection read at all, every field goes to the not-in-radio path,
                    // where BypassMissing or AutoFill lets it pass with a warning.
                    ValidateFieldsNotInRadio(field);
                }
            }
        }

        /// <summary>
        /// Throws through ThrowException when the block is missing or its bits differ, using the
        /// field's own error code if it sets one.
        /// </summary>
        private static void ValidateFieldsInRadio(IshItemCollection IshInRadio, IshHeader header, ValidationField field)
        {
            if (!IshInRadio.ContainsHeader(header))
            {
                // Validate field failure case, creating appropriate error string. 
                string errorMessage = FormattableString.Invariant($"Validate Field Error: type [{field.BlockType}] id[{field.BlockID}] offset[{field.OffsetInBits}] length in bits[{field.LengthInBits}] and its parent block don't exist.");
                TraceLogger.Instance.WriteVerbose(errorMessage);
                ThrowException(field.ErrorCodeToThrow, field.ErrorIdToThrow, CommonCommunicationErrorCode.COMM_ERROR_CODEPLUG_VALIDATE_FIELD_ERROR, errorMessage);
                return;
            }

            // The block exists at this point, so the indexer lookup is made only after the
            // ContainsHeader check.
            IshItem item = IshInRadio[header];
            string logout;
            // The message from ValidateField becomes the text of the exception.
            if (!ValidateField(field, item, out logout))
            {
                ThrowException(field.ErrorCodeToThrow, field.ErrorIdToThrow, CommonCommunicationErrorCode.COMM_ERROR_CODEPLUG_VALIDATE_FIELD_ERROR, logout);
            }
        }

        /// <summary>
        /// A missing block fails unless the field sets BypassMissing or AutoFill. In that case only
        /// a warning with the block type and id is logged.
        /// </summary>
        private static void ValidateFieldsNotInRadio(ValidationField field)
        {
            // Bypass the error if any field is not found from the read result and "Bypassed Mismatched" is enabled.
            if (!field.BypassMissing && !field.AutoFill)
            {
                string errorMessage = FormattableString.Invariant($"Validate Field Failure: type [{field.BlockType}] id[{field.BlockID}] does not exist");
                TraceLogger.Instance.WriteVerbose(errorMessage);
                ThrowException(field.ErrorCodeToThrow, field.ErrorIdToThrow, CommonCommunicationErrorCode.COMM_ERROR_CODEPLUG_VALIDATE_FIELD_ERROR, errorMessage);
            }
            else
            {
                // The message is a template, and the block type and id are passed to the logger as
                // its arguments.
                TraceLogger.Instance.WriteWarning(new StringBuilder("Validate Field Warning: type [{0}] id[{1}] does not exist. Bypassed").ToString(), field.BlockType, field.BlockID);
            }
        }

        /// <summary>
        /// Same check as the overload below, with its message discarded.
        /// </summary>
        public static bool ValidateField(ValidationField validateField, IshItem ishItem)
        {
            string errorMessage;
            return ValidateField(validateField, ishItem, out errorMessage);
        }

        /// <summary>
        /// Picks the bytes the field spans from the block data, masks the bits outside the field,
        /// and compares them to Content byte for byte. For offset 12 and length 8, startIndex is 1
        /// and endIndex is 19/8 = 2, so bytes 1 and 2 are compared.
        /// </summary>
        public static bool ValidateField(ValidationField validateField, IshItem ishItem, out string errorMessage)
        {
            errorMessage = string.Empty;

            // A null field throws GEN_ERROR_IMAGE_INVALID instead of returning false.
            if (validateField == null)
            {
                throw new GeneralException(GeneralErrorCode.GEN_ERROR_IMAGE_INVALID);
            }

            // The field is defined by offset and length in bits in TSMD, like Manufacture field - 0/8/88, etc
            int startIndex = (int)validateField.OffsetInBits / 8;
            int endIndex = (int)(validateField.OffsetInBits + validateField.LengthInBits - 1) / 8;

            byte[] radioArray;

            // If the validate array size less than content size
            if (endIndex + 1 > ishItem.Data.Length)
            {
                if (validateField.AutoFill)
                {
                    // Extending the array by setting up the value in the old array and padding the old array with zero till endIndex + 1
                    byte[] extendedIshItem = new byte[(endIndex + 1) > ishItem.Data.Length ? (endIndex + 1) : ishItem.Data.Length];
                    for (int index = 0; index < ishItem.Data.Length; index++)
                    {
                        extendedIshItem[index] = ishItem.Data[index];
                    }
                    radioArray = extendedIshItem.Skip(startIndex).Take((endIndex - startIndex) + 1).ToArray();
                }
                else
                {
                    // A missing offset with BypassMissing counts as a pass, but errorMessage still
                    // carries the warning text.
                    if (validateField.BypassMissing)
                    {
                        errorMessage = FormattableString.Invariant($"Validate Field Warning: type [{validateField.BlockType}] id[{validateField.BlockID}] offset[{validateField.OffsetInBits}] does not exist. Bypassed");
                        TraceLogger.Instance.WriteWarning(errorMessage);
                        return true;
                    }
                    else
                    {
                        // Returns false so that ValidateFieldsInRadio raises the field's error.
                        errorMessage = FormattableString.Invariant($"Validate Field Failure: type [{validateField.BlockType}] id[{validateField.BlockID}] offset[{validateField.OffsetInBits}] does not exist.");
                        TraceLogger.Instance.WriteWarning(errorMessage);
                        return false;
                    }
                }
            }
            else
            {
                // Takes endIndex - startIndex + 1 bytes starting at startIndex.
                radioArray = ishItem.Data.Skip(startIndex).Take((endIndex - startIndex) + 1).ToArray();
            }

            // Content is indexed in step with radioArray, so Content[0] lines up with the byte at
            // startIndex. Middle bytes keep the full 0xFF mask.
            var validateFieldArrayLen = radioArray.Length;
            for (int index = 0; index < validateFieldArrayLen; index++)
            {
                int mask = 0xFF;

                // First byte
                if (index == 0)
                {
                    // Bits are counted from the most significant end. For offset 12 and length 8:
                    // offset%8 is 4, numHighOneBits is 4, numHighZeroBits is -4 and is clamped to
                    // 0, so the mask is 16-1 = 0x0F. For a one-byte field at offset 2 with length
                    // 3, the mask is 64-8 = 0x38, which also covers its low end.
                    int numHighOneBits = 8 - (int)(validateField.OffsetInBits % 8);
                    int numHighZeroBits = numHighOneBits - (int)validateField.LengthInBits;
                    if (numHighZeroBits < 0)
                    {
                        numHighZeroBits = 0;
                    }

                    mask = ((1 << numHighOneBits) - (1 << numHighZeroBits));
                }

                // Last byte
                else if (index == (validateFieldArrayLen - 1))
                {
                    // For offset 12 and length 8 the last bit is 19, 19%8 is 3, numLowZeroBits is
                    // 4, and the mask is 256-16 = 0xF0, the high nibble.
                    int numLowZeroBits = 7 - (int)((validateField.OffsetInBits + validateField.LengthInBits - 1) % 8);

                    mask = ((1 << 8) - (1 << numLowZeroBits));
                }

                // Only masked bits are compared. The first differing byte returns false, and the
                // message gives its index with both bytes in hex.
                if ((validateField.Content[index] & mask) != (radioArray[index] & mask))
                {
                    errorMessage = FormattableString.Invariant($"Validate Field Failure type [{validateField.BlockType}] id[{validateField.BlockID}] offset[{validateField.OffsetInBits}] ") +
                        FormattableString.Invariant($"length[{validateField.LengthInBits}] index [{index}], source [{validateField.Content[index].ToString("X")}], target [{radioArray[index].ToString("X")}]");
                    TraceLogger.Instance.WriteWarning(errorMessage);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Each info names a property or field of deviceInfo. Its value is turned into a string and
        /// compared with info.Value, and any failed relation throws.
        /// </summary>
        public static void ValidateInfos(IEnumerable<ValidationInfo> validationInfos, DeviceInfo deviceInfo, IComparer comparator = null)
        {
            // Empty input returns before the deviceInfo null check, so a null deviceInfo is
            // accepted when there is nothing to validate.
            if (validationInfos == null || !validationInfos.Any())
            {
                return;
            }

            {
                // Validate Device Info is not null
                if (deviceInfo == null)
                {
                    throw new GeneralException(GeneralErrorCode.GEN_ERROR_IMAGE_INVALID);
                }
            }

            ValidationStringComparator comp = new ValidationStringComparator(comparator);

            foreach (ValidationInfo info in validationInfos)
            {
                {
                    // Get validation info from device info using reflection
                    object targetDeviceInfoProp = null;
                    // A public property with the ID's name is looked up first, and a field of that
                    // name only when no property matches.
                    var deviceInfolProp = deviceInfo.GetType().GetProperty(info.ID);
                    if (deviceInfolProp != null)
                    {
                        targetDeviceInfoProp = deviceInfolProp.GetValue(deviceInfo, null);
                    }
                    else
                    {
                        var deviceInfoField = deviceInfo.GetType().GetField(info.ID);
                        if (deviceInfoField == null)
                        {
                            // A name that matches neither a property nor a field throws.
                            throw new CommonCommunicationException(CommonCommunicationErrorCode.COMM_ERROR_CODEPLUG_GET_PROPERTY_OR_FIELD_ERROR);
                        }

                        targetDeviceInfoProp = deviceInfoField.GetValue(deviceInfo);
                    }

                    if (targetDeviceInfoProp == null)
                    {
                        // A member whose value is null is treated as a failed validation.
                        throw new CommonCommunicationException(CommonCommunicationErrorCode.COMM_ERROR_CODEPLUG_VALIDATE_INFO_ERROR);
                    }
                    // Values are compared as text, so numbers order by characters. "10" against
                    // "9" compares as less, because '1' sorts before '9'.
                    string targetDeviceInfoVal = targetDeviceInfoProp.ToString();

                    // info.Value is the left operand, so gt passes when the configured value is
                    // greater than the radio's. With the default comparator and ge, "B" against
                    // "a" passes.
                    int comparison = comp.Compare(info.Value, targetDeviceInfoVal);

                    // A method not handled below leaves this false, so the info fails.
                    bool validationResult = false;
                    if (info.ValidationMethod == ValidationMethod.eq)
                    {
                        validationResult = (comparison == 0) ? true : false;
                    }
                    else if (info.ValidationMethod == ValidationMethod.gt)
                    {
                        validationResult = (comparison > 0) ? true : false;
                    }
                    else if (info.ValidationMethod == ValidationMethod.lt)
                    {
                        validationResult = (comparison < 0) ? true : false;
                    }
                    else if (info.ValidationMethod == ValidationMethod.le)
                    {
                        validationResult = (comparison == 0 || comparison < 0) ? true : false;
                    }
                    else if (info.ValidationMethod == ValidationMethod.ge)
                    {
                        validationResult = (comparison == 0 || comparison > 0) ? true : false;
                    }

                    if (!validationResult)
                    {
                        string errorMessage = FormattableString.Invariant($"Validate Info Failure ID [{info.ID}] Method[{info.ValidationMethod}] Value[{info.Value}] Value(Radio)[{targetDeviceInfoVal}]");
                        TraceLogger.Instance.WriteVerbose(errorMessage);
                        ThrowException(info.ErrorCodeToThrow, info.ErrorIdToThrow, CommonCommunicationErrorCode.COMM_ERROR_CODEPLUG_VALIDATE_INFO_ERROR, errorMessage);
                    }
                }
            }
        }


        /// <summary>
        /// Always throws. A nonzero codeToThrow wins and uses idToThrow, ignoring the default code
        /// and the message. Otherwise the default code is thrown, with the message only if it is
        /// non-empty.
        /// </summary>
        public static void ThrowException(int codeToThrow, string idToThrow, CommonCommunicationErrorCode defaultError, string errorMessage = null)
        {
            if (codeToThrow != 0)
            {
                throw new CommonCommunicationException(codeToThrow, idToThrow);
            }

            if (string.IsNullOrEmpty(errorMessage))
            {
                throw new CommonCommunicationException(defaultError);
            }
            else
            {
                throw new CommonCommunicationException(defaultError, errorMessage);
            }
        }

        #endregion

        #region  PCR500 radio language packs for overwriting

        /// <summary>
        /// Sums the sizes of all packs in the file and the sizes of device packs whose PackID also
        /// appears in the file. The file total may not exceed that matched size plus the free
        /// space. For example, file packs of 100 and 50 give 150; a device with a matched pack of
        /// 80 and 60 free gives 140, so this throws.
        /// </summary>
        public static void ValidateAvailableSpace(LanguagePackData lpData, LanguagePackData radioLpInfo)
        {
            if (radioLpInfo == null)
            {
                throw new GeneralException(GeneralErrorCode.GEN_ERROR_IMAGE_INVALID);
            }

            UInt32 LpDataInFile = 0; //Size of all the language packs in footer.
            UInt32 LpDataOnDevice = 0; //Only the language packs that are contained in the in device footer.

            // The break counts each device pack at most once, even when the file repeats its
            // PackID.
            for (int deviceIndex = 0; deviceIndex < radioLpInfo.LanguagePacks.Count; deviceIndex++)
            {
                var deviceLP = radioLpInfo.LanguagePacks[deviceIndex] as PcrLanguagePackInfo;

                for (int fileIndex = 0; fileIndex < lpData.LanguagePacks.Count; fileIndex++)
                {
                    var fileLP = lpData.LanguagePacks[fileIndex] as PcrLanguagePackInfo;

                    if (deviceLP.PackID == fileLP.PackID)
                    {
                        LpDataOnDevice += deviceLP.Size;
                        break;
                    }
                }
            }

            for (int fileIndex = 0; fileIndex < lpData.LanguagePacks.Count; fileIndex++)
            {
                PcrLanguagePackInfo fileLp = lpData.LanguagePacks[fileIndex] as PcrLanguagePackInfo;
                LpDataInFile += fileLp.Size;
            }

            if (LpDataInFile > (LpDataOnDevice + radioLpInfo.AvailableSpace))
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.COMM_ERROR_CODEPLUG_UPDATING_LP_INSUFFICIENT_SPACE);
            }
        }

        #endregion  PCR500 radio language packs for overwriting
    }

    /// <summary>
    /// Orders strings with the supplied IComparer, or with ordinal case-insensitive comparison when
    /// none is given.
    /// </summary>
    internal class ValidationStringComparator
    {
        #region Private fields

        private readonly IComparer comparator;

        #endregion

        #region Construction

        public ValidationStringComparator(IComparer comp)
        {
            comparator = comp;
        }

        #endregion

        /// <summary>
        /// With no comparer, "abc" and "ABC" compare as equal.
        /// </summary>
        public int Compare(string x, string y)
        {
            if (comparator == null)
            {
                return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
            }

            return comparator.Compare(x, y);
        }
    }

}
