namespace Pritatro.Common.Communication.Pba
{
    /// <summary>
    /// The PBA file set holding the licence files of a PCR unit.
    /// </summary>
    public static class LicenseFileObject
    {
        public const string FILESETNAME = "PCRLicenceFileSet";
    }
}
