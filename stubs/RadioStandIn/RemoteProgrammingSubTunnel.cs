// Part of the radio stand-in (a plain stand-in for the radio device, which cannot be had here).
using System;
using System.IO;

namespace RadioStandIn
{
    /// <summary>
    /// The RP link after the login in RP mode: RNL packets (opcode byte, big-endian four-byte
    /// payload length, payload) in both directions. A data message (0x00) is answered by the radio
    /// with a data message reply (0x01), followed by the broadcasts the answer left; broadcasts
    /// (0x10) go to <see cref="XcmpRadio.Broadcast"/>, whose answers go back as broadcasts.
    /// </summary>
    internal sealed class RemoteProgrammingSubTunnel
    {
        private const byte DataMessage = 0x00;
        private const byte DataMessageReply = 0x01;
        private const byte BroadcastMessage = 0x10;

        private readonly Stream stream;
        private readonly XcmpRadio radio;

        public RemoteProgrammingSubTunnel(Stream stream, XcmpRadio radio)
        {
            this.stream = stream;
            this.radio = radio;
        }

        public void Serve()
        {
            while (true)
            {
                byte[] header = RemoteProgrammingPeer.ReadExactly(stream, 5);
                if (header == null)
                {
                    return;
                }
                int length = (header[1] << 24) | (header[2] << 16) | (header[3] << 8) | header[4];
                byte[] payload = RemoteProgrammingPeer.ReadExactly(stream, length);
                if (payload == null)
                {
                    return;
                }

                if (header[0] == DataMessage)
                {
                    Send(DataMessageReply, radio.AnswerOverRp(payload));
                    foreach (byte[] broadcast in radio.TakeBroadcasts())
                    {
                        Send(BroadcastMessage, broadcast);
                    }
                }
                else if (header[0] == BroadcastMessage)
                {
                    foreach (byte[] answer in radio.Broadcast(payload))
                    {
                        Send(BroadcastMessage, answer);
                    }
                }
            }
        }

        private void Send(byte opcode, byte[] payload)
        {
            byte[] packet = new byte[5 + payload.Length];
            packet[0] = opcode;
            packet[1] = (byte)(payload.Length >> 24);
            packet[2] = (byte)(payload.Length >> 16);
            packet[3] = (byte)(payload.Length >> 8);
            packet[4] = (byte)payload.Length;
            Buffer.BlockCopy(payload, 0, packet, 5, payload.Length);
            lock (stream)
            {
                stream.Write(packet, 0, packet.Length);
                stream.Flush();
            }
        }
    }
}
