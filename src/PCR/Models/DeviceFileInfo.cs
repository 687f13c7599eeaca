namespace Pritatro.Common.Communication.PCR.Models
{
    /// <summary>
    /// A file a job offers: its name and the URL (relative to the unit's root) to get or post it.
    /// </summary>
    public class DeviceFileInfo
    {
        public string FileName { get; set; }

        public string Url { get; set; }
    }
}
