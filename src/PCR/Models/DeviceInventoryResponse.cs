namespace Pritatro.Common.Communication.PCR.Models
{
    /// <summary>
    /// Body of the inventory response.
    /// </summary>
    public class DeviceInventoryResponse
    {
        public PCRDeviceInventory DeviceInventory { get; set; }
    }
}
