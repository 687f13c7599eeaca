using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using CommonCommunicationError;
using Pritatro.Common.Communication.CommunicationPipe;

namespace fxpcommunication
{
    /// <summary>
    /// The feature-enable exchange (FXP) with a PCR radio over its pipe. Each frame is the
    /// operation, the protocol version, the randomization and the payload length (big-endian
    /// 16-bit words) followed by the payload; a request's acknowledgement is the next operation
    /// and carries one status byte. A session is requested first (the radio may answer that it is
    /// still preparing, and is asked again up to the retry count); the feature code goes AES-256
    /// encrypted under the hash input, then the feature is unlocked (enable) or locked (disable).
    /// </summary>
    public class FxpCommunication : IExchangeCommunication
    {
        private const int HeaderLength = 8;

        private readonly string softwareVersion;
        private readonly ICommunicationPipe pipe;
        private readonly int timeout;
        private readonly int retries;

        public FxpCommunication(string softwareVersion, ICommunicationPipe pipe, int timeout, int retries)
        {
            this.softwareVersion = softwareVersion;
            this.pipe = pipe;
            this.timeout = timeout;
            this.retries = retries;
        }

        public void Enable(string fwVersion, string radioSN, byte[] hashInput, byte[] featureCodeID)
        {
            RequestSession(string.IsNullOrEmpty(fwVersion) ? softwareVersion : fwVersion, radioSN);
            Exchange(OperationEnum.eFeatureCodeTransfer, EncryptFeatureCode(radioSN, hashInput, featureCodeID), (byte)FxpAckStatus.FeatureCodeTransferSuccess);
            Exchange(OperationEnum.eFeatureUnlockRequest, featureCodeID, (byte)FxpAckStatus.FeatureLockUnlockSuccess);
        }

        public void Disable(string radioSN, byte[] hashInput, byte[] featureCodeID)
        {
            RequestSession(softwareVersion, radioSN);
            Exchange(OperationEnum.eFeatureCodeTransfer, EncryptFeatureCode(radioSN, hashInput, featureCodeID), (byte)FxpAckStatus.FeatureCodeTransferSuccess);
            Exchange(OperationEnum.eFeatureLockRequest, featureCodeID, (byte)FxpAckStatus.FeatureLockUnlockSuccess);
        }

        /// <summary>
        /// The 32-byte key of the exchange: the SHA-256 of the hash input text.
        /// </summary>
        public byte[] CreateHashInput(string xmlInputBuffer)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(xmlInputBuffer ?? string.Empty));
            }
        }

        private void RequestSession(string fwVersion, string radioSN)
        {
            byte[] payload = Encoding.ASCII.GetBytes((radioSN ?? string.Empty) + "\0" + (fwVersion ?? string.Empty));
            for (int attempt = 0; ; attempt++)
            {
                byte status = Exchange(OperationEnum.eFeatureSessionRequest, payload, null);
                if (status == (byte)FxpAckStatus.FeatureSessionRequestSuccess)
                {
                    return;
                }

                if (status != (byte)FxpAckStatus.FeatureSessionRequestInProgress || attempt >= retries)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.GeneralFailure, "Feature session refused");
                }

                Thread.Sleep(100);
            }
        }

        private static byte[] EncryptFeatureCode(string radioSN, byte[] hashInput, byte[] featureCodeID)
        {
            using (Aes aes = Aes.Create())
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = hashInput;
                aes.IV = sha.ComputeHash(Encoding.ASCII.GetBytes(radioSN ?? string.Empty)).Take(16).ToArray();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    return encryptor.TransformFinalBlock(featureCodeID, 0, featureCodeID.Length);
                }
            }
        }

        /// <summary>
        /// Sends one request and returns the status of its acknowledgement; with an expected status,
        /// any other status fails the exchange.
        /// </summary>
        private byte Exchange(OperationEnum operation, byte[] payload, byte? expected)
        {
            byte[] frame = new byte[HeaderLength + payload.Length];
            WriteWord(frame, 0, (ushort)operation);
            WriteWord(frame, 2, (ushort)ProtocolVersionEnum.eAes256);
            WriteWord(frame, 4, (ushort)RandomizationEnum.eNoRandom);
            WriteWord(frame, 6, (ushort)payload.Length);
            Array.Copy(payload, 0, frame, HeaderLength, payload.Length);

            byte[] reply = pipe.RequestData(frame, 0, frame.Length, timeout);
            if (reply == null || reply.Length < HeaderLength + 1 || ((reply[0] << 8) | reply[1]) != (ushort)operation + 1)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.ReceiveFailed);
            }

            byte status = reply[HeaderLength];
            if (expected.HasValue && status != expected.Value)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.GeneralFailure, "Feature exchange refused: " + operation);
            }

            return status;
        }

        private static void WriteWord(byte[] buffer, int offset, ushort value)
        {
            buffer[offset] = (byte)(value >> 8);
            buffer[offset + 1] = (byte)value;
        }
    }
}
