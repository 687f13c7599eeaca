namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The request passed to ITorlalioDevice.DeviceControl.
    /// </summary>
    public struct DeviceControlInputParams
    {
        public DeviceControlOperationType type;
    }
}
