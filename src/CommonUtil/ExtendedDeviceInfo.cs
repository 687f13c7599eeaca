using System.Runtime.Serialization;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// Device info as read in full from the radio; the family classes derive from it and add their
    /// own fields.
    /// </summary>
    [DataContract]
    public class ExtendedDeviceInfo : DeviceInfo
    {
    }
}
