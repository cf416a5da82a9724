/*
 * Adds a dependency property to the partial SelectionRectControl. It holds a TrackTreeControl and
 * defaults to null, and the CLR property below reads and writes it through the WPF property
 * system.
 */
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class SelectionRectControl
    {
        /// <summary>
        /// No change callback is registered, so setting a tree runs no code here; bindings and
        /// styles reach it under the name SelectedTrackTree.
        /// </summary>
        public static readonly DependencyProperty SelectedTrackTreeProperty =
            DependencyProperty.Register("SelectedTrackTree", typeof(TrackTreeControl), typeof(SelectionRectControl), new UIPropertyMetadata(null));

        /// <summary>
        /// The track tree whose tracks the selection rectangle spans.
        /// </summary>
        public TrackTreeControl SelectedTrackTree
        {
            get { return (TrackTreeControl)GetValue(SelectedTrackTreeProperty); }
            set { SetValue(SelectedTrackTreeProperty, value); }
        }
    }
}
