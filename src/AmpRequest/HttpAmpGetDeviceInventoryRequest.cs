/*
 * Fetches the radio's device inventory with a GET and turns the JSON reply into an
 * AmpDeviceInventory, which ReadExtendedDeviceInfo maps into the AP device info.
 */
using System.Net.Http;
using CommonCommunicationUtility;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.AmpRequest
{
    /// <summary>
    /// Gets the radio's device inventory (JSON).
    /// </summary>
    public class HttpAmpGetDeviceInventoryRequest : HttpAmpMessageBase
    {
        public const string InventoryUri = "/api/inventory";

        public HttpAmpGetDeviceInventoryRequest()
            : base(HttpMethod.Get, InventoryUri)
        {
        }

        public AmpDeviceInventory DeviceInventory { get; private set; }

        protected override void DecodeResponseContent(HttpResponseMessage response)
        {
            // HandleResponse calls this only on a success status; the body is read by blocking on
            // the task's result.
            DeviceInventory = JSONHelper.Deserialize<AmpDeviceInventory>(response.Content.ReadAsStringAsync().Result);
        }
    }
}
