using System;
using System.Collections.Generic;

namespace Pritatro.Common.Communication.Pba
{
    /// <summary>
    /// The images of a device update, read from or written to the radio.
    /// </summary>
    [Serializable]
    public class UpdateDeviceData
    {
        public List<RadioImage> MemoryImages { get; set; } = new List<RadioImage>();
    }
}
