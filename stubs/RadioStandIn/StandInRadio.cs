// Part of the radio stand-in (a plain stand-in for the radio device, which cannot be had here).
using System;
using System.Collections.Generic;

namespace RadioStandIn
{
    /// <summary>
    /// One radio: starts the services it answers on and stops them again. What is written to it is kept
    /// by the services, so a read after a write returns it.
    /// </summary>
    public class StandInRadio : IDisposable
    {
        private readonly List<IDisposable> services = new List<IDisposable>();

        public StandInRadio(StandInSettings settings)
        {
            Settings = settings;
        }

        public StandInSettings Settings { get; private set; }

        /// <summary>
        /// The radio's XCMP side (identity, ISH items, files, packs), answering over XNL once started.
        /// </summary>
        public XcmpRadio Xcmp { get; private set; }

        /// <summary>
        /// The radio's reliable-UDP side, once started.
        /// </summary>
        public RudpService Rudp { get; private set; }

        /// <summary>
        /// The MNIS gateway to the radio over the air, once started.
        /// </summary>
        public MnisGateway Mnis { get; private set; }

        /// <summary>
        /// The radio's switch-over side behind the MNIS gateway, once started.
        /// </summary>
        public SwitchOverService SwitchOver { get; private set; }

        /// <summary>
        /// The PBB unit's HTTPS side, once started when the settings name its port (`pbbPort`).
        /// </summary>
        public PbbService Pbb { get; private set; }

        /// <summary>
        /// The Tetra radio on a serial line, once started (setting tetra=on or a tetraPort).
        /// </summary>
        public TetraSerialService TetraSerial { get; private set; }

        /// <summary>
        /// The HTTP side of an AMP radio, once started.
        /// </summary>
        public AmpHttpService Amp { get; private set; }

        /// <summary>
        /// The HTTP side of a PCR unit (job-based programming and provisioning), when `httpPort` is set;
        /// its provisioning service also on HTTPS when `provPort` is set.
        /// </summary>
        public HttpService Http { get; private set; }

        /// <summary>
        /// The radio's feature-enable side, answering on the FxP port when `fxpPort` is set.
        /// </summary>
        public FxpFeatures Fxp { get; private set; }

        /// <summary>
        /// The link-establishment peer of the radio as a remote repeater, when `rpPeerPort` is set.
        /// </summary>
        public RemoteProgrammingPeer RemoteProgramming { get; private set; }

        public void Start()
        {
            Xcmp = new XcmpRadio(Settings);
            var xnl = new XnlRadioPeer(Settings);
            xnl.DataMessageHandler = Xcmp.Answer;
            xnl.Start();
            services.Add(xnl);
            Rudp = new RudpService(Settings);
            services.Add(Rudp);
            Mnis = new MnisGateway(Settings);
            SwitchOver = new SwitchOverService(Settings);
            Mnis.Serve(SwitchOver.Port, SwitchOver.Answer);
            services.Add(Mnis);
            if (Settings.Get("pbbPort", null) != null)
            {
                Pbb = new PbbService(Settings);
                services.Add(Pbb);
            }
            Amp = new AmpHttpService(Settings);
            services.Add(Amp);
            if (Settings.Get("announce", "udp") == "dns-sd")
            {
                services.Add(new DnsSdResponder(Settings));
            }
            else
            {
                services.Add(new UdpAnnouncement(Settings));
            }
            if (Settings.Get("xcmpPort", null) != null)
            {
                services.Add(new XcmpTcpService(Settings, Xcmp.Answer));
            }
            if (Settings.Get("fxpPort", null) != null)
            {
                Fxp = new FxpFeatures(Settings);
                services.Add(new XcmpUdpService(Settings, Xcmp.Answer, Fxp));
            }
            if (Settings.Get("httpPort", null) != null)
            {
                Http = new HttpService(Settings);
                services.Add(Http);
                if (Settings.Get("provPort", null) != null)
                {
                    services.Add(new CmssTlsService(Settings));
                }
            }
            if (Settings.Get("rpPeerPort", null) != null)
            {
                RemoteProgramming = new RemoteProgrammingPeer(Settings, Xcmp);
                services.Add(RemoteProgramming);
            }
            if (Settings.Get("tetra", "off") == "on" || Settings.Get("tetraPort", null) != null)
            {
                TetraSerial = new TetraSerialService(Settings);
                services.Add(TetraSerial);
            }
        }

        public void Dispose()
        {
            for (int i = services.Count - 1; i >= 0; i--)
            {
                services[i].Dispose();
            }
            services.Clear();
        }
    }
}
