using Pritatro.Common.Communication.TetraUtility;

namespace FDISystem
{
    /// <summary>
    /// Chooses the packer for an FDI area's layout: 12-byte unit headers for FDI version 3 and 4
    /// areas, 8-byte unit headers for version 5.
    /// </summary>
    public static class CodeplugFDIFactory
    {
        public static ICodeplugFDIPack CreateCodeplugFDIPack(IFDI fdi)
        {
            if (fdi.Version == FDIVersion.FDIV3V4)
            {
                return new TwelveByteHeaderPacker(fdi);
            }
            return new EightByteHeaderPacker(fdi);
        }
    }
}
