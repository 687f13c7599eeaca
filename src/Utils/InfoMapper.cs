/*
 * Copies the device parameters read from a radio into an AstroDeviceInfo so that callers receive
 * one filled-in record. MapBasicDeviceInfo sets identity, connection and storage fields.
 * MapExtendedDeviceInfo runs the basic mapping first and then adds version, option board,
 * consolette, secure hardware and ESN details. Both methods write into the destination object the
 * caller passes in, and they return nothing.
 */
using System;
using Pritatro.Common.Communication;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.Rcmp;
using CommonCommunicationError;

namespace Pritatro.Common.Communication.Utils
{
    public static class InfoMapper
    {
        public static void MapBasicDeviceInfo(RadioParams source, AstroDeviceInfo destination)
        {
            destination.CodeplugVersion = source.CodeplugVersion;
            destination.ModelNumber = source.ModelNumber;
            destination.SerialNumber = source.SerialNumber;
            destination.SoftwareVersion = source.HostVersion;
            // A missing ConnectionInfo is created here. An existing one is kept, and its
            // connection type and TLS PSK flag are overwritten below.
            if (destination.ConnectionInfo == null)
            {
                destination.ConnectionInfo = new ConnectionInfo();
            }
            if (!String.IsNullOrEmpty(source.DefaultGatewayNetworkAttachmentValue))
            {
                // Convert.ToByte reads the text as a decimal number, so text that is not a whole
                // number from 0 to 255 throws. Any value other than Wifi or Wired maps to Unknown.
                switch ((NetworkAttachmentValue)Convert.ToByte(source.DefaultGatewayNetworkAttachmentValue))
                {
                    case NetworkAttachmentValue.Wifi:
                        destination.ConnectionInfo.OtapConnectionType = OTAPConnectionType.Wifi;
                        break;
                    case NetworkAttachmentValue.Wired:
                        destination.ConnectionInfo.OtapConnectionType = OTAPConnectionType.Wired;
                        break;
                    default:
                        destination.ConnectionInfo.OtapConnectionType = OTAPConnectionType.Unknown;
                        break;
                }
            }
            else
            {
                destination.ConnectionInfo.OtapConnectionType = OTAPConnectionType.Unknown;
            }
            // Location is written only in the TLS PSK case. Otherwise the previous Location stays.
            if (source.IsTlsPskCompatible)
            {
                destination.ConnectionInfo.Location = source.TlsPskPortNumber;
                destination.ConnectionInfo.TlsPsk = true;
            }
            else
            {
                destination.ConnectionInfo.TlsPsk = false;
            }
            destination.RadioBBFSuiteVersion = source.BBFBundleVersion;

            if (source.PsdtVersion.Length > 0)
            {
                // The first character is dropped before parsing. For example, if the text after
                // the first character is 06.70.02, it parses to 6.70.2, which is at least 6.70.0,
                // so storage is File. Text after it of 06.69.99 would give Single_Instance.
                Version psdtv = new Version(source.PsdtVersion.Remove(0, 1));
                destination.RadioStorage = (psdtv.CompareTo(new Version(ASTRODefinitions.MinimumAstroFilePSDT)) >= 0) ? RadioStorage.File : RadioStorage.Single_Instance;
            }
            else
            {                
                    // The fields assigned above stay set when this throws, so the destination is
                    // left partly updated.
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.EC000501_COMM_ERROR_IN_DEVICE_INFO_PARAMS);
            }

                
            destination.PendingBBFSuiteVersion = source.PendingBbfBundleVersion;
            destination.CodeplugSessionID = source.CodeplugSessionID;
            destination.DownloadPercent = source.DownloadPercent;
        }

        public static void MapExtendedDeviceInfo(RadioParams radioData, AstroDeviceInfo deviceInfo)
        {
            // Because the basic mapping runs first, any exception it throws stops the method
            // before the extended fields are written.
            MapBasicDeviceInfo(radioData, deviceInfo);
            deviceInfo.UUID = radioData.Uuid.ToString();
            deviceInfo.RadioBBFSuiteVersion = radioData.BBFBundleVersion;
            deviceInfo.TuneVersion = radioData.TuneVersion;
            deviceInfo.PsdtVersion = radioData.PsdtVersion;
            deviceInfo.MaceFlashVersion = radioData.MaceFlashVersion;
            deviceInfo.DspVersion = radioData.DspVersion;
            deviceInfo.BootloaderVersion = radioData.BootAppVersion;
            deviceInfo.OptionBoardFlashImageType = radioData.OptBrdFlashImageType;
            deviceInfo.OptionBoardFlashImageVersion = radioData.OptBrdFlashImageVersion;
            deviceInfo.OptionBoardHardwareHostVersion = radioData.OptBrdHwHostVersion;
            deviceInfo.OptionBoardHardwareNotPresentFlag = radioData.OptBrdHwNotPresentFlag;
            deviceInfo.OptionBoardHardwareType = radioData.OptBrdHardwareType;
            deviceInfo.OptionBoardName = radioData.OptBoardName;
            deviceInfo.ConsoletteBoardHardwareType = radioData.ConBrdHardwareType;
            deviceInfo.ConsoletteBoardHardwareHostVersion = radioData.ConBrdHwHostVersion;
            deviceInfo.MaceSecureHardwareType = radioData.MaceHardwareType;
            deviceInfo.MaceSecureHardwareVersion = radioData.MaceHardwareVersion;
            // The ESN is copied into a new array, so later changes to the source array do not
            // reach deviceInfo. When the source ESN is null or empty, the existing ESN is left
            // unchanged.
            if (radioData.ESerialNumber != null && radioData.ESerialNumber.Length > 0)
            {
                deviceInfo.ESN = new byte[radioData.ESerialNumber.Length];
                radioData.ESerialNumber.CopyTo(deviceInfo.ESN, 0);
            }
        }
    }
}
