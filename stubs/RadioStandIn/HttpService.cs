// Part of the radio stand-in (a plain stand-in for the radio device, which cannot be had here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace RadioStandIn
{
    /// <summary>
    /// The HTTP side of a PCR unit on `address`:`httpPort` (0 = any free port, written back).
    /// Job-based programming under api/v1: the inventory (JSON, from the unit's identity), posted
    /// job descriptors, and each job's files (configPackage.zip, firmwarePackage.zip), which it
    /// keeps; after a job is posted its config package is ready `packageDelay` ms later, and a
    /// request before that is answered 503 with Retry-After. Provisioning (CMSS) under cmss/:
    /// serial number with the service time, security mode, configuration file set hardware ID,
    /// versions, the key alias, secure mode on and off, the key, and configuration uploads, which
    /// it keeps. In secure mode the key, version, configuration and secure-off requests must carry
    /// the HMAC-SHA256 signature (of the x-timestamp header) under the unit's key; otherwise they
    /// are refused with error 1565.
    /// </summary>
    public class HttpService : IDisposable
    {
        private const string JobFilesUrl = "api/v1/jobs/{0}/files/";

        private readonly object sync = new object();
        private readonly StandInSettings settings;
        private readonly HttpListener listener;
        private readonly Dictionary<string, byte[]> jobFiles = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, byte[]> configFiles = new Dictionary<string, byte[]>(StringComparer.Ordinal);
        private readonly List<string> jobDescriptors = new List<string>();
        private DateTime packageReady = DateTime.MinValue;

        public HttpService(StandInSettings settings)
        {
            this.settings = settings;
            int port = settings.GetInt("httpPort", 0);
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Parse(settings.Address), 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                settings.Set("httpPort", port);
            }

            jobFiles["configPackage.zip"] = Encoding.UTF8.GetBytes(settings.Get("configPackage", "config of " + settings.Get("serial", "867TSA0001")));
            Secure = settings.Get("cmssSecurity", "UNSECURE") == "SECURE";
            KeyId = settings.Get("cmssKeyId", "KEY-1");
            Key = settings.Get("cmssKey", "placeholder-key");

            listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://{0}:{1}/", settings.Address, port));
            listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "HTTP unit" }.Start();
        }

        public bool Secure { get; private set; }

        public string KeyId { get; private set; }

        public string Key { get; private set; }

        public IList<string> JobDescriptors
        {
            get { lock (sync) { return jobDescriptors.ToList(); } }
        }

        public IDictionary<string, byte[]> JobFiles
        {
            get { lock (sync) { return new Dictionary<string, byte[]>(jobFiles); } }
        }

        public IDictionary<string, byte[]> ConfigFiles
        {
            get { lock (sync) { return new Dictionary<string, byte[]>(configFiles); } }
        }

        private void Listen()
        {
            try
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = listener.GetContext();
                    try
                    {
                        lock (sync)
                        {
                            Handle(context.Request, context.Response);
                        }
                    }
                    catch (Exception ex)
                    {
                        Respond(context.Response, 500, "text/plain", Encoding.UTF8.GetBytes(ex.Message));
                    }
                }
            }
            catch (HttpListenerException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath.TrimStart('/');
            byte[] body = ReadBody(request);
            string method = request.HttpMethod;

            if (path.StartsWith("cmss/", StringComparison.Ordinal))
            {
                Provisioning(method, path.Substring(5), request, body, response);
            }
            else if (method == "GET" && path == "api/v1/inventory")
            {
                Respond(response, 200, "application/json", Encoding.UTF8.GetBytes(Inventory()));
            }
            else if (method == "POST" && path == "api/v1/jobs")
            {
                jobDescriptors.Add(Encoding.UTF8.GetString(body));
                packageReady = DateTime.UtcNow.AddMilliseconds(settings.GetInt("packageDelay", 0));
                string files = string.Format(JobFilesUrl, jobDescriptors.Count);
                Respond(response, 200, "application/json", Encoding.UTF8.GetBytes(
                    "{\"files\":[{\"fileName\":\"configPackage.zip\",\"url\":\"" + files + "configPackage.zip\"},"
                    + "{\"fileName\":\"firmwarePackage.zip\",\"url\":\"" + files + "firmwarePackage.zip\"}]}"));
            }
            else if (Regex.IsMatch(path, @"^api/v1/jobs/\d+/files/[^/]+$"))
            {
                JobFile(method, Path.GetFileName(path), body, response);
            }
            else
            {
                Respond(response, 404, "text/plain", new byte[0]);
            }
        }

        private void JobFile(string method, string name, byte[] body, HttpListenerResponse response)
        {
            byte[] content;
            if (method == "POST")
            {
                jobFiles[name] = body;
                Respond(response, 200, "text/plain", new byte[0]);
            }
            else if (DateTime.UtcNow < packageReady)
            {
                response.Headers["Retry-After"] = "1";
                Respond(response, 503, "text/plain", new byte[0]);
            }
            else if (jobFiles.TryGetValue(name, out content))
            {
                Respond(response, 200, "application/zip", content);
            }
            else
            {
                Respond(response, 404, "text/plain", new byte[0]);
            }
        }

        private string Inventory()
        {
            var fields = new[]
            {
                Field("model", settings.Get("model", "H98QDH9PW7AN")),
                Field("fanapa", settings.Get("fanapa", "FAN0000001")),
                Field("apFwVersion", settings.Get("softwareVersion", "R01.02.03")),
                Field("bpFwVersion", settings.Get("bpFirmwareVersion", "R01.00.00")),
                Field("codeplugVersion", settings.Get("securityVersion", "170000")),
                Field("productFamily", settings.Get("productFamily", "PCR500")),
                Field("lsn", settings.Get("serial", "867TSA0001")),
                Field("psn", settings.Get("physicalSerial", "PSN0000001")),
                Field("region", settings.Get("region", "1")),
                Field("imei", settings.Get("imei", "356938035643809"))
            };
            return "{\"deviceInventory\":{" + string.Join(",", fields) + "}}";
        }

        private static string Field(string name, string value)
        {
            return "\"" + name + "\":\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        #region Provisioning

        private void Provisioning(string method, string path, HttpListenerRequest request, byte[] body, HttpListenerResponse response)
        {
            bool signed = path == "version" || path == "authkey" || path == "config" || path == "securitymode/off";
            if (Secure && signed && !IsSigned(request))
            {
                Error(response, 401, 1565);
                return;
            }

            switch (method + " " + path)
            {
                case "GET serialnumber":
                    Xml(response, "<Device><SerialNumber>" + settings.Get("serial", "867TSA0001") + "</SerialNumber><Timestamp>"
                        + DateTime.UtcNow.ToString("R") + "</Timestamp></Device>");
                    break;
                case "GET securitymode":
                    if (settings.Get("cmssSecurity", "UNSECURE") == "NOTSUPPORTED")
                    {
                        Error(response, 400, 1551);
                        return;
                    }
                    Xml(response, "<SecurityMode>" + (Secure ? "SECURE" : "UNSECURE") + "</SecurityMode>");
                    break;
                case "GET cfs":
                    Xml(response, "<HardwareId>" + settings.Get("cfsHardwareId", "CFS-0001") + "</HardwareId>");
                    break;
                case "GET aliasid":
                    Xml(response, "<AliasId>" + KeyId + "</AliasId>");
                    break;
                case "GET version":
                    Xml(response, "<Version><TcVersion>" + settings.Get("tcVersion", "R02.10.00") + "</TcVersion><configSchemaVersion>1</configSchemaVersion>"
                        + "<SACSchemaVersion>1</SACSchemaVersion><TGSchemaVersion>1</TGSchemaVersion></Version>");
                    break;
                case "POST securitymode/on":
                    Secure = true;
                    Xml(response, null);
                    break;
                case "POST securitymode/off":
                    Secure = false;
                    Xml(response, null);
                    break;
                case "POST authkey":
                    var document = new XmlDocument { XmlResolver = null };
                    document.LoadXml(Encoding.UTF8.GetString(body));
                    KeyId = document.DocumentElement.GetAttribute("id");
                    Key = Encoding.UTF8.GetString(Convert.FromBase64String(document.DocumentElement.InnerText));
                    Xml(response, null);
                    break;
                case "POST config":
                    foreach (KeyValuePair<string, byte[]> file in Multipart(request.ContentType, body))
                    {
                        configFiles[file.Key] = file.Value;
                    }
                    Xml(response, null);
                    break;
                default:
                    Error(response, 404, 1552);
                    break;
            }
        }

        /// <summary>
        /// The signature the unit expects: Base64 of the lower-case hex HMAC-SHA256, under its key,
        /// of an empty body, the signed header's name and the x-timestamp value, each ended by a
        /// line feed.
        /// </summary>
        private bool IsSigned(HttpListenerRequest request)
        {
            string authorization = request.Headers["Authorization"];
            string timestamp = request.Headers["x-timestamp"];
            if (authorization == null || timestamp == null || !authorization.StartsWith("Hmac ", StringComparison.Ordinal))
            {
                return false;
            }

            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(Key)))
            {
                byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes("\nx-timestamp\n" + timestamp + "\n"));
                string hex = string.Concat(hash.Select(b => b.ToString("x2")));
                return authorization.Substring(5) == Convert.ToBase64String(Encoding.UTF8.GetBytes(hex));
            }
        }

        /// <summary>
        /// The files of a multipart form, by the file name of each part.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, byte[]>> Multipart(string contentType, byte[] body)
        {
            string boundary = "--" + Regex.Match(contentType ?? string.Empty, "boundary=\"?([^\";]+)\"?").Groups[1].Value;
            string text = Encoding.GetEncoding(28591).GetString(body);
            foreach (string part in text.Split(new[] { boundary }, StringSplitOptions.None))
            {
                int headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                Match name = Regex.Match(part, "filename=\"?([^\";\r\n]+)\"?");
                if (headerEnd < 0 || !name.Success)
                {
                    continue;
                }
                string content = part.Substring(headerEnd + 4);
                if (content.EndsWith("\r\n", StringComparison.Ordinal))
                {
                    content = content.Substring(0, content.Length - 2);
                }
                yield return new KeyValuePair<string, byte[]>(name.Groups[1].Value, Encoding.GetEncoding(28591).GetBytes(content));
            }
        }

        private static void Xml(HttpListenerResponse response, string xml)
        {
            Respond(response, 200, "application/xml", Encoding.UTF8.GetBytes(xml ?? string.Empty));
        }

        private static void Error(HttpListenerResponse response, int status, int code)
        {
            Respond(response, status, "application/xml", Encoding.UTF8.GetBytes("<Error code=\"" + code + "\"/>"));
        }

        #endregion

        private static byte[] ReadBody(HttpListenerRequest request)
        {
            using (var body = new MemoryStream())
            {
                request.InputStream.CopyTo(body);
                return body.ToArray();
            }
        }

        private static void Respond(HttpListenerResponse response, int status, string contentType, byte[] content)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = content.Length;
            response.OutputStream.Write(content, 0, content.Length);
            response.Close();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
