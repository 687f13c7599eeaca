// Part of the radio stand-in (a plain stand-in for the radio device, which cannot be had here).
using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace RadioStandIn
{
    /// <summary>
    /// A service of the radio on TLS: listens on the stand-in's address and the given port, presenting
    /// <see cref="StandInCertificate"/> (put into the user's trust store), and serves each connection on
    /// a thread of its own.
    /// </summary>
    public abstract class TlsService : IDisposable
    {
        protected readonly StandInSettings settings;
        protected readonly X509Certificate2 certificate;
        private readonly TcpListener listener;
        private readonly Thread acceptThread;
        private readonly string name;

        protected TlsService(StandInSettings settings, int port, string name)
        {
            this.settings = settings;
            this.name = name;
            certificate = StandInCertificate.For(settings.Address);
            StandInCertificate.Trust(certificate);
            listener = new TcpListener(IPAddress.Parse(settings.Address), port);
            listener.Start();
            acceptThread = new Thread(Accept) { IsBackground = true, Name = name };
            acceptThread.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Dispose()
        {
            listener.Stop();
            acceptThread.Join(2000);
        }

        /// <summary>
        /// Serves one connection; the connection is the service's to close.
        /// </summary>
        protected abstract void Serve(TcpClient client);

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true, Name = name + " connection" }.Start();
                }
            }
            catch (SocketException)
            {
                // Stopped.
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
