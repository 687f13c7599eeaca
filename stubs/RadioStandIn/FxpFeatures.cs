// Part of the radio stand-in (a plain stand-in for the radio device, which cannot be had here).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace RadioStandIn
{
    /// <summary>
    /// The radio's feature-enable exchange (FXP). A frame is the operation, the protocol version
    /// (1, AES-256), the randomization and the payload length (big-endian words) and the payload;
    /// the answer is the next operation with one status byte (1 success, 2 refused or still
    /// preparing). A session is granted for the radio's own serial number; the feature code comes
    /// AES-256 encrypted under the SHA-256 of the hash input the radio holds (setting
    /// `featureHashInput`, a placeholder) with the first 16 bytes of the SHA-256 of the serial
    /// number as IV; a feature is unlocked or locked when its ID is the code transferred.
    /// </summary>
    public class FxpFeatures
    {
        private const int HeaderLength = 8;
        private const ushort SessionRequest = 0x3, CodeTransfer = 0x5, LockRequest = 0x7, UnlockRequest = 0x9;
        private const byte Done = 1, Refused = 2;

        private readonly object sync = new object();
        private readonly string serial;
        private readonly byte[] key;
        private readonly HashSet<string> enabled = new HashSet<string>();
        private bool inSession;
        private byte[] transferred;

        public FxpFeatures(StandInSettings settings)
        {
            serial = settings.Get("serial", "867TSA0001");
            using (SHA256 sha = SHA256.Create())
            {
                key = sha.ComputeHash(Encoding.UTF8.GetBytes(settings.Get("featureHashInput", "<features>placeholder</features>")));
            }
        }

        /// <summary>
        /// The feature IDs unlocked, as hex.
        /// </summary>
        public IList<string> Enabled
        {
            get { lock (sync) { return enabled.OrderBy(f => f).ToList(); } }
        }

        /// <summary>
        /// Whether a datagram is an FXP frame: a request operation, protocol version 1 and the
        /// payload length the datagram holds.
        /// </summary>
        public static bool IsFrame(byte[] datagram)
        {
            return datagram.Length >= HeaderLength && Word(datagram, 2) == 1 && Word(datagram, 6) == datagram.Length - HeaderLength
                && Word(datagram, 0) % 2 == 1 && Word(datagram, 0) <= UnlockRequest;
        }

        public byte[] Answer(byte[] request)
        {
            ushort operation = Word(request, 0);
            byte[] payload = request.Skip(HeaderLength).ToArray();
            byte status = Refused;
            lock (sync)
            {
                switch (operation)
                {
                    case SessionRequest:
                        string[] fields = Encoding.ASCII.GetString(payload).Split('\0');
                        inSession = fields[0] == serial;
                        transferred = null;
                        status = inSession ? Done : Refused;
                        break;
                    case CodeTransfer:
                        transferred = inSession ? Decrypt(payload) : null;
                        status = transferred != null ? Done : Refused;
                        break;
                    case LockRequest:
                    case UnlockRequest:
                        if (transferred != null && transferred.SequenceEqual(payload))
                        {
                            string feature = BitConverter.ToString(payload).Replace("-", string.Empty);
                            if (operation == UnlockRequest)
                            {
                                enabled.Add(feature);
                            }
                            else
                            {
                                enabled.Remove(feature);
                            }
                            status = Done;
                        }
                        break;
                }
            }
            byte[] reply = new byte[HeaderLength + 1];
            Array.Copy(request, reply, 6);
            reply[1] = (byte)(operation + 1);
            reply[7] = 1;
            reply[HeaderLength] = status;
            return reply;
        }

        private byte[] Decrypt(byte[] code)
        {
            using (Aes aes = Aes.Create())
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = key;
                aes.IV = sha.ComputeHash(Encoding.ASCII.GetBytes(serial)).Take(16).ToArray();
                try
                {
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    {
                        return decryptor.TransformFinalBlock(code, 0, code.Length);
                    }
                }
                catch (CryptographicException)
                {
                    return null;
                }
            }
        }

        private static ushort Word(byte[] bytes, int at)
        {
            return (ushort)((bytes[at] << 8) | bytes[at + 1]);
        }
    }
}
