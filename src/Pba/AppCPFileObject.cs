namespace Pritatro.Common.Communication.Pba
{
    /// <summary>
    /// The PBA file set holding the application codeplug file.
    /// </summary>
    public static class AppCPFileObject
    {
        public const string FILESETNAME = "AppCPFile";
    }
}
