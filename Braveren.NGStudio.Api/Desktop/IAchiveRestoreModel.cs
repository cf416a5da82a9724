using System.Linq;
using Braveren.AppFramework;

namespace Braveren.NGStudio.Api.Desktop
{
    /// <summary>
    /// Packs a project and its media into a bundle file and unpacks one again.
    /// </summary>
    public interface IAchiveRestoreModel : IPublicInterface
    {
        /// <summary>
        /// This method creates an ARB-Bundle from a projectfile.
        /// </summary>
        /// <param name="documentId">The document ID.</param>
        /// <param name="outProjectBundleFileName">The complete path with the ARB file.</param>
        /// <returns>The ARB file will be created and stored at the "outProjectBundleFileName".</returns>
        bool CreateBundle(uint documentId, string outProjectBundleFileName);

        /// <summary>
        /// This method restores the project (all media files and the avidproj).
        /// </summary>
        /// <param name="inProjectBundleFileName">The complete path with ARB file.</param>
        /// <returns>The media files and avidproj will be stored in the working directory.</returns>
        bool UnPackBundle(string inProjectBundleFileName);

        /// <summary>
        /// This method restores the project (all media files and the avidproj).
        /// </summary>
        /// <param name="inProjectBundleFileName">The complete path with ARB file.</param>
        /// <param name="projectFile">The restored project file.</param>
        /// <returns>The media files and avidproj will be stored in the working directory.</returns>
        bool UnPackBundle(string inProjectBundleFileName, out string projectFile);
    }
}
