namespace Braveren.TaltaNia
{
    /// <summary>
    /// An interface defining the auto selection of a storyline item
    /// </summary>
    public interface ISuggestions : IObjectSnapshot
    {
        /// <summary>
        /// Get the auto selection
        /// </summary>
        /// <returns>Auto selection thumbnail position</returns>
        MTime GetThumbnailPosition();
        
        /// <summary>
        /// Get the auto selection in auto selection range
        /// </summary>
        /// <returns>Auto selection thumbnail in position</returns>
        MTime GetThumbnailInPosition();

        /// <summary>
        /// Get the auto selection out auto selection range
        /// </summary>
        /// <returns>Auto selection thumbnail out position</returns>
        MTime GetThumbnailOutPosition();
    }
}
