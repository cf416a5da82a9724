namespace Braveren.NGStudio.EditorComponents.Util.AggregatorEventArgs
{
    using Braveren.TaltaNia;

    /// <summary>
    /// Carries a player's new display mode and the job id of the player it was set on.
    /// </summary>
    public class OnPlayerModeChangedArgs
    {
        public PlaybackDisplayMode DisplayMode { get; private set; }
        public long InvokedID { get; private set; }

        public OnPlayerModeChangedArgs(PlaybackDisplayMode displayMode, int jobID)
        {
            DisplayMode = displayMode;
            InvokedID = jobID;
        }
    }
}
