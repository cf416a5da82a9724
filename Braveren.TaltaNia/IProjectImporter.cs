using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// This allows a plugin to convert some (OS supported) file into a .vxml for later import
    /// </summary>
    public interface IProjectImporter : IPublicInterface
    {
        /// <summary>
        /// Converts the file at filePath into a project file written to savePath, and returns
        /// whether the conversion succeeded.
        /// </summary>
        bool Import(string filePath, string savePath);
    }
}
