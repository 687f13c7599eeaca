/*
 * Copies device inventory fields onto a DeviceInfo or AmpDeviceInfo, and reads a set of radio
 * parameters over RCMP. The two MapFromDeviceInventoryResponse overloads are extension methods, so
 * the one that runs is chosen by the compile-time type of the receiver; a variable typed
 * DeviceInfo gets the shorter mapping even if it holds an AmpDeviceInfo. ReadExtendedRadioParams
 * queues all of its requests in one XcmpSuperBundle and sends them in a single exchange. It then
 * reads each reply from the request object it built, which the send fills in. Most fields are set
 * only when their reply is OK, but failing both host version queries raises an exception.
 */
namespace Pritatro.Common.Communication
{
    using System;
    using Pritatro.Common.Communication.CommonUtil;
    using Pritatro.Common.Communication.Extensions;
    using Pritatro.Common.Communication.Rcmp;
    using Pritatro.Common.CustomException;

    /// <summary>
    /// Provides helper methods for populating <see cref="DeviceInfo"/> or its inheritor <see cref="AmpDeviceInfo"/>.
    /// </summary>
    public static class DeviceInfoHelper
    {
        /// <summary>
        /// Updates the relevant properties of the provided <paramref name="deviceInfo"/>.
        /// </summary>
        /// <param name="deviceInfo"><see cref="DeviceInfo"/> instance where the mapped properties values have to be updated.</param>
        /// <param name="deviceInventory">The source <see cref="AmpDeviceInventory"/> to retrieve the values from.</param>
        public static void MapFromDeviceInventoryResponse(this DeviceInfo deviceInfo, AmpDeviceInventory deviceInventory)
        {
            // Each value is copied as is, with no null or format checks, so empty inventory fields
            // stay empty on the device info.
            deviceInfo.ModelNumber = deviceInventory.Model;
            deviceInfo.TanapaNumber = deviceInventory.Fanapa;
            deviceInfo.SoftwareVersion = deviceInventory.ApFwVersion;
            deviceInfo.CodeplugVersion = deviceInventory.CodeplugVersion;
            deviceInfo.Family = deviceInventory.ProductFamily;

            // It is in Base64 formate in CPS
            deviceInfo.SerialNumber = deviceInventory.Lsn.ToEncodedBase64();
            // Only the first IMEI is mapped here; IMEI2 and the other identifiers are set only by
            // the AmpDeviceInfo overload.
            deviceInfo.IMEI = deviceInventory.Imei;
            // RadioState is set to Enabled on every call, whatever the inventory holds.
            deviceInfo.RadioState = RadioState.Enabled;
        }

        /// <summary>
        /// Updates the relevant properties of the provided <paramref name="deviceInfo"/>.
        /// </summary>
        /// <param name="deviceInfo"><see cref="AmpDeviceInfo"/> instance where the mapped properties values have to be updated.</param>
        /// <param name="deviceInventory">The source <see cref="AmpDeviceInventory"/> to retrieve the values from.</param>
        public static void MapFromDeviceInventoryResponse(this AmpDeviceInfo deviceInfo, AmpDeviceInventory deviceInventory)
        {
            // Persisting some AmpDeviceInfo properties before base class specific properties
            deviceInfo.RadioOobState = deviceInventory.RadioOobState;
            // A null, empty or malformed LastSetJobUuid makes TryParse return false and leaves
            // lastSetJobUuid as Guid.Empty, so the property is always assigned and no exception is
            // thrown.
            Guid.TryParse(deviceInventory.LastSetJobUuid, out var lastSetJobUuid);
            deviceInfo.LastSetJobUuid = lastSetJobUuid;

            // Fill the same properties until we switch to using AmpDeviceInfo codebase.
            deviceInfo.ModelNumber = deviceInventory.Model;
            deviceInfo.TanapaNumber = deviceInventory.Fanapa;
            deviceInfo.SoftwareVersion = deviceInventory.ApFwVersion;
            // BpFwVersion feeds both BpFirmwareVersion and RadioBBFSuiteVersion on the next line,
            // so the two always hold the same value after mapping.
            deviceInfo.BpFirmwareVersion = deviceInventory.BpFwVersion;
            deviceInfo.RadioBBFSuiteVersion = deviceInventory.BpFwVersion;
            deviceInfo.CodeplugVersion = deviceInventory.CodeplugVersion;
            deviceInfo.Family = deviceInventory.ProductFamily;

            // It is in Base64 formate in CPS
            deviceInfo.SerialNumber = deviceInventory.Lsn.ToEncodedBase64();

            // The plain Psn goes to PhysicalSerialNumber unchanged, unlike SerialNumber above,
            // which is Base64-encoded.
            deviceInfo.PhysicalSerialNumber = deviceInventory.Psn;
            deviceInfo.ElectronicSerialNumber = deviceInventory.BpEsn;
            // Region is set to a fixed value rather than read from the inventory.
            deviceInfo.Region = 0x00;
            deviceInfo.IMEI = deviceInventory.Imei;
            deviceInfo.IMEI2 = deviceInventory.Imei2;
            deviceInfo.BluetoothMacAddress = deviceInventory.BtMacAddress;
            deviceInfo.ApWifiMacAddress = deviceInventory.WifiMacAddress;
            deviceInfo.RadioState = RadioState.Enabled;
            // ActiveCodeplugNumber is copied last and depends on no earlier step, so the order of
            // these assignments does not matter.
            deviceInfo.ActiveCodeplugNumber = deviceInventory.ActiveCodeplugNumber;
        }

