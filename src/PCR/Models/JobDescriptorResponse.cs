using System.Collections.Generic;

namespace Pritatro.Common.Communication.PCR.Models
{
    /// <summary>
    /// Body of the response to a posted job descriptor: the files of the job.
    /// </summary>
    public class JobDescriptorResponse
    {
        public List<DeviceFileInfo> Files { get; set; }
    }
}
