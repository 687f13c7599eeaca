/*
 * Reads identity data from the BP processor of an AMP radio by sending RCMP and XCMP messages
 * through the injected executor, and turns the replies into device-info objects. ReadDeviceInfo
 * passes the result of ReadBpRadioIdentity, which queries serial numbers, model number, versions
 * and connection support, to ParseBasicInfo, which builds an AmpDeviceInfo. Extended info comes
 * from a shared helper and is cached in a field that the ExtendedDeviceInfo property fills lazily.
 * The other supported calls reset the DSP password or switch the USB route to the AP. The session
 * methods do nothing, and the read, write, programming-status and signature methods throw
 * NotSupportedException.
 */
using Pritatro.Common.Communication.AmpRequest;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.Rcmp;
using Pritatro.Common.Communication.Utils;
using System;
using System.Collections.Generic;
using System.Text;

namespace Pritatro.Common.Communication
{
    public class AmpBpSequenceManager : ISequenceManager, IAmpProcessorSwitch, IResetPassword
    {
        /// <summary>
        /// Cache behind ExtendedDeviceInfo; it stays null until ReadExtendedDeviceInfo runs or the
        /// setter assigns it, and assigning null makes the next get query the radio again.
        /// </summary>
        private ExtendedDeviceInfo m_currExDeviceInfo = null;
        private readonly IMessageExecutor _rcmpWrapper = null;

        public IProgressIndicator ProgressIndicator { get; set; }

        public ExtendedDeviceInfo ExtendedDeviceInfo
        {
            get
            {
                // When the cache is empty, a plain property read sends messages to the radio
                // through ReadExtendedDeviceInfo.
                if (m_currExDeviceInfo == null)
                {
                    ReadExtendedDeviceInfo();
                }
                return m_currExDeviceInfo;
            }
            set
            {
                m_currExDeviceInfo = value;
            }
        }

        /// <summary>
        /// Trailing characters stripped from version strings read from the radio, so NUL padding or
        /// line endings stay out of the version fields and out of the PSDT version parse.
        /// </summary>
        private readonly char[] _whitespaceChars = { '\0', ' ', '\r', '\n' };

        public AmpBpSequenceManager(IMessageExecutor rcmpWrapper)
        {
            _rcmpWrapper = rcmpWrapper;
        }

        public void CloseSession(ushort sessionId, RadioOperation operation, bool pendingDeploy)
        {
        }

        public void OpenSession(ushort sessionId, RadioOperation operation)
        {
        }

        public PbaObject ReadDevice(PbaObject referencePba, ushort sessionId, List<ushort> skippedIshTypes = null)
        {
            throw new NotSupportedException();
        }

        public DeviceInfo ReadDeviceInfo()
        {
            return ParseBasicInfo(ReadBpRadioIdentity());
        }

        public bool ResetPassword(byte[] resetBytes)
        {
            XcmpRadioUpdateControl message = new XcmpRadioUpdateControl(UpdateControlAction.ResetDspPassword, resetBytes);
            _rcmpWrapper.SendAndReceiveMessage(message);

            // Any reply code other than NoError gives false; exceptions thrown by the executor are
            // not caught here and reach the caller.
            if (message.ReplyResult != RcmpReplyResult.NoError)
            {
                return false;
            }

            return true;
        }

        public ExtendedDeviceInfo ReadExtendedDeviceInfo()
        {
            RadioParams radioParams = DeviceInfoHelper.ReadExtendedRadioParams(_rcmpWrapper);

            AstroDeviceInfo dInfo = new AstroDeviceInfo();
            InfoMapper.MapExtendedDeviceInfo(radioParams, dInfo);
            dInfo.Family = ProductFamily.Astro;
            // Every call re-reads the radio and replaces the cache, whereas the property getter
            // reads only when the cache is empty.
            m_currExDeviceInfo = dInfo;
            return dInfo;
        }

        public bool UpdateProgrammingStatus(ProgrammingStatus status, ushort sessionID)
        {
            throw new NotSupportedException();
        }

        public PbaObject WriteDevice(PbaObject pbaObject, ushort sessionId, string pcrNewPassword, bool hostedDepotOperation)
        {
            throw new NotSupportedException();
        }

        public void UpdateDigitalSignature(ExtendedDeviceInfo extendedDeviceInfo)
        {
            throw new NotSupportedException();
        }

        public void SwitchDeviceToAp()
        {
            XcmpUsbRouteControl route = new XcmpUsbRouteControl(UsbRouteControlFunction.SetRouteToAp);

            try
            {
                _rcmpWrapper.SendAndReceiveMessage(route);
            }
            catch (Pritatro.Common.CustomException.CommonException ex) when (ex.ErrorCode == Common.CustomException.CommonErrorCode.NoResponse)
            {
                // This response is expected since radio restarts after its route is switched to AP.
                return;
            }
            // Reached only when the radio did answer; an answer carrying an error code becomes
            // InternalFailure, while exceptions other than NoResponse propagate unchanged.
            if (route.ReplyResult != RcmpReplyResult.NoError)
            {
                throw new Common.CustomException.CommonException(Common.CustomException.CommonErrorCode.InternalFailure);
            }
        }

