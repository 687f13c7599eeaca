namespace Pritatro.Common.Communication.AmpRequest.Models
{
    /// <summary>
    /// Kind of a job file: a firmware load package or a configuration package.
    /// </summary>
    public enum FileType
    {
        LoadPkg,
        Config,
    }
}
