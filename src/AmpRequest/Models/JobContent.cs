using System.Collections.Generic;

namespace Pritatro.Common.Communication.AmpRequest.Models
{
    /// <summary>
    /// The files of a job and how often the user may defer it.
    /// </summary>
    public class JobContent
    {
        public List<FileDescription> Files { get; set; }

        public int UserDefersAllowed { get; set; }
    }
}
