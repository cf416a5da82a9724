using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    // Perform the render to the media indexer folder right after closing the Sequence Editor;
    // the snapshot will then be available automatically.
    public interface ISequenceToSnapshot : IPublicInterface
    {
        /// <summary>
        /// Renders the sequence at pos and saves the image to filePath.
        /// </summary>
        bool CreateSnapshot(ID seqID, double pos, string filePath);
    }
}
