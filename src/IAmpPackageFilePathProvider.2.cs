/*
 * A contract that returns a package file path for a given PBA object.
 */
using Pritatro.Common.Communication.Pba;

namespace Pritatro.Common.Communication
{
    public interface IAmpPackageFilePathProvider
    {
        string GetPackageFilePath(PbaObject pba);
    }
}
