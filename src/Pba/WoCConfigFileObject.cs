namespace Pritatro.Common.Communication.Pba
{
    /// <summary>
    /// The PBA file set holding the WoC (welcome screen) configuration file.
    /// </summary>
    public static class WoCConfigFileObject
    {
        public const string FILESETNAME = "WoCConfigFile";
    }
}
