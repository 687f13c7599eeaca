// Part of the radio stand-in (a plain stand-in for the radio device, which cannot be had here).
using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Threading;

namespace RadioStandIn
{
    /// <summary>
    /// The HTTPS side of a PCR unit's provisioning service (CMSS): TLS on the stand-in's address,
    /// port `provPort` (35000 on a unit), presenting <see cref="StandInCertificate"/>. Each
    /// connection is carried on to the unit's HTTP side (<see cref="HttpService"/>), which answers
    /// the requests under cmss/ from what it holds.
    /// </summary>
    public class CmssTlsService : TlsService
    {
        public CmssTlsService(StandInSettings settings)
            : base(settings, settings.GetInt("provPort", 35000), "stand-in CMSS")
        {
        }

        /// <summary>
        /// Carries the decrypted bytes to the HTTP side and its answers back until either end closes.
        /// </summary>
        protected override void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (var tls = new SslStream(client.GetStream()))
                using (var http = new TcpClient(settings.Address, settings.GetInt("httpPort", 0)))
                {
                    tls.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
                    NetworkStream plain = http.GetStream();
                    var answers = new Thread(() => Copy(plain, tls)) { IsBackground = true, Name = "stand-in CMSS answers" };
                    answers.Start();
                    Copy(tls, plain);
                    http.Client.Shutdown(SocketShutdown.Send);
                    answers.Join(10000);
                }
            }
            catch (Exception)
            {
                // The PC went away, or did not speak TLS: the connection ends.
            }
        }

        private static void Copy(System.IO.Stream from, System.IO.Stream to)
        {
            try
            {
                var buffer = new byte[16384];
                int read;
                while ((read = from.Read(buffer, 0, buffer.Length)) > 0)
                {
                    to.Write(buffer, 0, read);
                    to.Flush();
                }
            }
            catch (Exception)
            {
                // One end closed.
            }
        }
    }
}
