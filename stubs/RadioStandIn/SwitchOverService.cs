// Part of the radio stand-in (a plain stand-in for the radio device, which cannot be had here).
using System;
using System.Collections.Generic;

namespace RadioStandIn
{
    /// <summary>
    /// The radio's switch-over side, reached through the MNIS gateway on the radio's switch-over port
    /// (setting `switchOverPort`, 4003). It holds the sessions whose configuration is pending (setting
    /// `pendingSessions`, ids separated by commas). A component session command (opcode 0x010F: action
    /// word, session id, optional delay) for a pending session switches the radio over to it; one for
    /// any other session is refused. When the action word asks for confirmation (0x1000) the radio
    /// answers with the component session reply (0x810F): result 0 and the actions done, or result
    /// 0x09 (session mismatch) and none; then the session id.
    /// </summary>
    public class SwitchOverService
    {
        private const ushort ComponentSession = 0x010F;
        private const ushort ConfirmationRequested = 0x1000;
        private const byte Success = 0x00;
        private const byte SessionMismatch = 0x09;

        private readonly HashSet<ushort> pending = new HashSet<ushort>();
        private readonly List<ushort> switchedOver = new List<ushort>();

        public SwitchOverService(StandInSettings settings)
        {
            Port = settings.GetInt("switchOverPort", 4003);
            foreach (string session in settings.Get("pendingSessions", string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                pending.Add(ushort.Parse(session.Trim()));
            }
        }

        public int Port { get; private set; }

        /// <summary>
        /// The sessions the radio has switched over to, in order.
        /// </summary>
        public List<ushort> SwitchedOver
        {
            get { lock (pending) { return new List<ushort>(switchedOver); } }
        }

        /// <summary>
        /// Answers a message to the switch-over port; null when the radio sends nothing back.
        /// </summary>
        public byte[] Answer(byte[] request)
        {
            if (request.Length < 6 || (request[0] << 8 | request[1]) != ComponentSession)
            {
                return null;
            }
            ushort action = (ushort)(request[2] << 8 | request[3]);
            ushort session = (ushort)(request[4] << 8 | request[5]);
            bool held;
            lock (pending)
            {
                held = pending.Remove(session);
                if (held)
                {
                    switchedOver.Add(session);
                }
            }
            if ((action & ConfirmationRequested) == 0)
            {
                return null;
            }
            ushort done = held ? action : (ushort)0;
            return new byte[]
            {
                0x81, 0x0F, held ? Success : SessionMismatch,
                (byte)(done >> 8), (byte)done, (byte)(session >> 8), (byte)session
            };
        }
    }
}
