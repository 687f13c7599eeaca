namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The reply filled in by ITorlalioDevice.DeviceControl, passed by ref.
    /// </summary>
    public struct DeviceControlOutputParams
    {
        public DeviceControlResult result;
    }
}
