namespace MovieEditorNS
{

    /// <summary>
    /// Pairs a player bar view mode with whether it is shown in the main tab rather than the second
    /// tab.
    /// </summary>
    public class TabItemDataView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TabItemDataView"/> class.
        /// </summary>
        /// <param name="tabType">Type of the tab.</param>
        /// <param name="isInMainTab">if set to <c>true</c> [is in main tab].</param>
        public TabItemDataView(
            Braveren.NGStudio.EditorComponents.MovieEditorComponents.PlayerBarViewModes tabType, 
            bool isInMainTab)
        {
            // Both values are mutable after construction, so a tab can be moved between main and
            // second tab later.
            TabType = tabType;
            IsInMainTab = isInMainTab;
        }

        /// <summary>
        /// Gets or sets the type of the tab.
        /// </summary>
        /// <value>The type of the tab.</value>
        public Braveren.NGStudio.EditorComponents.MovieEditorComponents.PlayerBarViewModes TabType { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is in main tab.
        /// </summary>
        /// <value><c>true</c> if this instance is in main tab; otherwise, <c>false</c>.</value>
        public bool IsInMainTab { get; set; }
    }
}