        private RadioParams ReadBpRadioIdentity()
        {
            // All six queries are sent before any reply is checked, so one failing query does not
            // stop the others from being sent.
            RcmpReadWriteSerialNumber snMsg = new RcmpReadWriteSerialNumber(SerialNumberOperationType.QueryCpsSerialNumber, (string)null);
            _rcmpWrapper.SendAndReceiveMessage(snMsg);

            RcmpReadWriteModelNumber modelMsg = new RcmpReadWriteModelNumber(0, null);
            _rcmpWrapper.SendAndReceiveMessage(modelMsg);

            RcmpReadWriteSerialNumber eSnMsg = new RcmpReadWriteSerialNumber(SerialNumberOperationType.QueryCustomerSerialNumber, (string)null);
            _rcmpWrapper.SendAndReceiveMessage(eSnMsg);

            RcmpVersionInformation codeplugMsg = new RcmpVersionInformation(VersionInfoType.CodeplugVersion);
            _rcmpWrapper.SendAndReceiveMessage(codeplugMsg);

            RcmpVersionInformation hostMsg = new RcmpVersionInformation(VersionInfoType.HostVersion);
            _rcmpWrapper.SendAndReceiveMessage(hostMsg);

            RcmpVersionInformation psdtMsg = new RcmpVersionInformation(VersionInfoType.PsdtVersion);
            _rcmpWrapper.SendAndReceiveMessage(psdtMsg);

            // A failure in any one of the six required replies aborts with InternalFailure, and no
            // partial RadioParams is returned.
            if (snMsg.ReplyResult != RcmpReplyResult.NoError
                || eSnMsg.ReplyResult != RcmpReplyResult.NoError
                || modelMsg.ReplyResult != RcmpReplyResult.NoError
                || codeplugMsg.ReplyResult != RcmpReplyResult.NoError
                || hostMsg.ReplyResult != RcmpReplyResult.NoError
                || psdtMsg.ReplyResult != RcmpReplyResult.NoError)
            {
                throw new Common.CustomException.CommonException(Common.CustomException.CommonErrorCode.InternalFailure);
            }

            RadioParams radioData = new RadioParams
            {
                SerialNumber = snMsg.SerialNumber,
                ModelNumber = modelMsg.ModelNumber,
                ESerialNumber = eSnMsg.SerialRawBytes,
                CodeplugVersion = codeplugMsg.VersionInformation.TrimEnd(_whitespaceChars),
                HostVersion = hostMsg.VersionInformation.TrimEnd(_whitespaceChars),
                PsdtVersion = psdtMsg.VersionInformation.TrimEnd(_whitespaceChars)
            };

            // Connection-method support is optional: an error reply here is not fatal and only
            // means IsTlsPskCompatible is not set to true.
            RcmpVersionInformation tlsPskSupportMsg = new RcmpVersionInformation(VersionInfoType.ConnectionMethodSupport);
            _rcmpWrapper.SendAndReceiveMessage(tlsPskSupportMsg);

            if (tlsPskSupportMsg.ReplyResult == RcmpReplyResult.NoError)
            {
                radioData.IsTlsPskCompatible = true;
            }

            return radioData;
        }

        private static AmpDeviceInfo ParseBasicInfo(RadioParams radioData)
        {
            // The serial number arrives Base64-encoded; it is decoded to bytes and then to a
            // string with the platform's default encoding.
            AmpDeviceInfo dInfo = new AmpDeviceInfo
            {
                Family = ProductFamily.Amp,
                ProcessorType = global::ProcessorType.Bp,
                CodeplugVersion = radioData.CodeplugVersion,
                ModelNumber = radioData.ModelNumber,
                SerialNumber = Encoding.Default.GetString(Convert.FromBase64String(radioData.SerialNumber)),
                SoftwareVersion = radioData.HostVersion,
            };

            // Creates ConnectionInfo only if the new object carries none, so an existing instance
            // is kept and just updated.
            dInfo.ConnectionInfo ??= new ConnectionInfo();
            dInfo.ConnectionInfo.IsTlsPskCompatible = radioData.IsTlsPskCompatible;

            dInfo.ConnectionInfo.OtapConnectionType = OTAPConnectionType.Amp;

            // A null or empty PSDT version cannot be parsed, so it is reported as
            // MissingRadioConfig before the parse is attempted.
            if (string.IsNullOrEmpty(radioData.PsdtVersion))
            {
                throw new Common.CustomException.CommonException(Common.CustomException.CommonErrorCode.MissingRadioConfig);
            }
            // The first character is dropped before parsing. For example, X06.80.00 becomes
            // 06.80.00, which parses as 6.80.0 and compares at or above 6.70.0, giving NvmOnly,
            // while X06.60.00 gives NvmAndFile.
            Version psdtVersion = new Version(radioData.PsdtVersion.Remove(0, 1));
            Version refPsdtVersion = new Version("06.70.00");
            dInfo.RadioStorage = psdtVersion.CompareTo(refPsdtVersion) >= 0 ? RadioStorage.NvmOnly : RadioStorage.NvmAndFile;
            // The suite versions, session ID and download percent are set to empty or zero,
            // because none of the identity queries return them.
            dInfo.RadioBBFSuiteVersion = string.Empty;
            dInfo.PendingBBFSuiteVersion = string.Empty;
            dInfo.CodeplugSessionID = 0;
            dInfo.DownloadPercent = 0;

            return dInfo;
        }
    }
}
