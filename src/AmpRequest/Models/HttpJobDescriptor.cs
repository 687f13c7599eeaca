namespace Pritatro.Common.Communication.AmpRequest.Models
{
    /// <summary>
    /// A job for an AMP radio: what to do, under which id, with which files, and what to do when a
    /// step fails.
    /// </summary>
    public class HttpJobDescriptor
    {
        public JobType JobType { get; set; }

        public string JobUuid { get; set; }

        public JobContent JobContent { get; set; }

        public JobAction Action { get; set; }
    }
}
