/*
 * Resolves the package file path for a PBA object. One provider returns its FWpath unchanged, and
 * the other searches the update data's memory images for the single DSP image and returns that
 * image's path.
 */
using Pritatro.Common.Communication.Pba;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Pritatro.Common.Communication
{
    public interface IAmpPackageFilePathProvider
    {
        string GetPackageFilePath(PbaObject pbaObject);
    }

    [ExcludeFromCodeCoverage]
    public class AmpCpsPackageFilePathProvider : IAmpPackageFilePathProvider
    {
        public string GetPackageFilePath(PbaObject pba)
        {
            return pba.FWpath;
        }
    }

    [ExcludeFromCodeCoverage]
    public class AmpFileFlashPackageFilePathProvider : IAmpPackageFilePathProvider
    {
        public string GetPackageFilePath(PbaObject pba)
        {
            // An empty image list yields null rather than an error, but a non-empty list without a
            // DSP image throws MissingRadioImage.
            if (pba.UpdateData.MemoryImages.Count == 0)
            {
                return null;
            }
            // SingleOrDefault throws InvalidOperationException if more than one image has the DSP
            // file type.
            RadioImage radioImage = pba.UpdateData.MemoryImages.SingleOrDefault(
                p => p.FileType == RadioImage.UpdateFileType.DSP);
            if (radioImage == null)
            {
                throw new Common.CustomException.CommonException(
                    Common.CustomException.CommonErrorCode.MissingRadioImage);
            }
            return radioImage.FilePath;
        }
    }
}
