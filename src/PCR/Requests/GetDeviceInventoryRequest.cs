/*
 * Asks the unit for its inventory and, once the response arrives, parses its JSON body into
 * ResponseData.
 */
using System.Net.Http;
using CommonCommunicationUtility;
using Pritatro.Common.Communication.PCR.Models;

namespace Pritatro.Common.Communication.PCR.Requests
{
    /// <summary>
    /// GET api/v1/inventory: the unit's inventory.
    /// </summary>
    public class GetDeviceInventoryRequest : HttpPcrMessageBase
    {
        public GetDeviceInventoryRequest()
            : base(HttpMethod.Get, "api/v1/inventory")
        {
        }

        public DeviceInventoryResponse ResponseData { get; private set; }

        protected override void DecodeResponseContent(HttpResponseMessage response)
        {
            // Blocks on .Result until the whole body has been read, then parses it; ResponseData
            // stays null until this runs.
            ResponseData = JSONHelper.Deserialize<DeviceInventoryResponse>(response.Content.ReadAsStringAsync().Result);
        }
    }
}
