using System;
using System.Globalization;
using System.Net.Http;
using System.Xml;
using CommonCommunicationError;
using Pritatro.Common.Communication.PCR;

namespace Pritatro.Common.Communication.ProvisioningRequest
{
    /// <summary>
    /// A request to the provisioning service (CMSS) of a PCR unit, under cmss/ on the unit. Bodies
    /// are small XML documents; a refusal carries &lt;Error code="..."/&gt;, which becomes an
    /// error with that code (for example 1551 security mode not supported, 1553 too many
    /// connections, 1565 invalid authentication).
    /// </summary>
    public abstract class HttpProvMessageBase : HttpPcrMessageBase
    {
        protected HttpProvMessageBase(HttpMethod method, string relativeUrl)
            : base(method, "cmss/" + relativeUrl)
        {
        }

        /// <summary>
        /// The body part of the signed authentication input; the signature covers the signed
        /// header and the service time, not the body.
        /// </summary>
        public virtual string AuthenticationBody
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// The headers the authentication signature covers.
        /// </summary>
        public virtual string AuthenticationHeaders
        {
            get { return "x-timestamp"; }
        }

        protected override Exception CreateError(HttpResponseMessage response)
        {
            try
            {
                XmlElement error = LoadXml(response);
                int code;
                if (error != null && error.Name == "Error"
                    && int.TryParse(error.GetAttribute("code"), NumberStyles.Integer, CultureInfo.InvariantCulture, out code))
                {
                    return new CommonCommunicationException(code, "CMSS_" + code.ToString(CultureInfo.InvariantCulture));
                }
            }
            catch (XmlException)
            {
            }

            return base.CreateError(response);
        }

        /// <summary>
        /// The root element of the response body, or null for an empty body.
        /// </summary>
        protected static XmlElement LoadXml(HttpResponseMessage response)
        {
            string text = response.Content == null ? null : response.Content.ReadAsStringAsync().Result;
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            XmlDocument document = new XmlDocument { XmlResolver = null };
            document.LoadXml(text);
            return document.DocumentElement;
        }

        protected static string Text(XmlElement element, string name)
        {
            XmlNode node = element == null ? null : element.SelectSingleNode(name);
            return node == null ? null : node.InnerText;
        }
    }
}
