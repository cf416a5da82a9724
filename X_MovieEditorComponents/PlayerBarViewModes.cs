namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The Modes determine, which kinds and which associated control panel they are displaying.
    /// </summary>
    public enum PlayerBarViewModes
    {
        /// Initial state: GenericSelectorPanel with no kind assigned
        None,
        /// Kind is source/control panel is an instance of SourcePanel
        Source,
        /// Kind is timeline/control panel is an instance of TimelinePanel
        Timeline,
        /// Kind is menu/control panel is an instance of MenuPanel
        Menu,
        /// Kind is presenter (a player tab of the movie editor's TabItemDataView)
        Presenter
    }
}
