using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using CommonCommunicationError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.Pba;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Talks to a PBB unit's remote-management interface over HTTP (JSON bodies). The session is
    /// opened on the unit by the password exchange that returns its device info (the unit keeps it
    /// by a cookie) and ended by TerminateSession with a result code, which the unit reports back
    /// in its device info. Codeplug reads and writes are not PBB jobs.
    /// </summary>
    public class PBBSequenceManager : ISequenceManager
    {
        private const string SessionUrl = "session";
        private const string DeviceInfoUrl = "deviceinfo";
        private const string TerminateSessionUrl = "session/terminate";

        private readonly IMessageExecutor _messageExecutor;

        [DataContract]
        private class PasswordRequest
        {
            [DataMember(Name = "password")]
            public string Password { get; set; }
        }

        [DataContract]
        private class TerminateRequest
        {
            [DataMember(Name = "code")]
            public int Code { get; set; }

            [DataMember(Name = "reason")]
            public string Reason { get; set; }
        }

        public PBBSequenceManager(IMessageExecutor messageExecutor)
        {
            _messageExecutor = messageExecutor;
        }

        public IProgressIndicator ProgressIndicator { get; set; }

        /// <summary>
        /// The device info read last.
        /// </summary>
        public ExtendedDeviceInfo ExtendedDeviceInfo { get; set; }

        /// <summary>
        /// Opens the session on the unit with the password its announced identifier stands for and
        /// reads its device info; a password the unit refuses throws VerifyPasswordFail.
        /// </summary>
        public ExtendedDeviceInfo ReadExtendedDeviceInfo(string password)
        {
            return ReadDeviceInfo(new HttpMessage(HttpMethod.Post, SessionUrl, ToJson(new PasswordRequest { Password = password })));
        }

        /// <summary>
        /// Reads the device info in the open session.
        /// </summary>
        public ExtendedDeviceInfo ReadExtendedDeviceInfo()
        {
            return ReadDeviceInfo(new HttpMessage(HttpMethod.Get, DeviceInfoUrl));
        }

        public DeviceInfo ReadDeviceInfo()
        {
            return ReadExtendedDeviceInfo();
        }

        /// <summary>
        /// Ends the session on the unit with a result code and its reason (10 "Job Complete",
        /// 11 "Session Abort").
        /// </summary>
        public void TerminateSession(int code, string reason)
        {
            Exchange(new HttpMessage(HttpMethod.Post, TerminateSessionUrl, ToJson(new TerminateRequest { Code = code, Reason = reason })));
        }

        /// <summary>
        /// The unit's session is opened by the password exchange the device makes next.
        /// </summary>
        public void OpenSession(ushort sessionId, RadioOperation operation)
        {
        }

        /// <summary>
        /// The unit's session is ended by TerminateSession, which the device sends after this.
        /// </summary>
        public void CloseSession(ushort sessionId, RadioOperation operation, bool pendingDeploy)
        {
        }

        public PbaObject ReadDevice(PbaObject referencePba, ushort sessionId, List<ushort> skippedIshTypes = null)
        {
            throw new NotSupportedException();
        }

        public PbaObject WriteDevice(PbaObject pbaObject, ushort sessionId, string pcrNewPassword, bool hostedDepotOperation)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A PBB unit has no digital signature to update.
        /// </summary>
        public void UpdateDigitalSignature(ExtendedDeviceInfo extendedDeviceInfo)
        {
        }

        public bool UpdateProgrammingStatus(ProgrammingStatus status, ushort sessionID)
        {
            throw new NotSupportedException();
        }

        private PBBDeviceInfo ReadDeviceInfo(HttpMessage message)
        {
            Exchange(message);
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(message.ResponseContent)))
            {
                var deviceInfo = (PBBDeviceInfo)new DataContractJsonSerializer(typeof(PBBDeviceInfo)).ReadObject(stream);
                deviceInfo.Family = ProductFamily.PBB;
                ExtendedDeviceInfo = deviceInfo;
                return deviceInfo;
            }
        }

        /// <summary>
        /// Sends the message; an answer outside 2xx throws, 401 (no session or a refused password)
        /// as VerifyPasswordFail.
        /// </summary>
        private void Exchange(HttpMessage message)
        {
            _messageExecutor.SendAndReceiveMessage(message);
            if (message.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.VerifyPasswordFail,
                    "PBB unit refused " + message.RequestMessage.RequestUri);
            }
            if ((int)message.StatusCode < 200 || (int)message.StatusCode > 299)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.ExceptionUnexpectedCommunicationError,
                    string.Format("HTTP {0} {1}", (int)message.StatusCode, message.RequestMessage.RequestUri));
            }
        }

        private static string ToJson(object body)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(body.GetType()).WriteObject(stream, body);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
