namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>
    /// How the info player window is opened: info only, info with player (starting on one pane),
    /// or for a caller's purpose (double click, scenes, DVD simulator, ...).
    /// </summary>
    public enum InfoPlayerMode
    {
        Info,
        InfoOnly,
        InfoAndPlayer,
        InfoAndPlayerAsInfo,
        InfoAndPlayerAsPlayer,
        InfoAndPlayerAsPlayerStopped,
        InfoAndPlayerAsFullScreenPlayer,
        InfoPlayerAnchoredLidarMode,
        Player,
        DoubleClick,
        Scenes,
        Simulator,
        EditorMode
    }

    /// <summary>
    /// The pane the info player shows; stored as an int in the settings.
    /// </summary>
    public enum InfoPlayerPane
    {
        Nothing,
        Info,
        Player
    }
}
