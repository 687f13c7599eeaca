/*
 * Reads the unit's serial number and the service's clock from one XML reply.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Xml;

namespace Pritatro.Common.Communication.ProvisioningRequest
{
    /// <summary>
    /// GET cmss/serialnumber: &lt;Device&gt; with the SerialNumber and the service's Timestamp
    /// (RFC 1123, UTC).
    /// </summary>
    public class HttpProvGetSerialNumber : HttpProvMessageBase
    {
        public HttpProvGetSerialNumber()
            : base(HttpMethod.Get, "serialnumber")
        {
        }

        public string SerialNumber { get; private set; }

        public DateTime Timestamp { get; private set; }

        protected override void DecodeResponseContent(HttpResponseMessage response)
        {
            XmlElement root = LoadXml(response);
            SerialNumber = Text(root, "SerialNumber");
            // AssumeUniversal with AdjustToUniversal yields a UTC DateTime from the RFC 1123 text;
            // a missing Timestamp element or an empty body passes null, so ParseExact throws and
            // Timestamp keeps its default.
            Timestamp = DateTime.ParseExact(Text(root, "Timestamp"), "R", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }
    }
}
