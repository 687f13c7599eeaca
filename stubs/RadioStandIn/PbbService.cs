// Part of the radio stand-in (a plain stand-in for the radio device, which cannot be had here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Authentication;
using System.Text;
using System.Threading;

namespace RadioStandIn
{
    /// <summary>
    /// A PBB unit's remote-management interface: HTTPS on the stand-in's address, port `pbbPort`
    /// (8443 on a unit), under /pbbrm/v2/, with JSON bodies, presenting <see cref="StandInCertificate"/>.
    /// POST session {"password"} opens a session when the password is the unit's (setting `password`,
    /// placeholder "placeholder") and answers the device info with a session cookie; GET deviceinfo
    /// answers it in a session; POST session/terminate {"code","reason"} ends the session, and the unit
    /// reports that code as its result code from then on. Without a session, or with another
    /// password, the answer is 401. The device info is the unit's settings: serial, imei,
    /// manufacturer, productIdentifier, model, softwareVersion, inactivityTimer, staged, mcifProfile,
    /// mcifVersion.
    /// </summary>
    public class PbbService : TlsService
    {
        private const string Root = "/pbbrm/v2/";
        private const string Cookie = "pbbrm-session";

        private readonly HashSet<string> sessions = new HashSet<string>();
        private int resultCode;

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

        [DataContract]
        private class DeviceInfo
        {
            [DataMember] public string SerialNumber { get; set; }
            [DataMember] public string IMEI { get; set; }
            [DataMember] public string ManufacturerName { get; set; }
            [DataMember] public string ProductIdentifier { get; set; }
            [DataMember] public string ModelNumber { get; set; }
            [DataMember] public string FirmwareVersion { get; set; }
            [DataMember] public int InactivityTimer { get; set; }
            [DataMember] public bool Staged { get; set; }
            [DataMember] public int ResultCode { get; set; }
            [DataMember] public string MCIFProfileName { get; set; }
            [DataMember] public string MCIFVersion { get; set; }
        }

        public PbbService(StandInSettings settings)
            : base(settings, settings.GetInt("pbbPort", 8443), "stand-in PBB")
        {
        }

        /// <summary>
        /// The result code of the last session terminated; 0 before any.
        /// </summary>
        public int ResultCode
        {
            get { lock (sessions) { return resultCode; } }
        }

        /// <summary>
        /// One request on each connection, which the answer closes.
        /// </summary>
        protected override void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (var tls = new SslStream(client.GetStream()))
                {
                    client.ReceiveTimeout = 10000;
                    tls.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
                    string method, path, session, body;
                    ReadRequest(tls, out method, out path, out session, out body);
                    string setCookie = null;
                    string answer;
                    int status = Answer(method, path, session, body, ref setCookie, out answer);
                    var head = new StringBuilder();
                    head.AppendFormat("HTTP/1.1 {0} {1}\r\n", status, status == 200 ? "OK" : status == 401 ? "Unauthorized" : "Not Found");
                    byte[] content = Encoding.UTF8.GetBytes(answer);
                    head.AppendFormat("Content-Type: application/json\r\nContent-Length: {0}\r\nConnection: close\r\n", content.Length);
                    if (setCookie != null)
                    {
                        head.AppendFormat("Set-Cookie: {0}={1}; Path={2}\r\n", Cookie, setCookie, Root);
                    }
                    head.Append("\r\n");
                    byte[] bytes = Encoding.ASCII.GetBytes(head.ToString());
                    tls.Write(bytes, 0, bytes.Length);
                    tls.Write(content, 0, content.Length);
                    tls.Flush();
                }
            }
            catch (Exception)
            {
                // The PC went away, or sent what a unit does not read: the connection ends.
            }
        }

        private int Answer(string method, string path, string session, string body, ref string setCookie, out string answer)
        {
            answer = "{}";
            lock (sessions)
            {
                bool inSession = session != null && sessions.Contains(session);
                switch (method + " " + path)
                {
                    case "POST " + Root + "session":
                        if (Read<PasswordRequest>(body).Password != settings.Get("password", "placeholder"))
                        {
                            return 401;
                        }
                        setCookie = Guid.NewGuid().ToString("N");
                        sessions.Add(setCookie);
                        answer = Write(Info());
                        return 200;
                    case "GET " + Root + "deviceinfo":
                        if (!inSession)
                        {
                            return 401;
                        }
                        answer = Write(Info());
                        return 200;
                    case "POST " + Root + "session/terminate":
                        if (!inSession)
                        {
                            return 401;
                        }
                        resultCode = Read<TerminateRequest>(body).Code;
                        sessions.Remove(session);
                        return 200;
                    default:
                        return 404;
                }
            }
        }

        private DeviceInfo Info()
        {
            return new DeviceInfo
            {
                SerialNumber = settings.Get("serial", "867TSA0001"),
                IMEI = settings.Get("imei", "356938035643809"),
                ManufacturerName = settings.Get("manufacturer", "Pritatro"),
                ProductIdentifier = settings.Get("productIdentifier", "PBB-LTE"),
                ModelNumber = settings.Get("model", "H98QDH9PW7AN"),
                FirmwareVersion = settings.Get("softwareVersion", "R01.02.03"),
                InactivityTimer = settings.GetInt("inactivityTimer", 60),
                Staged = bool.Parse(settings.Get("staged", "false")),
                ResultCode = resultCode,
                MCIFProfileName = settings.Get("mcifProfile", "Default"),
                MCIFVersion = settings.Get("mcifVersion", "1.0")
            };
        }

        /// <summary>
        /// Reads the request line, the headers (the session cookie and the body's length) and the body.
        /// </summary>
        private static void ReadRequest(Stream stream, out string method, out string path, out string session, out string body)
        {
            var head = new List<byte>();
            while (head.Count < 4 || head[head.Count - 4] != '\r' || head[head.Count - 3] != '\n' || head[head.Count - 2] != '\r' || head[head.Count - 1] != '\n')
            {
                int next = stream.ReadByte();
                if (next < 0)
                {
                    throw new IOException("The request ended early.");
                }
                head.Add((byte)next);
            }
            string[] lines = Encoding.ASCII.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            string[] requestLine = lines[0].Split(' ');
            method = requestLine[0];
            path = requestLine[1];
            session = null;
            int length = 0;
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                string name = lines[i].Substring(0, colon).Trim();
                string value = lines[i].Substring(colon + 1).Trim();
                if (name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                {
                    length = int.Parse(value);
                }
                else if (name.Equals("Cookie", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (string cookie in value.Split(';'))
                    {
                        string[] pair = cookie.Trim().Split(new[] { '=' }, 2);
                        if (pair.Length == 2 && pair[0] == Cookie)
                        {
                            session = pair[1];
                        }
                    }
                }
            }
            var content = new byte[length];
            for (int read = 0; read < length;)
            {
                int count = stream.Read(content, read, length - read);
                if (count == 0)
                {
                    throw new IOException("The request ended early.");
                }
                read += count;
            }
            body = Encoding.UTF8.GetString(content);
        }

        private static T Read<T>(string json)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }

        private static string Write(object value)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(value.GetType()).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