        /// <summary>
        /// Throws CommonException with UnsupportedOperation when neither the extended host version
        /// nor the VersionIdent query returns OK; any other failed reply only leaves its field
        /// unset.
        /// </summary>
        public static RadioParams ReadExtendedRadioParams(IMessageExecutor rcmpWrapper)
        {
            // Every request below is added to this one bundle, so a single send queries them all
            // and each request object then holds its own reply.
            XcmpSuperBundle rcmpXsbInfoMsg = new XcmpSuperBundle(true);
            RcmpReadWriteModelNumber rcmpModelMsg = new RcmpReadWriteModelNumber(0, null);
            rcmpXsbInfoMsg.AddRcmpMessage(rcmpModelMsg);
            // The cast to string picks the constructor overload that takes a string when null is
            // passed.
            RcmpReadWriteSerialNumber rcmpSerialMsg = new RcmpReadWriteSerialNumber(SerialNumberOperationType.SerialQuickId, (string)null);
            rcmpXsbInfoMsg.AddRcmpMessage(rcmpSerialMsg);
            RcmpReadUUID rcmpUUIDMsg = new RcmpReadUUID();
            rcmpXsbInfoMsg.AddRcmpMessage(rcmpUUIDMsg);

            // Only the first element of this request's Status is used after the send.
            RcmpRadioStatus rcmpRadioStatusQualificationMsg = new RcmpRadioStatus(RadioStatusCondition.RadioStatusPatchType);
            rcmpXsbInfoMsg.AddRcmpMessage(rcmpRadioStatusQualificationMsg);

            // CodePlug Version string (the same assigned by the CPS).
            RcmpVersionInformation codeplugVersion = new RcmpVersionInformation(VersionInfoType.ConfigVersionIdent);
            rcmpXsbInfoMsg.AddRcmpMessage(codeplugVersion);

            // Active SW version
            RcmpVersionInformation hostMsg = new RcmpVersionInformation(VersionInfoType.VersionIdent);
            rcmpXsbInfoMsg.AddRcmpMessage(hostMsg);

            // BBF Version - String Version number.
            RcmpVersionInformation bbfVersion = new RcmpVersionInformation(VersionInfoType.BBFsuiteVersion);
            rcmpXsbInfoMsg.AddRcmpMessage(bbfVersion);

            // Tuner Version
            RcmpVersionInformation tuneRequest = new RcmpVersionInformation(VersionInfoType.TuneVersion);
            rcmpXsbInfoMsg.AddRcmpMessage(tuneRequest);

            // Boot Loader build Version
            RcmpVersionInformation bootBuildRequest = new RcmpVersionInformation(VersionInfoType.BootBuildId);
            rcmpXsbInfoMsg.AddRcmpMessage(bootBuildRequest);

            // DSP Version
            RcmpVersionInformation dspAppRequest = new RcmpVersionInformation(VersionInfoType.DspAppId);
            rcmpXsbInfoMsg.AddRcmpMessage(dspAppRequest);

            // Flash Version string
            RcmpVersionInformation maceFlashRequest = new RcmpVersionInformation(VersionInfoType.MaceFlashVersion);
            rcmpXsbInfoMsg.AddRcmpMessage(maceFlashRequest);

            // Common flash versions
            RcmpVersionInformation psdtRequest = new RcmpVersionInformation(VersionInfoType.CommonFlash);
            rcmpXsbInfoMsg.AddRcmpMessage(psdtRequest);

            // Option board information
            RcmpVersionInformation optBoardNameRequest = new RcmpVersionInformation(VersionInfoType.OptionBoardName);
            rcmpXsbInfoMsg.AddRcmpMessage(optBoardNameRequest);
            RcmpVersionInformation optBoardHardwareTypeRequest = new RcmpVersionInformation(VersionInfoType.OptionBoardHardwareType);
            rcmpXsbInfoMsg.AddRcmpMessage(optBoardHardwareTypeRequest);
            RcmpVersionInformation optBoardHostVersionRequest = new RcmpVersionInformation(VersionInfoType.OptionBoardHostVersion);
            rcmpXsbInfoMsg.AddRcmpMessage(optBoardHostVersionRequest);
            RcmpVersionInformation optBoardFlashHostVersionRequest = new RcmpVersionInformation(VersionInfoType.OptionBoardFlashHostVersion);
            rcmpXsbInfoMsg.AddRcmpMessage(optBoardFlashHostVersionRequest);
            RcmpVersionInformation optBoardFlashImageTypeRequest = new RcmpVersionInformation(VersionInfoType.OptionBoardFlashImageType);
            rcmpXsbInfoMsg.AddRcmpMessage(optBoardFlashImageTypeRequest);

            // Converged board information
            RcmpVersionInformation conBoardHardwareTypeRequest = new RcmpVersionInformation(VersionInfoType.ConBoardHardwareType);
            rcmpXsbInfoMsg.AddRcmpMessage(conBoardHardwareTypeRequest);
            RcmpVersionInformation conBoardHostVersionRequest = new RcmpVersionInformation(VersionInfoType.ConBoardHostVersion);
            rcmpXsbInfoMsg.AddRcmpMessage(conBoardHostVersionRequest);

            // Get RCMP Supports or Additional Hardware Information from Radio, Optional
            RcmpReadWriteSerialNumber esnAPMsg = new RcmpReadWriteSerialNumber(SerialNumberOperationType.SerialESNText, (string)null);
            rcmpXsbInfoMsg.AddRcmpMessage(esnAPMsg);
            RcmpVersionInformation maceRadioHardwareType = new RcmpVersionInformation(VersionInfoType.MaceHardwareType);
            rcmpXsbInfoMsg.AddRcmpMessage(maceRadioHardwareType);
            RcmpVersionInformation maceHardwareVersionType = new RcmpVersionInformation(VersionInfoType.MaceHardwareVersionType);
            rcmpXsbInfoMsg.AddRcmpMessage(maceHardwareVersionType);

            RcmpBigEndianHexVersionInformation rcmpOspAppletVersion = new RcmpBigEndianHexVersionInformation(VersionInfoType.OSPApplet);
            rcmpXsbInfoMsg.AddRcmpMessage(rcmpOspAppletVersion);

            RcmpVersionInformation cpsDataMsg = new RcmpVersionInformation(VersionInfoType.ExtendedHostVersion);
            rcmpXsbInfoMsg.AddRcmpMessage(cpsDataMsg);

            // 15 * 1000 gives 15000, one timeout value for the whole bundle, since all requests
            // travel in the same exchange.
            rcmpXsbInfoMsg.ReadTimeout = 15 * 1000;
            // Every reply read below comes from the request objects after this call, so the reads
            // must stay after it.
            rcmpWrapper.SendAndReceiveMessage(rcmpXsbInfoMsg);

            // Update RadioParams
            char[] trimChars = new char[] { '\0', ' ', '\r', '\n' };

            // These fields are read without checking ReplyResult; a null VersionInformation on any
            // of them except HostVersion throws. TrimEnd strips only trailing characters, so
            // "R01\0\0 " becomes "R01". HostVersion is a first value that the branch at the end
            // replaces.
            RadioParams extendedParams = new RadioParams
            {
                SerialNumber = rcmpSerialMsg.SerialNumber,
                ModelNumber = rcmpModelMsg.ModelNumber,
                Uuid = new Guid(rcmpUUIDMsg.UUID),
                CodeplugVersion = codeplugVersion.VersionInformation.TrimEnd(trimChars),
                HostVersion = hostMsg.VersionInformation?.TrimEnd(trimChars),
                TuneVersion = tuneRequest.VersionInformation.TrimEnd(trimChars),
                BootAppVersion = bootBuildRequest.VersionInformation.TrimEnd(trimChars),
                DspVersion = dspAppRequest.VersionInformation.TrimEnd(trimChars),
                MaceFlashVersion = maceFlashRequest.VersionInformation.TrimEnd(trimChars),
                PsdtVersion = psdtRequest.VersionInformation.TrimEnd(trimChars)
            };
            // When the BBF query fails, BBFBundleVersion keeps its default instead of causing an
            // error.
            if (bbfVersion.ReplyResult == RcmpReplyResult.OK)
            {
                extendedParams.BBFBundleVersion = bbfVersion.VersionInformation.TrimEnd(trimChars);
            }

            // The hardware type is trimmed before the empty check.
            if (optBoardHardwareTypeRequest.ReplyResult == RcmpReplyResult.OK)
            {
                extendedParams.OptBrdHardwareType = optBoardHardwareTypeRequest.VersionInformation.TrimEnd(trimChars);

                // A reply made only of trim characters, such as "\0\0", trims to "" and sets
                // OptBrdHwNotPresentFlag. A failed reply leaves the flag unset.
                if (string.IsNullOrEmpty(extendedParams.OptBrdHardwareType))
                {
                    extendedParams.OptBrdHwNotPresentFlag = true;
                }
            }

            // Option board name, host version and converged board fields below follow the same
            // pattern: each is set only from its own OK reply.
            if (optBoardNameRequest.ReplyResult == RcmpReplyResult.OK)
            {
                extendedParams.OptBoardName = optBoardNameRequest.VersionInformation.TrimEnd(trimChars);
            }

            if (optBoardHostVersionRequest.ReplyResult == RcmpReplyResult.OK)
            {
                extendedParams.OptBrdHwHostVersion = optBoardHostVersionRequest.VersionInformation.TrimEnd(trimChars);
            }

            // The flash host version is gated on the flash image type reply, not on its own reply;
            // it is the version of the flash image, and stays null when its own query failed.
            if (optBoardFlashImageTypeRequest.ReplyResult == RcmpReplyResult.OK)
            {
                extendedParams.OptBrdFlashImageType = optBoardFlashImageTypeRequest.VersionInformation.TrimEnd(trimChars);
                extendedParams.OptBrdFlashImageVersion = optBoardFlashHostVersionRequest.VersionInformation?.TrimEnd(trimChars);
            }

            // The converged board hardware type and host version use separate checks, so one can
            // be set without the other.
            if (conBoardHardwareTypeRequest.ReplyResult == RcmpReplyResult.OK)
            {
                extendedParams.ConBrdHardwareType = conBoardHardwareTypeRequest.VersionInformation.TrimEnd(trimChars);
            }

            if (conBoardHostVersionRequest.ReplyResult == RcmpReplyResult.OK)
            {
                extendedParams.ConBrdHwHostVersion = conBoardHostVersionRequest.VersionInformation.TrimEnd(trimChars);
            }

            // The ESN is stored as raw bytes, not as trimmed text like the version strings.
            if (esnAPMsg.ReplyResult == RcmpReplyResult.OK)
            {
                extendedParams.ESerialNumber = esnAPMsg.SerialRawBytes;
            }

            // Hardware type and hardware version are separate replies, so either may be set
            // without the other.
            if (maceRadioHardwareType.ReplyResult == RcmpReplyResult.OK)
            {
                extendedParams.MaceHardwareType = maceRadioHardwareType.VersionInformation.TrimEnd(trimChars);
            }

            if (maceHardwareVersionType.ReplyResult == RcmpReplyResult.OK)
            {
                extendedParams.MaceHardwareVersion = maceHardwareVersionType.VersionInformation.TrimEnd(trimChars);
            }

            if (rcmpRadioStatusQualificationMsg.ReplyResult == RcmpReplyResult.OK)
            {
                // Only the first byte of the status reply is kept, turned into its string form.
                extendedParams.DefaultGatewayNetworkAttachmentValue = rcmpRadioStatusQualificationMsg.Status[0].ToString();
            }

            // Update TLS-PSK capability and port number
            if (rcmpOspAppletVersion.ReplyResult == RcmpReplyResult.OK)
            {
                // An OK reply to the OSP applet query alone marks the radio as TLS-PSK capable.
                // Its VersionInformation is turned into the port number string with ToString and
                // is not trimmed.
                extendedParams.IsTlsPskCompatible = true;
                extendedParams.TlsPskPortNumber = rcmpOspAppletVersion.VersionInformation.ToString();
            }

            // Handle BpSoftwareVersion or old radio which falls back to VersionIdent
            if (cpsDataMsg.ReplyResult == RcmpReplyResult.OK)
            {
                // When the extended host version is available it replaces the HostVersion set
                // earlier, and the VersionIdent value moves to BpHostVersion.
                extendedParams.HostVersion = cpsDataMsg.VersionInformation.TrimEnd(trimChars);

                // BpHostVersion is set only when VersionIdent also replied OK with a value;
                // otherwise it stays unset.
                if ((hostMsg.VersionInformation != null) && (hostMsg.ReplyResult == RcmpReplyResult.OK))
                {
                    extendedParams.BpHostVersion = hostMsg.VersionInformation.TrimEnd(trimChars);
                }
            }
            else if (hostMsg.ReplyResult == RcmpReplyResult.OK)
            {
                // If the extended query failed, HostVersion is reset from the VersionIdent reply.
                // Here BpHostVersion is not set.
                extendedParams.HostVersion = hostMsg.VersionInformation.TrimEnd(trimChars);
            }
            else
            {
                // When neither host version query succeeded, everything gathered so far is
                // discarded and no RadioParams is returned.
                throw new CommonException(CommonErrorCode.UnsupportedOperation);
            }

            // The returned object mixes fields set unconditionally with fields that stay at their
            // defaults when their reply was not OK.
            return extendedParams;
        }
    }
}
