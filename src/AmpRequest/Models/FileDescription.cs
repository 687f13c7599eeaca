namespace Pritatro.Common.Communication.AmpRequest.Models
{
    /// <summary>
    /// One file of a job, by name and kind.
    /// </summary>
    public class FileDescription
    {
        public string FileName { get; set; }

        public FileType FileType { get; set; }
    }
}
