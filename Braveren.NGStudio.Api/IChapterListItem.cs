/*
 * One entry of a chapter list, with index, label, UIDs, start time, selection state, colors and
 * item type; it raises PropertyChanged so bound views update.
 */
using System.ComponentModel;
using System.Windows.Media;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Start is zero, the default item type.
    /// </summary>
    public enum ChapterListItemType
    {
        Start = 0,
        End = 1,
        Unlinked = 2
    }

    public interface IChapterListItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Each item exposes delete commands for selected chapters and PGCs, so a single row can
        /// act on the whole selection.
        /// </summary>
        System.Windows.Input.ICommand DeleteSelectedChaptersCommand { get; }
        System.Windows.Input.ICommand DeleteSelectedPGCsCommand { get; }

        bool IsUpdated { get; set; }
        uint Index { get; set; }
        string Label { get; set; }
        uint UID { get; set; }
        uint LinkUID { get; set; }
        MTime StartTime { get; set; }
        bool IsSelected { get; set; }
        bool IsInSelectedSceneSequence { get; set; }
        SolidColorBrush Color { get; set; }
        SolidColorBrush SelectedColor { get; set; }
        string Name { get; set; }
        string ToolTip { get; set; }
        bool MultipleItems { get; set; }
        /// <summary>
        /// Settable, so an item can change type after it is created.
        /// </summary>
        ChapterListItemType ItemType { get; set; }
    }
}
